/*
 * Exercises DosyaIslemleri on small files in the working folder: reading the settings file with
 * and without decryption, overwriting with shorter lists, reading the first line, emptying files,
 * and the null result and log entries on a missing file.
 */
using System.Collections;
using System.IO;
using Dravidor.Otomasyon.Data;
using Xunit;

public class DosyaIslemleriTests
{
    [Fact]
    public void ReadFile_ayar_dosyasinin_sifresini_cozer()
    {
        var dosya = new DosyaIslemleri("0050");
        // ReadFile without arguments gives the lines of the constructor's file with the fourth one
        // decrypted, while ReadFile with a path gives that line as stored.
        Assert.Equal(new ArrayList { ".", "OTOMASYON_TEST", "otomasyon", "Ornek.Sifre2026" }, dosya.ReadFile());
        Assert.Equal("V0k4UaIFFwt1A8WXGJif6A==", dosya.ReadFile("0050")[3]);
    }

    [Fact]
    public void WriteFile_kisa_liste_eski_kuyrugu_birakmaz()
    {
        // The file starts longer than what is written next, so any leftover of the old third line
        // would show up in the result.
        File.WriteAllLines("yaz.txt", new[] { "bir", "iki", "uzun bir ucuncu satir" });
        var dosya = new DosyaIslemleri("yaz.txt");
        dosya.WriteFile(new ArrayList { "x", "y" });
        Assert.Equal(new ArrayList { "x", "y" }, dosya.ReadFile("yaz.txt"));
        dosya.WriteFile("yaz.txt", new ArrayList { "z" });
        Assert.Equal(new[] { "z" }, File.ReadAllLines("yaz.txt"));
    }

    [Fact]
    public void ReadFirstLine_ilk_satiri_bos_dosyada_bos_verir()
    {
        File.WriteAllLines("ilk.txt", new[] { "ilk", "ikinci" });
        Assert.Equal("ilk", new DosyaIslemleri("ilk.txt").ReadFirstLine());
        // An empty file gives an empty string rather than null, and the call must log one entry.
        File.WriteAllText("ilk.txt", "");
        int once = Log.Kayit();
        Assert.Equal("", new DosyaIslemleri("ilk.txt").ReadFirstLine());
        Assert.Equal(once + 1, Log.Kayit());
    }

    [Fact]
    public void DosyaSil_dosyayi_bosaltir()
    {
        File.WriteAllText("sil1.txt", "dolu");
        File.WriteAllText("sil2.txt", "dolu");
        new DosyaIslemleri("sil1.txt").DosyaSil();
        new DosyaIslemleri("sil1.txt").DosyaSil("sil2.txt");
        Assert.Equal("", File.ReadAllText("sil1.txt"));
        Assert.Equal("", File.ReadAllText("sil2.txt"));
    }

    [Fact]
    public void Eksik_dosya_null_verir_ve_loglanir()
    {
        // Neither call may create the file: ReadFile returns null and WriteFile does nothing, and
        // each logs one entry.
        File.Delete("yok.txt");
        var dosya = new DosyaIslemleri("yok.txt");
        int once = Log.Kayit();
        Assert.Null(dosya.ReadFile());
        dosya.WriteFile(new ArrayList { "x" });
        Assert.False(File.Exists("yok.txt"));
        Assert.Equal(once + 2, Log.Kayit());
    }
}
