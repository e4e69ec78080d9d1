/*
 * Loads the installer's settings from BaseDirectory. It tries the new file name first, then the
 * old one, and otherwise starts an empty Config bound to the new name. The chosen path stays in
 * ConfigFile, so Save writes back to the same file that was read, even under the old name. Save
 * deletes that file instead when nothing differs from the defaults: no platform, no source path,
 * and a target path that is empty or equals GetDefaultPath.
 */
using Dalroria.Core.Xml;

namespace Dalroria.Installer;

public class ConfigController
{
    public const string CONFIG_FILE_OLD = "Config.xml";

    public const string CONFIG_FILE_NEW = "Dalroria.Installer.xml";

    public ConfigController(string path)
    {
        BaseDirectory = path;

        Config = Open(CONFIG_FILE_NEW) ??
            Open(CONFIG_FILE_OLD) ??
            CreateDefault(CONFIG_FILE_NEW);
        
        // A Config with no Target gets one pointing at the default path, so DisplayPath has
        // something to show.
        Config.Target ??= new TargetInfo { Path = GetDefaultPath() };
    }

    public string BaseDirectory { get; }

    public string ConfigFile { get; private set; } = null!;

    public Config Config { get; }

    public string DisplayPath => Config.Target.Path!;

    private Config? Open(string fileName)
    {
        var file = Path.Combine(BaseDirectory, fileName);
        // A null return lets the ?? chain in the constructor move on to the next name; ConfigFile
        // is set only once a file exists.
        if (!File.Exists(file)) return null;

        ConfigFile = file;
        using Stream stream = File.OpenRead(ConfigFile);
        using TextReader reader = new StreamReader(stream);
        return Serializer.Deserialize<Config>(reader);
    }

    private Config CreateDefault(string fileName)
    {
        ConfigFile = Path.Combine(BaseDirectory, fileName);
        return new Config();
    }

    public void Save()
    {
        if (IsDefault(Config))
        {
            if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
        }
        else
        {
            using Stream stream = File.Create(ConfigFile);
            using TextWriter writer = new StreamWriter(stream);
            Serializer.Serialize(Config, writer);
        }
    }

    public string GetDefaultPath()
    {
        // A license file beside the installer makes the installer's own folder the default;
        // otherwise the default is a Dalroria folder under the roaming application data folder.
        if (File.Exists(Path.Combine(BaseDirectory, LicenseController.LICENSE_FILE)))
        {
            return BaseDirectory;
        }
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalroria");
    }

    private bool IsDefault(Config? config) =>
        string.IsNullOrEmpty(config?.Target?.Platform) &&
        IsDefaultPath(config?.Target?.Path) &&
        string.IsNullOrEmpty(config?.Source?.Path);

    private bool IsDefaultPath(string? path)
    {
        if (string.IsNullOrEmpty(path)) return true;

        // Trailing separators are cut and case is ignored, so "...\Dalroria\" matches
        // "...\dalroria".
        var trimmedPath = Path.TrimEndingDirectorySeparator(path);
        var defaultPath = GetDefaultPath();

        return trimmedPath.Equals(defaultPath, StringComparison.OrdinalIgnoreCase);
    }


}
