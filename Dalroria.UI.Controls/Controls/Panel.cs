/*
 * A panel that draws borders on the chosen sides and, when a side is sizable, lets the user drag
 * that border to resize the docked panel; the border takes DragColor while it is dragged.
 */
using Dalroria.UI.Controls.Common;

namespace Dalroria.UI.Controls;

public class Panel : System.Windows.Forms.Panel
{
    /// <summary>
    /// Set from mouse down to mouse up on a sizable border. It is kept in screen coordinates, which
    /// do not move while the panel is resized or shifted by docking; dragSize holds the size at
    /// that moment.
    /// </summary>
    private Point? dragStart;
    private Size dragSize;

    public Panel()
    {
        // ResizeRedraw repaints the borders in their new place on every resize, including during a
        // drag.
        SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        BorderColor = Color.Gray;
        DragColor = Color.RoyalBlue;
    }

    public Color BorderColor { get; set; }

    public BorderPositions Borders { get; set; }

    public int BorderSize { get; set; }

    public BorderPositions SizableBorder { get; set; }

    public Color DragColor { get; set; }

    /// <summary>
    /// Mono's Control has no DeviceDpi; ToolBar reads it by its simple name.
    /// </summary>
    public int DeviceDpi => MonoCompat.ScreenDpi;

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (BorderSize <= 0) return;

        foreach (BorderPositions side in new[] { BorderPositions.Top, BorderPositions.Bottom, BorderPositions.Left, BorderPositions.Right })
        {
            if (!Borders.HasFlag(side)) continue;
            // While a drag runs, every drawn side that is also sizable takes DragColor, not only
            // the side that was grabbed.
            var color = dragStart.HasValue && SizableBorder.HasFlag(side) ? DragColor : BorderColor;
            using var brush = new SolidBrush(color);
            e.Graphics.FillRectangle(brush, GetBorder(side, BorderSize));
        }
    }

    /// <summary>
    /// Any side other than Top, Bottom and Left gets the right-hand strip.
    /// </summary>
    private Rectangle GetBorder(BorderPositions side, int size) => side switch
    {
        BorderPositions.Top => new Rectangle(0, 0, Width, size),
        BorderPositions.Bottom => new Rectangle(0, Height - size, Width, size),
        BorderPositions.Left => new Rectangle(0, 0, size, Height),
        _ => new Rectangle(Width - size, 0, size, Height)
    };

    /// <summary>
    /// The sizable side under the mouse, within the panel's padding on that side (at least 4 pixels).
    /// </summary>
    private BorderPositions HitSizableBorder(Point p)
    {
        foreach (BorderPositions side in new[] { BorderPositions.Top, BorderPositions.Bottom, BorderPositions.Left, BorderPositions.Right })
        {
            // MainForm's pnlLeft has Padding.Right 4, which gives a 4 pixel grip at its right
            // edge; a side with no padding still gets 4 pixels.
            var grip = Math.Max(4, side switch { BorderPositions.Top => Padding.Top, BorderPositions.Bottom => Padding.Bottom, BorderPositions.Left => Padding.Left, _ => Padding.Right });
            if (SizableBorder.HasFlag(side) && GetBorder(side, grip).Contains(p)) return side;
        }
        return BorderPositions.None;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left && HitSizableBorder(e.Location) != BorderPositions.None)
        {
            // Only a left-button press on a sizable side starts a drag; the repaint shows
            // DragColor.
            dragStart = PointToScreen(e.Location);
            dragSize = Size;
            Invalidate();
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (dragStart.HasValue)
        {
            var p = PointToScreen(e.Location);
            int dx = p.X - dragStart.Value.X, dy = p.Y - dragStart.Value.Y;
            // Sizes come from the start size plus the total mouse offset, not step by step.
            // Dragging the right border of a 300 pixel wide panel 50 pixels to the right gives
            // 350. For left and top borders the offset is subtracted, and no size goes below zero.
            if (SizableBorder.HasFlag(BorderPositions.Right)) Width = Math.Max(0, dragSize.Width + dx);
            if (SizableBorder.HasFlag(BorderPositions.Left)) Width = Math.Max(0, dragSize.Width - dx);
            if (SizableBorder.HasFlag(BorderPositions.Bottom)) Height = Math.Max(0, dragSize.Height + dy);
            if (SizableBorder.HasFlag(BorderPositions.Top)) Height = Math.Max(0, dragSize.Height - dy);
            // Returning here keeps the cursor unchanged for the rest of the drag.
            return;
        }

        var side = HitSizableBorder(e.Location);
        Cursor = side is BorderPositions.Left or BorderPositions.Right ? Cursors.SizeWE
            : side is BorderPositions.Top or BorderPositions.Bottom ? Cursors.SizeNS : Cursors.Default;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Releasing any button ends the drag, and the repaint restores BorderColor.
        dragStart = null;
        Invalidate();
    }
}
