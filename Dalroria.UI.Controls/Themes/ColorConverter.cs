/*
 * Reads and writes System.Drawing colours in theme JSON as strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.UI.Controls.Themes;

public class ColorConverter : JsonConverter<Color>
{
    public override Color Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        try
        {
            var value = reader.GetString();
            // The null that Write emits for Color.Empty reads back as Color.Empty, either here or
            // through the catch.
            if (value.IsNullOrEmpty()) return Color.Empty;

            // The semicolon form is decimal red;green;blue, so "34;139;34" gives an opaque colour
            // with those channels; any further parts are ignored.
            if (value.Contains(';'))
            {
                var parts = value.Split(';');
                return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
            }

            if (value.StartsWith("#"))
            {
                return ColorTranslator.FromHtml(value);
            }

            // Anything else is treated as a known colour name. Any parse failure above returns
            // Color.Empty.
            return Color.FromName(value);
        }
        catch
        {
            return Color.Empty;
        }
    }

    public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
    {
        if (value == Color.Empty)
        {
            writer.WriteNullValue();
        }
        else
        {
            var name = value.Name;
            // A colour built from numbers has a hex ARGB name, which starts with "ff" when it is
            // opaque; such colours are written as R;G;B, other ones as #AARRGGBB, while named
            // colours keep their name.
            if (name.StartsWith("ff"))
            {
                writer.WriteStringValue(@$"{value.R};{value.G};{value.B}");
            }
            else
            {
                writer.WriteStringValue(value.IsNamedColor ? name : "#" + name);
            }
        }
    }
}
