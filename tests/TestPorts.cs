/// <summary>
/// A free port on 127.0.0.1 for the stand-in servers that the tests start.
/// </summary>
internal static class TestPorts
{
    internal static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
