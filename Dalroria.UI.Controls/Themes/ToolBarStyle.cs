/*
 * Colours for the toolbar background, label text and separators.
 */
namespace Dalroria.UI.Controls.Themes;

public class ToolBarStyle
{
    public Color BackColor { get; set; }
    public Color ForeColor { get; set; }
    public Color SeparatorColor { get; set; }
}
