/*
 * Checks the library's connectivity helpers: ConnectionInfo must report a live connection, and
 * IsConnectGoogle must be true when the one reply through a local HTTP proxy is a 204 and false
 * once that proxy is closed.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dravidor.Otomasyon.Data;
using Xunit;

public class BaglantiTests
{
    [Fact]
    public void ConnectionInfo_arayuz_acikken_bagli_der()
    {
        Assert.True(MServer.IsConnectionInfo());
        Assert.Equal("Connected to Internet", MServer.ConnectionInfo());
    }

    [Fact]
    public void IsConnectGoogle_204_yanitinda_dogru_kapali_portta_yanlis()
    {
        var vekil = new TcpListener(IPAddress.Loopback, 0);
        vekil.Start();
        int port = ((IPEndPoint)vekil.LocalEndpoint).Port;
        // The fake proxy serves a single connection, reads whatever request arrives without
        // parsing it, and always answers with an empty 204.
        Task.Run(() =>
        {
            using (var istemci = vekil.AcceptTcpClient())
            {
                var akis = istemci.GetStream();
                akis.Read(new byte[4096], 0, 4096);
                var bos = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                akis.Write(bos, 0, bos.Length);
            }
        });
        var eski = WebRequest.DefaultWebProxy;
        try
        {
            // The default proxy is swapped only for this test and restored in finally, so later
            // tests get the machine's proxy back.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            Assert.True(MServer.IsConnectGoogle());
            // With the listener stopped, the connection is refused, so the second call must report
            // no connection.
            vekil.Stop();
            Assert.False(MServer.IsConnectGoogle());
        }
        finally { WebRequest.DefaultWebProxy = eski; }
    }
}
