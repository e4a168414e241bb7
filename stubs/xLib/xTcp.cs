// Stands in for the xLib library (see README.md): a TCP client link whose received bytes go to its
// receiver.
using System;
using System.Net.Sockets;
using System.Threading;

namespace xLib;

public class xTcp
{
    private TcpClient client;

    public xReceiver Receiver { get; set; }

    /// <summary>
    /// The last "host:port" connected to.
    /// </summary>
    public string LastAddress { get; set; }

    public bool IsConnected => client != null;

    public bool Connect(string address)
    {
        Disconnect();
        try
        {
            int separator = address.LastIndexOf(':');
            var tcp_client = new TcpClient();
            tcp_client.Connect(address.Substring(0, separator), int.Parse(address.Substring(separator + 1)));
            client = tcp_client;
            LastAddress = address;
            new Thread(() => ReceiveThread(tcp_client)) { IsBackground = true }.Start();
        }
        catch (Exception e)
        {
            xTracer.Message("tcp connect error: \r" + address + "\r" + e);
            return false;
        }
        xTracer.Message("tcp is connected: " + address);
        return true;
    }

    private void ReceiveThread(TcpClient tcp_client)
    {
        var buffer = new byte[4096];
        try
        {
            var stream = tcp_client.GetStream();
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                Receiver?.Add(buffer, count);
        }
        catch (Exception e)
        {
            // Disconnect closes the stream under the read, which is no error.
            if (client == tcp_client)
                xTracer.Message("tcp receive error: \r" + e.Message);
        }
        if (client == tcp_client)
            Disconnect();
    }

    public bool Send(byte[] data)
    {
        try
        {
            client.GetStream().Write(data, 0, data.Length);
            return true;
        }
        catch (Exception e) { xTracer.Message("tcp send error: \r" + e); }
        return false;
    }

    public void Disconnect()
    {
        var tcp_client = client;
        client = null;
        if (tcp_client != null)
        {
            tcp_client.Close();
            xTracer.Message("tcp is disconnected");
        }
    }
}
