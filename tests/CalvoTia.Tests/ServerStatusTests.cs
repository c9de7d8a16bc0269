/*
 * Checks PingStatusServer.CheckServerPing against a loopback TcpListener on port 0, where the
 * system picks a free port, so no fixed port can clash with another program.
 */
using System.Net;
using System.Net.Sockets;
using CalvoTia.Methods;
using Xunit;

namespace CalvoTia.Tests;

public class ServerStatusTests
{
    [Fact]
    public void CheckServerPing_IsTrueWhenTheServerAccepts()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(PingStatusServer.CheckServerPing("127.0.0.1", port));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void CheckServerPing_IsFalseWhenNobodyListens()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The port is read while the listener runs, then the listener is stopped, leaving a port
        // with nothing listening, so the connection attempt is refused.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        Assert.False(PingStatusServer.CheckServerPing("127.0.0.1", port));
    }
}
