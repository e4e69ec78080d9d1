/*
 * Holds the installer's XML-serialized settings: where to install, an optional update source, and
 * a platform choice that falls back to the running operating system when none is stored.
 */
using Dalroria.Core.App.FileExtensions;
using System.Xml.Serialization;

namespace Dalroria.Installer;

public class Config
{
    public TargetInfo Target { get; set; } = null!;

    public SourceInfo? Source { get; set; } = null!;

    [XmlIgnore]
    public Platform Platform
    {
        get
        {
            // Matching ignores case; a missing target, a missing platform or any other text yields
            // the OS platform.
            switch (Target?.Platform?.ToLowerInvariant() ?? "")
            {
                case "x86": return Platform.x86;
                case "x64": return Platform.x64;
                default: return InstalledPlatform;
            }
        }

        set
        {
            // Storing null for the OS platform keeps the file following the machine; on a 64-bit
            // OS, setting x64 clears it and setting x86 stores "x86".
            if (Target is not null)
                Target.Platform = value == InstalledPlatform ? null : PlatformName(value);
        }
    }

    private static string? PlatformName(Platform platform)
    {
        switch (platform)
        {
            case Platform.x86: return "x86";
            case Platform.x64: return "x64";
        }

        return null;
    }


    private Platform InstalledPlatform =>
        Environment.Is64BitOperatingSystem ? Platform.x64 : Platform.x86;
}
