/*
 * Maps ContentAlignment values to StringFormat settings for drawing text. The vertical part goes
 * to LineAlignment and the horizontal part to Alignment: Top, Middle and Bottom become Near,
 * Center and Far, and so do Left, Center and Right.
 */
using System.Drawing;

namespace Dalroria.UI.Controls.Helpers;

public static class ContentAlignmentHelper
{
    /// <summary>
    /// Each call returns a new StringFormat, which is IDisposable, so the caller owns it and should
    /// dispose it.
    /// </summary>
    public static StringFormat ToStringFormat(this ContentAlignment ca)
    {
        switch (ca)
        {
            case ContentAlignment.TopLeft: return new StringFormat { LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Near };
            case ContentAlignment.TopCenter: return new StringFormat { LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Center };
            case ContentAlignment.TopRight: return new StringFormat { LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Far };
            case ContentAlignment.MiddleLeft: return new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Near };
            case ContentAlignment.MiddleCenter: return new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
            case ContentAlignment.MiddleRight: return new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Far };
            case ContentAlignment.BottomLeft: return new StringFormat { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Near };
            case ContentAlignment.BottomCenter: return new StringFormat { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Center };
            case ContentAlignment.BottomRight: return new StringFormat { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Far };
            // Only values outside the nine named alignments reach this branch, for example a cast
            // or combined value, and they are drawn centered on both axes.
            default: return new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
        }
    }

}
