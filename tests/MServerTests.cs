/*
 * Checks MServer and MerkezData against the central DRAVIDOR_TEST database: a distributor row
 * inserted under a fresh Guid must turn into a working connection string, an unknown Guid must
 * throw, and central queries and procedures must find the row.
 */
using System;
using System.Data;
using System.Linq;
using Dravidor.Otomasyon.Data;
using Xunit;

public class MServerTests
{
    const string Merkez = "Data Source=.;Initial Catalog=DRAVIDOR_TEST;Integrated Security=True";
    readonly MServer server = new MServer();

    /// <summary>
    /// Each call adds a new row with a new Guid, so tests never collide on d_ID.
    /// </summary>
    Guid BayiEkle()
    {
        var id = Guid.NewGuid();
        var merkez = new MerkezData(Merkez);
        Assert.Equal(1, merkez.ExecuteNonQuery("INSERT INTO DagiticiVSDatasource VALUES (@d_ID, '.', 'BAYI_TEST', 'bayi', 'bayi.sifre')",
            new[] { merkez.CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, id) }, true));
        return id;
    }

    [Fact]
    public void ConnString_bayinin_veritabanini_acar()
    {
        var baglanti = server.ConnString(BayiEkle());
        // The connection string is built from the row's server, catalog, user and password
        // columns, and the distributor database it names must be reachable.
        Assert.Equal("Data Source=.;Initial Catalog=BAYI_TEST;User ID=bayi;Password=bayi.sifre", baglanti);
        Assert.Equal(1, new MerkezData(baglanti).BaglantıDurumu());
    }

    [Fact]
    public void ConnString_bilinmeyen_bayide_hata_firlatir()
    {
        Assert.ThrowsAny<Exception>(() => server.ConnString(Guid.NewGuid()));
    }

    [Fact]
    public void Merkez_sorgulari()
    {
        var id = BayiEkle();
        // The two-argument call is given a procedure name, while the call below with true is given
        // SQL text.
        var dt = server.GetDataTable("Sp_DagiticiVSDatasource_Get", new[] { server.CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, id) });
        Assert.Equal("BAYI_TEST", dt.Rows[0]["InitialCatalog"]);
        dt = server.GetDataTable("SELECT UserID FROM DagiticiVSDatasource WHERE d_ID = @d_ID",
            new[] { server.CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, id) }, true);
        Assert.Equal("bayi", dt.Rows[0][0]);
        var yeni = Guid.NewGuid();
        new MerkezData(Merkez).MyReader("CREATE PROCEDURE BayiEkle" + yeni.ToString("N") +
            " @d_ID uniqueidentifier AS INSERT INTO DagiticiVSDatasource VALUES (@d_ID, '.', 'BAYI_YENI', 'bayi', 'bayi.sifre')");
        // The procedure only inserts, so it returns no rows; the getDataSet query then shows the
        // row it added.
        Assert.Empty(server.GetDataTable("BayiEkle" + yeni.ToString("N"), new[] { server.CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, yeni) }).Rows);
        Assert.Contains(server.getDataSet("SELECT d_ID FROM DagiticiVSDatasource").Tables[0].Rows.Cast<DataRow>(), satir => yeni.Equals(satir[0]));
    }
}
