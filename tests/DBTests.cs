/*
 * Runs DB against the database that the 0050 settings file in the working folder names, checking
 * opening and closing, affected-row counts, queries into DataTable and DataSet, stored procedures,
 * the serial-port label mappings, and that failures are logged and give fixed error values. Each
 * test that needs data first calls TabloKur, which fills a table of its own with two known rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using Dravidor.Otomasyon.Data;
using Xunit;

public class DBTests
{
    readonly DB db = new DB();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own table name and never
    /// sees another test's rows; the tables are not dropped afterwards.
    /// </summary>
    readonly string tablo = "Urun" + Guid.NewGuid().ToString("N");

    SqlParameter[] Urun(string ad, int adet) =>
        new[] { db.CreateParameter("@Ad", SqlDbType.NVarChar, ad), db.CreateParameter("@Adet", SqlDbType.Int, adet) };

    /// <summary>
    /// Leaves the table holding vida with 3 and somun with 5, and each insert must report exactly
    /// one affected row.
    /// </summary>
    void TabloKur()
    {
        db.SQLCalistir("CREATE TABLE " + tablo + " (Ad nvarchar(50), Adet int)");
        Assert.Equal(1, db.SQLCalistir("INSERT INTO " + tablo + " VALUES (@Ad, @Adet)", Urun("vida", 3)));
        Assert.Equal(1, db.SQLCalistir("INSERT INTO " + tablo + " VALUES (@Ad, @Adet)", Urun("somun", 5)));
    }

    [Fact]
    public void Baglanti_0050_ile_acilir()
    {
        Assert.Equal(ConnectionState.Open, db.connection().State);
        Assert.Equal("OTOMASYON_TEST", db.connection().Database);
        db.CloseConnection();
        Assert.Equal(ConnectionState.Closed, db.connection().State);
        db.OpenConnection();
        Assert.Equal(ConnectionState.Open, db.connection().State);
    }

    [Fact]
    public void Komutlar_etkilenen_satiri_verir()
    {
        TabloKur();
        // The update touches both rows, giving 2; the delete then removes only vida, giving 1.
        Assert.Equal(2, db.ExecuteNonQuery("UPDATE " + tablo + " SET Adet = Adet + 1", true));
        Assert.Equal(1, db.ExecuteNonQuery("DELETE FROM " + tablo + " WHERE Ad = @Ad",
            new[] { db.CreateParameter("@Ad", SqlDbType.NVarChar, "vida") }, true));
        // Only somun is left, and the update raised its count from 5 to 6.
        Assert.Equal(6, db.GetDataTable("SELECT Adet FROM " + tablo).Rows[0]["Adet"]);
    }

    [Fact]
    public void Sorgular_tablo_dondurur()
    {
        TabloKur();
        Assert.Equal(2, db.GetDataTable("SELECT * FROM " + tablo).Rows.Count);
        Assert.Equal("somun", db.SQLCalistirDT("SELECT Ad FROM " + tablo + " WHERE Adet = 5").Rows[0][0]);
        var dt = db.SQLCalistirDT("SELECT Ad FROM " + tablo + " WHERE Adet > @Adet",
            new[] { db.CreateParameter("@Adet", SqlDbType.Int, 4) });
        Assert.Equal("somun", dt.Rows[0]["Ad"]);
        // Two statements in one batch come back as two tables; the second holds the COUNT, which
        // is 2 for the two rows.
        var ds = db.DBSelect("SELECT Ad FROM " + tablo + "; SELECT COUNT(*) FROM " + tablo);
        Assert.Equal(2, ds.Tables.Count);
        Assert.Equal(2, ds.Tables[1].Rows[0][0]);
    }

    [Fact]
    public void Saklı_yordamlar_calisir()
    {
        TabloKur();
        db.SQLCalistir("CREATE PROCEDURE Ekle" + tablo + " @Ad nvarchar(50), @Adet int AS INSERT INTO " + tablo + " VALUES (@Ad, @Adet)");
        db.SQLCalistir("CREATE PROCEDURE Bul" + tablo + " @Adet int AS SELECT Ad FROM " + tablo + " WHERE Adet >= @Adet ORDER BY Adet");
        Assert.Equal(1, db.StoredProcedureCalistir("Ekle" + tablo, Urun("pul", 9)));
        // With @Adet 5 the procedure skips vida (3) and returns somun (5) and pul (9), in that
        // order because of ORDER BY Adet.
        var dt = db.StoredProcedureCalistirDT("Bul" + tablo, new[] { db.CreateParameter("@Adet", SqlDbType.Int, 5) });
        Assert.Equal(new object[] { "somun", "pul" }, new[] { dt.Rows[0][0], dt.Rows[1][0] });
    }

    [Fact]
    public void Seri_port_etiketleri()
    {
        Assert.Equal(Parity.Even, db.GetParity("Çift"));
        Assert.Equal(Parity.Mark, db.GetParity("İşaretsiz"));
        // Labels the mapping doesn't know fall back to Parity.None here and to StopBits.None
        // below.
        Assert.Equal(Parity.None, db.GetParity("bilinmeyen"));
        Assert.Equal(StopBits.OnePointFive, db.GetStopBits("1.5"));
        Assert.Equal(StopBits.None, db.GetStopBits("bilinmeyen"));
    }

    [Fact]
    public void Hatali_SQL_loglanir_ve_hata_degeri_doner()
    {
        // Each of the three failing calls must add exactly one log entry, and each has its own
        // error value: -1, 0 and null.
        int once = Log.Kayit();
        Assert.Equal(-1, db.SQLCalistir("SELEC hatali"));
        Assert.Equal(0, db.ExecuteNonQuery("SELEC hatali", true));
        Assert.Null(db.DBSelect("SELEC hatali"));
        Assert.Equal(once + 3, Log.Kayit());
    }

    [Fact]
    public void Eksik_0050_loglanir()
    {
        var klasor = Environment.CurrentDirectory;
        // In the temp folder there is no 0050, so the constructor fails to read its settings; the
        // log path is absolute, so the count still reads the same file.
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.CreateDirectory(Path.GetDirectoryName(Log.Err));
        try
        {
            int once = Log.Kayit();
            var ayarsiz = new DB();
            // The constructor must log at least two entries, and the object must still answer a
            // query with -1 instead of throwing.
            Assert.True(Log.Kayit() >= once + 2);
            Assert.Equal(-1, ayarsiz.SQLCalistir("SELECT 1"));
        }
        finally { Environment.CurrentDirectory = klasor; }
    }
}
