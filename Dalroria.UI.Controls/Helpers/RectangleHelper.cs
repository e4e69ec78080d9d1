/*
 * Rectangle geometry for custom drawing: shrinking by padding, offsetting, resizing around an
 * anchor and building a rounded-corner outline. Resize places the new size inside the old bounds
 * according to a ContentAlignment. GetX handles the horizontal placement and GetY the vertical, so
 * a center alignment keeps the midpoint fixed and a right or bottom alignment keeps that edge
 * fixed. AddRadius returns a GraphicsPath that the caller must dispose.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Helpers;

public static class RectangleHelper
{
    public static Rectangle ApplyPadding(this Rectangle source, Padding padding)
    {
        // Nothing is clamped, so padding larger than the rectangle gives a negative width or
        // height.
        return new Rectangle(source.X + padding.Left, source.Y + padding.Top, source.Width - padding.Left - padding.Right, source.Height - padding.Top - padding.Bottom);
    }

    public static Rectangle ApplyPadding(this Rectangle source, int left, int top, int right, int bottom)
    {
        return new Rectangle(source.X + left, source.Y + top, source.Width - left - right, source.Height - top - bottom);
    }

    public static Rectangle Move(this Rectangle source, int x, int y)
    {
        return new Rectangle(source.X + x, source.Y + y, source.Width, source.Height);
    }

    public static Rectangle Resize(this Rectangle source, int widthDiff, int heightDiff, ContentAlignment alignment = ContentAlignment.TopLeft)
    {
        // Positive differences grow the rectangle and negative ones shrink it. For example,
        // (0,0,100,40) with -20 and -10 at MiddleCenter gives (10,5,80,30).
        return Resize(source, new Size(source.Width + widthDiff, source.Height + heightDiff), alignment);
    }

    public static Rectangle Resize(this Rectangle source, Size newSize, ContentAlignment alignment = ContentAlignment.TopLeft)
    {
        var x = GetX(source, newSize, alignment);
        var y = GetY(source, newSize, alignment);

        return new Rectangle(x, y, newSize.Width, newSize.Height);
    }

    private static int GetX(Rectangle source, Size size, ContentAlignment alignment)
    {
        switch (alignment)
        {
            case ContentAlignment.TopCenter:
            case ContentAlignment.MiddleCenter:
            case ContentAlignment.BottomCenter:
                // Integer division truncates toward zero, so a 21-pixel shrink shifts by 10 and a
                // 21-pixel growth shifts by -10.
                return source.X + (source.Width - size.Width) / 2;
            case ContentAlignment.TopRight:
            case ContentAlignment.MiddleRight:
            case ContentAlignment.BottomRight:
                return source.X + (source.Width - size.Width);
            default:
                return source.X;
        }
    }

    private static int GetY(Rectangle source, Size size, ContentAlignment alignment)
    {
        switch (alignment)
        {
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.MiddleCenter:
            case ContentAlignment.MiddleRight:
                // Vertical counterpart of GetX: the Middle row centers on the height and the
                // Bottom row keeps the bottom edge fixed.
                return source.Y + (source.Height - size.Height) / 2;
            case ContentAlignment.BottomLeft:
            case ContentAlignment.BottomCenter:
            case ContentAlignment.BottomRight:
                return source.Y + (source.Height - size.Height);
            default:
                return source.Y;
        }
    }

    public static GraphicsPath AddRadius(this Rectangle source, int radius)
    {
        // A zero or negative radius returns a plain rectangle path.
        if(radius <=0)
        {
            var path = new GraphicsPath();
            path.AddRectangle(source);
            return path;
        }

        // The diameter is capped at the shorter side so that opposite corner arcs never overlap.
        // For example, radius 30 on a 100×40 rectangle gives a diameter of 40, so the ends become
        // full semicircles.
        var diam = radius * 2;
        if (diam > source.Width) diam = source.Width;
        if (diam > source.Height) diam = source.Height;

        var arc1 = new Rectangle(source.X, source.Y, diam, diam);
        var arc2 = new Rectangle(source.X + source.Width - diam, source.Y, diam, diam);
        var arc3 = new Rectangle(source.X + source.Width - diam, source.Y + source.Height - diam, diam, diam);
        var arc4 = new Rectangle(source.X, source.Y + source.Height - diam, diam, diam);

        var gp = new GraphicsPath();
        gp.StartFigure();
        // The corners go clockwise from bottom-left (90°) through top-left, top-right and
        // bottom-right. GraphicsPath joins consecutive arcs with straight edges, and CloseFigure
        // adds the final left edge.
        gp.AddArc(arc4, 90, 90);
        gp.AddArc(arc1, 180, 90);
        gp.AddArc(arc2, 270, 90);
        gp.AddArc(arc3, 0, 90);
        gp.CloseFigure();

        return gp;
    }
}
