/*
 * A component that owns the current Theme and starts with the built-in Dark theme. Assigning Name
 * loads the matching built-in JSON resource. LoadFile replaces the theme from a file and marks it
 * Custom, so no built-in theme overwrites it. SaveAs writes the current theme back out as JSON.
 */
using System.Buffers;
using System.Text.Json;
using System.ComponentModel;

namespace Dalroria.UI.Controls.Themes;

public class ThemeGallery : Component
{
    private ThemeName name;
    private IContainer components = null;

    public ThemeGallery()
    {
        InitializeComponent();
        Radius = -1;
        Theme = Load(ThemeName.Dark);
    }

    public ThemeGallery(IContainer container)
        : this()
    {
        // Adds itself to the container, so it is disposed together with the container's owner.
        container.Add(this);
    }

    public ThemeName Name
    {
        get => name;
        set
        {
            name = value;
            if (name != ThemeName.Custom)
            {
                Theme = Load(name);
            }
        }
    }

    [Browsable(false)]
    public Theme Theme { get; private set; }
    public int Radius { get; set; }

    private Theme Load(ThemeName name)
    {
        switch (name)
        {
            case ThemeName.Green:
                return Deserialize(Properties.Resources.Green);
            case ThemeName.Blue:
                return Deserialize(Properties.Resources.Blue);
            case ThemeName.Orange:
                return Deserialize(Properties.Resources.Orange);
            case ThemeName.Dark:
            // Any name without its own case loads Dark.
            default:
                return Deserialize(Properties.Resources.Dark);
        }
    }

    public void LoadFile(string file)
    {
        Theme = Deserialize(File.ReadAllBytes(file));
        // Name is set after the file theme is stored. Custom is the one value whose setter does
        // not reload a theme, so the file theme stays.
        Name = ThemeName.Custom;
    }

    public void SaveAs(string path)
    {
        File.WriteAllText(path, Serialize(Theme));
    }

    private Theme Deserialize(byte[] data)
    {
        var jsonReader = new Utf8JsonReader(new ReadOnlySequence<byte>(data));
        return JsonSerializer.Deserialize<Theme>(ref jsonReader, JsonOptions);
    }

    private string Serialize(Theme value)
    {
        return JsonSerializer.Serialize(value, JsonOptions);
    }

    /// <summary>
    /// Each access builds fresh options that carry ColorConverter, so Color properties use its
    /// string forms.
    /// </summary>
    private static JsonSerializerOptions JsonOptions => new()
    {
        Converters = { new ColorConverter() }
    };

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
    }
}
