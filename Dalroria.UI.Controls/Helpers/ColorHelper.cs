/*
 * Converts colors for drawing and for storage. TransformToColor builds image attributes that
 * recolor every pixel to one color while keeping each pixel's alpha. The other two methods turn a
 * color into and out of delimited "R;G;B" text.
 */
using Dalroria.Core.Base.Extensions;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dalroria.UI.Controls.Helpers;

public static class ColorHelper
{
    public static ImageAttributes TransformToColor(Color color)
    {
        float r = color.R / 255f;
        float g = color.G / 255f;
        float b = color.B / 255f;

        // The zero RGB rows drop the source color, the alpha row passes alpha through, and the
        // last row adds the target. Red (255,0,0) makes every pixel (1,0,0) in normalized terms,
        // with its own alpha.
        float[][] matrixItems =
        {
            new float[] { 0, 0, 0, 0, 0 },
            new float[] { 0, 0, 0, 0, 0 },
            new float[] { 0, 0, 0, 0, 0 },
            new float[] { 0, 0, 0, 1, 0 },
            new float[] { r, g, b, 0, 1 }
        };

        var imageAttributes = new ImageAttributes();
        imageAttributes.SetColorMatrix(new ColorMatrix(matrixItems));
        
        return imageAttributes;
    }

    public static Color? FromRgbString(string value, char delimiter =';')
    {
        if (value.IsNullOrEmpty())
            return null;

        var values = value.Split(delimiter);
        // Anything other than exactly three parts, or any part that is not an integer, yields
        // null.
        if (values.Length == 3)
        {
            if (int.TryParse(values[0], out int r))
            {
                if (int.TryParse(values[1], out int g))
                {
                    if (int.TryParse(values[2], out int b))
                    {
                        // Components outside 0–255 make Color.FromArgb throw instead of returning
                        // null.
                        return Color.FromArgb(r, g, b);
                    }
                }
            }
        }
        return null;
    }

    public static string ToRgbString(Color? color, char delimiter = ';')
    {
        if (!color.HasValue)
            return string.Empty;

        // Color.Empty also gives empty text, which FromRgbString reads back as null.
        if (color == null || color == Color.Empty)
            return string.Empty;

        return $"{color.Value.R}{delimiter}{color.Value.G}{delimiter}{color.Value.B}";
    }

}
