/*
 * Wraps one resource entry as a sized image by splitting the entry name at its last underscore
 * into a lowercased key and an integer size. Entries that are not images, or whose names fail to
 * parse, keep a null Key and a Size of 0, so a Size above zero marks a usable image.
 */
using Dalroria.Core.Base.Extensions;
using System.Collections;
using System.Drawing;

namespace Dalroria.UI.Controls.Components;

public class ResourceImage
{
    public ResourceImage(DictionaryEntry dictionaryEntry)
    {
        var image = dictionaryEntry.Value as Image;
        if (image != null)
        {
            if (TryParseKey(dictionaryEntry.Key, out var key, out var size))
            {
                this.Key = key;
                this.Size = size;
                this.Image = image;
            }
        }
    }

    private bool TryParseKey(object value, out string key, out int size)
    {
        string text = (string)value;
        if (text.HasValue(false))
        {
            // The last underscore wins, so "Open_File_32" gives key "open_file" and size 32; pos >
            // 0 rejects names that start with the underscore.
            int pos = text.LastIndexOf('_');
            if (pos > 0)
            {
                key = text.Substring(0, pos).ToLowerInvariant();
                if (int.TryParse(text.Substring(pos + 1), out int sizeInt))
                {
                    size = sizeInt;
                    return true;
                }
            }
        }
        key = "";
        size = 0;
        return false;
    }

    public string Key { get; }
    public int Size { get; }
    public Image Image { get; }
}
