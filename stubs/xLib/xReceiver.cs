// Stands in for the xLib library (see README.md): collects the bytes a transport receives and hands
// each delimited packet to a handler.
using System;
using System.Runtime.InteropServices;

namespace xLib;

/// <summary>
/// Header of a binary frame: '#' and ':' marks, then the size of the payload that follows.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ResponseT
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PrefixT
    {
        public byte Start;
        public byte End;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InfoT
    {
        public ushort Size;
    }

    public PrefixT Prefix;
    public InfoT Info;
}

public enum xRxResponse
{
    /// <summary>The packet is taken: its bytes and the delimiter are dropped.</summary>
    Rx_Accept,
    /// <summary>The packet is still arriving: its bytes stay until the next delimiter.</summary>
    Rx_Continue
}

public unsafe struct xContent
{
    public void* Obj;
    public int Size;
}

public struct xReceiverData
{
    public xReceiver xRx;
    public xContent Content;
}

public class xReceiverBuffer
{
    public byte[] Data;
    internal int Count;
}

public class xReceiver
{
    private readonly byte[] delimiters;

    public xReceiverBuffer Buf { get; }

    public xAction<xRxResponse, xReceiverData> EventPacketReceive { get; set; }

    public xReceiver(int data_buffer_size, byte[] delimiters)
    {
        Buf = new xReceiverBuffer { Data = new byte[data_buffer_size] };
        this.delimiters = delimiters;
    }

    /// <summary>
    /// Called by a transport with the bytes it read; a buffer that fills before a delimiter is
    /// dropped.
    /// </summary>
    internal unsafe void Add(byte[] data, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (Buf.Count == Buf.Data.Length)
            {
                xTracer.Message("receiver error: buffer is full, packet dropped");
                Buf.Count = 0;
            }
            Buf.Data[Buf.Count++] = data[i];
            if (!IsDelimited())
                continue;

            var response = xRxResponse.Rx_Accept;
            try
            {
                fixed (byte* obj = Buf.Data)
                {
                    var content = new xContent { Obj = obj, Size = Buf.Count - delimiters.Length };
                    response = EventPacketReceive?.Invoke(new xReceiverData { xRx = this, Content = content }) ?? xRxResponse.Rx_Accept;
                }
            }
            catch (Exception e) { xTracer.Message("receiver packet error: \r" + e); }
            if (response == xRxResponse.Rx_Accept)
                Buf.Count = 0;
        }
    }

    private bool IsDelimited()
    {
        int start = Buf.Count - delimiters.Length;
        if (start < 0)
            return false;
        for (int i = 0; i < delimiters.Length; i++)
            if (Buf.Data[start + i] != delimiters[i])
                return false;
        return true;
    }
}
