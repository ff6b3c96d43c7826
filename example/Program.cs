using System;
using System.Collections;
using System.Data;
using Dravidor.Otomasyon.Data;

/// <summary>
/// Example program: calls the library as a program of the shop would, and prints what comes back.
/// </summary>
class Program
{
    static void Main()
    {
        Console.WriteLine("ConnectionInfo: " + MServer.ConnectionInfo());
        Console.WriteLine("IsConnectGoogle: " + MServer.IsConnectGoogle());

        // DB: connection from the settings file 0050 in the working folder
        var db = new DB();
        db.SQLCalistir("CREATE TABLE Urun (Ad nvarchar(50), Adet int)");
        db.SQLCalistir("INSERT INTO Urun VALUES (@Ad, @Adet)",
            new[] { db.CreateParameter("@Ad", SqlDbType.NVarChar, "vida"), db.CreateParameter("@Adet", SqlDbType.Int, 3) });
        db.SQLCalistir("INSERT INTO Urun VALUES (@Ad, @Adet)",
            new[] { db.CreateParameter("@Ad", SqlDbType.NVarChar, "somun"), db.CreateParameter("@Adet", SqlDbType.Int, 5) });
        foreach (DataRow satir in db.SQLCalistirDT("SELECT Ad, Adet FROM Urun").Rows)
            Console.WriteLine("Urun: " + satir["Ad"] + " " + satir["Adet"]);
        db.SQLCalistir("CREATE PROCEDURE UrunBul @Adet int AS SELECT Ad FROM Urun WHERE Adet >= @Adet");
        var bulunan = db.StoredProcedureCalistirDT("UrunBul", new[] { db.CreateParameter("@Adet", SqlDbType.Int, 4) });
        Console.WriteLine("UrunBul(4): " + bulunan.Rows[0]["Ad"]);

        // MServer: a distributor's row in DRAVIDOR_TEST, its connection string, its database
        var id = Guid.NewGuid();
        var merkez = new MerkezData("Data Source=.;Initial Catalog=DRAVIDOR_TEST;Integrated Security=True");
        merkez.ExecuteNonQuery("INSERT INTO DagiticiVSDatasource VALUES (@d_ID, '.', 'BAYI_ORNEK', 'bayi', 'bayi.sifre')",
            new[] { merkez.CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, id) }, true);
        string baglanti = new MServer().ConnString(id);
        Console.WriteLine("ConnString: " + baglanti);
        Console.WriteLine("Bayi MyScalar: " + new MerkezData(baglanti).MyScalar("SELECT 'merhaba'"));

        // DosyaIslemleri: DosyaSil leaves an empty file, which WriteFile then fills
        var dosya = new DosyaIslemleri("ornek.txt");
        dosya.DosyaSil();
        dosya.WriteFile(new ArrayList { "birinci", "ikinci" });
        Console.WriteLine("ReadFile: " + string.Join(", ", dosya.ReadFile("ornek.txt").ToArray()));
        Console.WriteLine("ReadFirstLine: " + dosya.ReadFirstLine());

        Console.WriteLine("GetParity(Çift): " + db.GetParity("Çift") + ", GetStopBits(2): " + db.GetStopBits("2"));
    }
}
