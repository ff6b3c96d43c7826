using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using Dravidor.Otomasyon.Data;
using Xunit;

public class DBTests
{
    [Fact]
    public void Baglanti_0050_ile_acilir()
    {
        var db = new DB();
        Assert.Equal(ConnectionState.Open, db.connection().State);
        Assert.Equal("OTOMASYON_TEST", db.connection().Database);
        db.CloseConnection();
        Assert.Equal(ConnectionState.Closed, db.connection().State);
    }
}
