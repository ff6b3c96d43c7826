/*
 * Tests MerkezData against a SQL Server test database, checking each query method's result, how a
 * stored procedure is called, connection handling and what a failed query returns. xUnit builds a
 * new instance for each test, so the constructor runs first each time and gives every test its own
 * two-row table. Tests share no rows with each other.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dravidor.Otomasyon.Data;
using Xunit;

public class MerkezDataTests
{
    const string Baglanti = "Data Source=.;Initial Catalog=OTOMASYON_TEST;User ID=otomasyon;Password=Ornek.Sifre2026";
    readonly MerkezData merkez = new MerkezData(Baglanti);
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, which keeps the table name a valid
    /// identifier.
    /// </summary>
    readonly string tablo = "Bayi" + Guid.NewGuid().ToString("N");

    public MerkezDataTests()
    {
        // The setup relies on MyReader also running DDL statements.
        merkez.MyReader("CREATE TABLE " + tablo + " (Kod int, Ad nvarchar(50))");
        // Each insert must report one affected row, or setup fails before the test body runs.
        Assert.Equal(1, Ekle(1, "Ankara"));
        Assert.Equal(1, Ekle(2, "İzmir"));
    }

    int Ekle(int kod, string ad) => merkez.ExecuteNonQuery("INSERT INTO " + tablo + " VALUES (@Kod, @Ad)",
        new[] { merkez.CreateParameter("@Kod", SqlDbType.Int, kod), merkez.CreateParameter("@Ad", SqlDbType.NVarChar, ad) }, true);

    [Fact]
    public void MyReader_ve_MyScalar()
    {
        // ORDER BY makes the row positions fixed: row 1 is Kod 2, which is İzmir.
        Assert.Equal("İzmir", merkez.MyReader("SELECT Ad FROM " + tablo + " ORDER BY Kod").Rows[1]["Ad"]);
        // MyScalar returns an object, so this compares against the boxed int that COUNT(*) yields.
        Assert.Equal(2, merkez.MyScalar("SELECT COUNT(*) FROM " + tablo));
    }

    [Fact]
    public void Tablo_ve_DataSet_sorgulari()
    {
        Assert.Equal(2, merkez.GetDataTable("SELECT * FROM " + tablo).Rows.Count);
        Assert.Equal("Ankara", merkez.getDataSet("SELECT Ad FROM " + tablo + " WHERE Kod = 1").Tables[0].Rows[0][0]);
    }

    [Fact]
    public void SQLCalistirDT_baglantiyi_kapatir()
    {
        var dt = merkez.SQLCalistirDT("SELECT Ad FROM " + tablo + " WHERE Kod = @Kod",
            new[] { merkez.CreateParameter("@Kod", SqlDbType.Int, 2) });
        Assert.Equal("İzmir", dt.Rows[0]["Ad"]);
        // A second query on the same instance must still succeed after SQLCalistirDT.
        Assert.Equal(2, merkez.GetDataTable("SELECT * FROM " + tablo).Rows.Count);
    }

    [Fact]
    public void Sakli_yordam_tablosu()
    {
        merkez.MyReader("CREATE PROCEDURE Bul" + tablo + " @Kod int AS SELECT Ad FROM " + tablo + " WHERE Kod = @Kod");
        merkez.MyReader("CREATE PROCEDURE Hepsi" + tablo + " AS SELECT Ad FROM " + tablo);
        var dt = merkez.GetDataTable("Bul" + tablo, new[] { merkez.CreateParameter("@Kod", SqlDbType.Int, 1) });
        Assert.Equal("Ankara", dt.Rows[0]["Ad"]);
        Assert.Equal(2, merkez.GetDataTableByStoredProcedure("Hepsi" + tablo).Rows.Count);
        merkez.MyReader("CREATE PROCEDURE Ekle" + tablo + " @Kod int AS INSERT INTO " + tablo + " VALUES (@Kod, 'Bursa')");
        // An INSERT-only procedure yields an empty table, yet the row is added, so the count goes
        // from 2 to 3.
        Assert.Empty(merkez.GetDataTable("Ekle" + tablo, new[] { merkez.CreateParameter("@Kod", SqlDbType.Int, 3) }).Rows);
        Assert.Equal(3, merkez.MyScalar("SELECT COUNT(*) FROM " + tablo));
    }

    [Fact]
    public void BaglantiDurumu_once_acar_sonra_acik_bulur()
    {
        Assert.Equal(1, merkez.BaglantıDurumu());
        // The expected code changes on the second call on the same instance.
        Assert.Equal(4, merkez.BaglantıDurumu());
    }

    [Fact]
    public void Hatali_SQL_bos_sonuc_verir_ve_loglanir()
    {
        int once = Log.Kayit("Hatalar.log", "IslemAdi :");
        Assert.Equal(0, merkez.MyReader("SELEC hatali").Rows.Count);
        Assert.Null(merkez.MyScalar("SELEC hatali"));
        Assert.Null(merkez.GetDataTable("Yok" + tablo, new SqlParameter[0]));
        Assert.Null(merkez.getDataSet("SELEC hatali"));
        // Valid queries keep working after a failure.
        Assert.Equal(2, merkez.GetDataTable("SELECT * FROM " + tablo).Rows.Count);
        Assert.Empty(merkez.GetDataTable("SELEC hatali").Rows);
        Assert.Equal(2, merkez.GetDataTable("SELECT * FROM " + tablo).Rows.Count);
        Assert.Equal(once + 5, Log.Kayit("Hatalar.log", "IslemAdi :"));
    }
}
