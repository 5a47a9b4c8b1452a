using System;
using System.Net.Sockets;

/// <summary>
/// Connects a TcpClient, giving up after the milliseconds given. Connect returns the connected client,
/// or throws when the connection fails or takes too long.
/// </summary>
public class TcpClientWithTimeout
{
    private string hostname;
    private int port;
    private int timeout_milliseconds;

    public TcpClientWithTimeout(string hostname, int port, int timeout_milliseconds)
    {
        this.hostname = hostname;
        this.port = port;
        this.timeout_milliseconds = timeout_milliseconds;
    }

    public TcpClient Connect()
    {
        TcpClient client = new TcpClient();
        try
        {
            if (!client.ConnectAsync(hostname, port).Wait(timeout_milliseconds))
                throw new TimeoutException("Connect to " + hostname + ":" + port + " timed out after " + timeout_milliseconds + " ms");
        }
        catch (Exception)
        {
            client.Close();
            throw;
        }
        return client;
    }
}
