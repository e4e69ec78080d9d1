/*
 * A thin vertical line in ForeColor, centred in the control.
 */
namespace Dalroria.UI.Controls;

public class Separator : Control
{
    public Separator()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(ForeColor);
        e.Graphics.DrawLine(pen, Width / 2, 0, Width / 2, Height);
    }
}
