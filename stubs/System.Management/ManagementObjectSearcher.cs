/*
 * Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException. It answers
 * the queries that the installer's DeviceId sends, "SELECT <property> FROM <class>", for
 * Win32_BaseBoard (Manufacturer, SerialNumber from /sys/class/dmi/id) and Win32_Processor
 * (ProcessorId from /proc/cpuinfo: the CPUID signature, as Windows shows it after the feature word).
 */
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management;

/// <summary>
/// A missing DMI value gives an empty collection here rather than an object with a null property.
/// </summary>
public class ManagementObjectSearcher : IDisposable
{
    private readonly string query;

    public ManagementObjectSearcher(string queryString)
    {
        query = queryString;
    }

    public ManagementObjectCollection Get()
    {
        var match = Regex.Match(query, @"^\s*SELECT\s+(\w+)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
        if (!match.Success) throw new ManagementException("Nepodporovaný dotaz: " + query);

        var property = match.Groups[1].Value;
        var value = (match.Groups[2].Value.ToLowerInvariant(), property.ToLowerInvariant()) switch
        {
            ("win32_baseboard", "manufacturer") => ReadDmi("board_vendor"),
            ("win32_baseboard", "serialnumber") => ReadDmi("board_serial"),
            ("win32_processor", "processorid") => ProcessorId(),
            _ => throw new ManagementException("Nepodporovaný dotaz: " + query)
        };

        return new ManagementObjectCollection(value == null ? new ManagementBaseObject[0] : new[] { new ManagementBaseObject(property, value) });
    }

    private static string ReadDmi(string name)
    {
        try
        {
            return IO.File.ReadAllText("/sys/class/dmi/id/" + name).Trim();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string ProcessorId()
    {
        if (!IO.File.Exists("/proc/cpuinfo")) return null;
        var info = IO.File.ReadAllLines("/proc/cpuinfo").TakeWhile(l => l.Trim().Length > 0)
            .Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2).GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
        if (!info.TryGetValue("cpu family", out var f) || !info.TryGetValue("model", out var m) || !info.TryGetValue("stepping", out var s)) return null;
        int family = int.Parse(f), model = int.Parse(m), stepping = int.Parse(s);
        var signature = (stepping & 0xF) | ((model & 0xF) << 4) | ((Math.Min(family, 0xF) & 0xF) << 8) | ((model >> 4) << 16) | ((family > 0xF ? family - 0xF : 0) << 20);
        // The first eight hex digits are always zeros here, where Windows puts the processor's
        // feature word ahead of the signature.
        return $"{0:X8}{signature:X8}";
    }

    public void Dispose()
    {
    }
}

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly ManagementBaseObject[] objects;

    internal ManagementObjectCollection(ManagementBaseObject[] objects)
    {
        this.objects = objects;
    }

    public IEnumerator<ManagementBaseObject> GetEnumerator() => ((IEnumerable<ManagementBaseObject>)objects).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
    }
}

public class ManagementBaseObject : IDisposable
{
    private readonly string property;
    private readonly object value;

    internal ManagementBaseObject(string property, object value)
    {
        this.property = property;
        this.value = value;
    }

    /// <summary>
    /// A property name other than the queried one gives null in this stub, unlike
    /// System.Management, which throws a ManagementException for an unknown property.
    /// </summary>
    public object this[string propertyName] => string.Equals(propertyName, property, StringComparison.OrdinalIgnoreCase) ? value : null;

    public void Dispose()
    {
    }
}

public class ManagementException : Exception
{
    public ManagementException(string message) : base(message)
    {
    }
}
