/*
 * A progress bar that draws its Text centred over the bar.
 */
using System.ComponentModel;

namespace Dalroria.UI.Controls;

public class ProgressBarWithText : ProgressBar
{
    public ProgressBarWithText()
    {
        // UserPaint replaces the native bar with OnPaint's drawing, so text can be drawn over it.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    /// <summary>
    /// Browsable and EditorBrowsable bring back Text, which ProgressBar hides. The setter repaints
    /// because the bar would not otherwise show the new text.
    /// </summary>
    [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
    public override string Text
    {
        get => base.Text;
        set
        {
            base.Text = value;
            Invalidate();
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
        e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
        // The fill is skipped when the range is empty, which avoids dividing by zero.
        if (Maximum > Minimum)
        {
            // The long product avoids overflow. With Width 200, Minimum 0, Maximum 100 and Value
            // 25, the fill is 199 × 25 / 100 = 49 pixels.
            var width = (int)((long)bounds.Width * (Value - Minimum) / (Maximum - Minimum));
            e.Graphics.FillRectangle(SystemBrushes.Highlight, 0, 0, width, Height);
        }
        e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds);
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}
