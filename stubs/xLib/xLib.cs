// Stands in for the xLib library (see README.md): the delegates, tracer, converter and UI context
// that the program calls.
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Threading;

namespace xLib;

public delegate void xAction<T>(T arg);
public delegate TResult xAction<TResult, T>(T arg);

public static class xTracer
{
    /// <summary>
    /// Set by the terminal window while it is open; kept as a delegate so that tracing loads no
    /// WPF type.
    /// </summary>
    internal static xAction<string> Terminal;

    public static void Message(string message)
    {
        Console.WriteLine(message);
        Trace.WriteLine(message);
        Terminal?.Invoke(message);
    }
}

public static class xConverter
{
    public static bool Compare(string text, string start) => text != null && text.StartsWith(start, StringComparison.Ordinal);

    public static unsafe string GetString(void* data, int size) => Encoding.UTF8.GetString((byte*)data, size);

    public static string ToStrHex(byte[] data, int size) => BitConverter.ToString(data, 0, size).Replace("-", " ");
}

public static class xSupport
{
    /// <summary>
    /// The UI object whose dispatcher runs work on the UI thread.
    /// </summary>
    public static DispatcherObject Context { get; set; }
}
