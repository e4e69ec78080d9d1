/*
 * Holds the colours, corner radius and border sizes a button uses in its normal and hover states,
 * plus a focus colour. Default builds a new instance on every access from system colours, with
 * radius 0 and borders of size 1; Theme.GetButtonStyle falls back to it when a theme defines no
 * styles.
 */
namespace Dalroria.UI.Controls.Themes;

public class ButtonStyle
{
    public Color BackColor { get; set; }
    public Color ForeColor { get; set; }
    public Color BorderColor { get; set; }
    public Color BackColorHover { get; set; }
    public Color ForeColorHover { get; set; }
    public Color BorderColorHover { get; set; }
    public Color FocusColor { get; set; }
    public int Radius { get; set; }
    public int BorderSize { get; set; }
    public int BorderSizeHover { get; set; }

    public static ButtonStyle Default => new()
    {
        BackColor = SystemColors.ControlLight,
        BackColorHover = SystemColors.GradientInactiveCaption,
        ForeColor = SystemColors.ControlText,
        ForeColorHover = SystemColors.ControlText,
        BorderColor = SystemColors.ControlDark,
        BorderColorHover = SystemColors.Highlight,
        FocusColor = SystemColors.ControlDarkDark,
        Radius = 0,
        BorderSize = 1,
        BorderSizeHover = 1
    };
}
