/*
 * A button that runs its Command on click and draws itself from the theme's style for its
 * ButtonType: colours and border by hover state, rounded corners, the ImageList image (recoloured to
 * the text colour when TransformImageColor is set) and the text, placed by the alignment properties.
 */
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.Helpers;
using Dalroria.UI.Controls.Themes;

namespace Dalroria.UI.Controls;

public class Button : System.Windows.Forms.Button
{
    /// <summary>
    /// Set on mouse enter and cleared on leave; OnPaint uses it to choose the hover variants of
    /// colour and border size.
    /// </summary>
    private bool hover;

    public Button()
    {
        // UserPaint hands all drawing to OnPaint, and double buffering keeps the repaint on each
        // hover change from flickering.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Radius = -1;
    }

    public ICommand Command { get; set; }

    public ThemeGallery ThemeGallery { get; set; }

    public ButtonType ButtonType { get; set; }

    public bool TransformImageColor { get; set; }

    /// <summary>
    /// Corner radius; -1 takes the gallery's radius, and if that is -1 too, the style's.
    /// </summary>
    public int Radius { get; set; }

    protected ButtonStyle Style => ThemeGallery?.Theme?.GetButtonStyle(ButtonType) ?? ButtonStyle.Default;

    /// <summary>
    /// Command runs after base.OnClick, so Click handlers see the click first.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        Command?.Execute();
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        hover = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var style = Style;
        // A Radius of 5 is used as it stands. With Radius -1 and a gallery radius of 8 the result
        // is 8. With both at -1, or with no gallery, the style's radius is used.
        var radius = Radius >= 0 ? Radius : ThemeGallery?.Radius >= 0 ? ThemeGallery.Radius : style.Radius;
        var back = hover ? style.BackColorHover : style.BackColor;
        var fore = hover ? style.ForeColorHover : style.ForeColor;
        var borderSize = hover ? style.BorderSizeHover : style.BorderSize;

        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        // The area outside the rounded path is cleared to the parent's colour so the corners blend
        // into it.
        e.Graphics.Clear(Parent?.BackColor ?? BackColor);
        // One pixel comes off the width and height so the border stroke on the right and bottom
        // edges stays inside the control.
        var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
        using (var path = bounds.AddRadius(radius.DpiScale(this.DeviceDpi)))
        using (var brush = new SolidBrush(Enabled ? back : SystemColors.Control))
        {
            e.Graphics.FillPath(brush, path);
            if (borderSize > 0)
            {
                using var pen = new Pen(hover ? style.BorderColorHover : style.BorderColor, borderSize);
                e.Graphics.DrawPath(pen, path);
            }
        }

        var content = ClientRectangle.ApplyPadding(Padding);
        // An image found in ImageList under ImageKey takes precedence over the Image property.
        var image = ImageList != null && !string.IsNullOrEmpty(ImageKey) && ImageList.Images.ContainsKey(ImageKey) ? ImageList.Images[ImageKey] : Image;
        if (image != null)
        {
            var imageRect = content.Resize(image.Size, ImageAlign);
            // When there is text beside it, the image keeps its vertical place from ImageAlign but
            // moves to the left edge of the content. The text area then starts past the image
            // width plus Padding.Left.
            if (!string.IsNullOrEmpty(Text) && TextImageRelation == TextImageRelation.ImageBeforeText)
            {
                imageRect = new Rectangle(content.X, imageRect.Y, image.Width, image.Height);
                content = content.ApplyPadding(image.Width + Padding.Left, 0, 0, 0);
            }

            // A null attributes argument draws the image in its own colours.
            using var attributes = TransformImageColor ? ColorHelper.TransformToColor(fore) : null;
            e.Graphics.DrawImage(image, imageRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
        }

        if (!string.IsNullOrEmpty(Text))
        {
            using var textBrush = new SolidBrush(Enabled ? fore : SystemColors.GrayText);
            using var format = TextAlign.ToStringFormat();
            e.Graphics.DrawString(Text, Font, textBrush, content, format);
        }
    }
}
