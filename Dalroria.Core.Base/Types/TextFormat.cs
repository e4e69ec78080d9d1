/*
 * Optional colour, font style and size for written text; a null member leaves that part of the
 * format unset.
 */
using System.Drawing;

namespace Dalroria.Core.Base.Types
{
    public class TextFormat
    {
        public Color? Color { get; set; }

        public FontStyle? Style { get; set; }

        public float? Size { get; set; }

        public static TextFormat Get(Color? color = null, FontStyle? style = null, float? size = null)
        {
            return new TextFormat { Color = color, Style = style, Size = size };
        }
    }
}
