using System;
using System.IO;
using System.Text.Json;
using xLib;

namespace Examples_CSharpFramework.Common;

/// <summary>
/// Writes and reads data as JSON files. Failures are reported through xTracer and a false result,
/// not exceptions.
/// </summary>
public class Json
{
    /// <summary>
    /// Writes to path as given, so the caller adds the extension. An existing file is overwritten.
    /// </summary>
    public static bool Save<TData>(string path, TData data)
    {
        try
        {
            File.WriteAllText(path, JsonSerializer.Serialize(data));
        }
        catch (Exception e)
        {
            xTracer.Message($@"json file save error: " + "\r" + $@"{path}" + "\r" + $@"{e}");
            return false;
        }
        xTracer.Message($@"json file is save: " + "\r" + $@"{path}");
        return true;
    }

    /// <summary>
    /// On any error data stays null (the default).
    /// </summary>
    public static bool Open<TData>(string path, out TData data)
    {
        data = default;
        try
        {
            data = JsonSerializer.Deserialize<TData>(File.ReadAllText(path));
        }
        catch (Exception e)
        {
            xTracer.Message($@"json file open error: " + "\r" + $@"{path}" + "\r" + $@"{e}");
            return false;
        }
        xTracer.Message($@"json file is open: " + "\r" + $@"{path}");
        return true;
    }
}
