/*
 * Scales pixel sizes and paddings from the 96-DPI baseline to a given DPI.
 */
using System;
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Helpers;

public static class HighDpiHelper
{
    public static int DpiScale(this int value, int dpi)
    {
        var result = value * dpi / 96.0;
        // Subtracting 0.25 before rounding biases results down. For example, 5 at 144 DPI is 7.5,
        // which becomes 7.25 and then 7.
        return (int)Math.Round(result - 0.25, 0);
    }

    public static Padding DpiScale(this Padding value, int dpi)
    {
        return new Padding(DpiScale(value.Left, dpi), DpiScale(value.Top, dpi), DpiScale(value.Right, dpi), DpiScale(value.Bottom, dpi));
    }
}
