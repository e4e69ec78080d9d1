/*
 * Stand-in for the DeviceId.Windows package, which no registry here serves: only the members that
 * Sync.Client calls. OnWindows runs its action on Windows alone; AddMotherboardSerialNumber reads
 * the board's serial number through WMI.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace DeviceId.Windows;

public static class WindowsDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            windowsBuilder?.Invoke(new WindowsDeviceIdBuilder(builder));
        }

        return builder;
    }
}

public class WindowsDeviceIdBuilder
{
    private readonly DeviceIdBuilder builder;

    public WindowsDeviceIdBuilder(DeviceIdBuilder builder)
    {
        this.builder = builder;
    }

    public WindowsDeviceIdBuilder AddMotherboardSerialNumber()
    {
        builder.AddComponent("MotherboardSerialNumber", new WmiComponent("Win32_BaseBoard", "SerialNumber"));
        return this;
    }

    private class WmiComponent(string className, string propertyName) : IDeviceIdComponent
    {
        public string GetValue()
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}");
            return string.Join(",", searcher.Get().Cast<ManagementBaseObject>().Select(o => o[propertyName]?.ToString()?.Trim()));
        }
    }
}
