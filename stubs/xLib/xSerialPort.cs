// Stands in for the xLib library (see README.md): a serial port link whose received bytes go to its
// receiver.
using System;
using System.IO.Ports;

namespace xLib;

/// <summary>
/// Public with a parameterless constructor so the user settings can save it.
/// </summary>
public class xSerialPortOptions
{
    public string PortName { get; set; }
    public int BaudRate { get; set; } = 115200;
}

public class xSerialPort
{
    public xReceiver Receiver { get; set; }

    /// <summary>
    /// Null until connected.
    /// </summary>
    public SerialPort Port { get; private set; }

    /// <summary>
    /// Null means the defaults of xSerialPortOptions.
    /// </summary>
    public xSerialPortOptions SerialPortOptions { get; set; }

    public bool Connect()
    {
        Disconnect();
        var options = SerialPortOptions ?? new xSerialPortOptions();
        try
        {
            var port = new SerialPort(options.PortName, options.BaudRate);
            port.DataReceived += (sender, e) =>
            {
                try
                {
                    var data = new byte[port.BytesToRead];
                    Receiver?.Add(data, port.Read(data, 0, data.Length));
                }
                catch (Exception ex) { xTracer.Message("serial port receive error: \r" + ex.Message); }
            };
            port.Open();
            Port = port;
        }
        catch (Exception e)
        {
            xTracer.Message("serial port connect error: \r" + options.PortName + "\r" + e);
            return false;
        }
        xTracer.Message("serial port is connected: " + options.PortName);
        return true;
    }

    public bool Send(byte[] data)
    {
        try
        {
            Port.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception e) { xTracer.Message("serial port send error: \r" + e); }
        return false;
    }

    public void Disconnect()
    {
        var port = Port;
        Port = null;
        if (port != null)
        {
            port.Close();
            xTracer.Message("serial port is disconnected");
        }
    }
}
