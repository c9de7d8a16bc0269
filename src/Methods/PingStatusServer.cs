using System;
using System.Net.Sockets;

namespace CalvoTia.Methods;

/// <summary>
/// Game server reachability for the status dot. An ICMP ping has no port, so the check is a TCP
/// connect to the game server's own endpoint.
/// </summary>
public static class PingStatusServer
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);

    /// <summary>
    /// True when a TCP connection to ip:port opens within the timeout. Runs on a worker thread
    /// every 30 seconds with nobody to catch, so every failure is a plain false.
    /// </summary>
    public static bool CheckServerPing(string ip, int port)
    {
        try
        {
            using var client = new TcpClient();
            var connect = client.ConnectAsync(ip, port);
            return connect.Wait(ConnectTimeout) && client.Connected;
        }
        catch
        {
            return false;
        }
    }
}
