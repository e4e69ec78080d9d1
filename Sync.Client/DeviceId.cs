/*
 * Derives the machine id from the motherboard serial on Windows; Value computes it once, while
 * Compute recomputes on each call.
 */
using DeviceId;
using DeviceId.Windows;

namespace Sync.Client;

public static class DeviceId
{
    public static string Value { get; } = Compute();

    public static string Compute()
    {
        return new DeviceIdBuilder()
            .OnWindows(windows => windows.AddMotherboardSerialNumber())
            .ToString()!;
    }
}
