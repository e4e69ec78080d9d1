/*
 * Menu entry describing a clickable button: its command, caption, tooltip, image key, optional
 * style type and optional fixed width.
 */
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.Themes;

namespace Dalroria.UI.Controls.MenuItems;

public class Button : MenuItem
{
    public ICommand Command { get; set; }
    public string Text { get; set; }
    public string ToolTip { get; set; }
    public string ImageKey { get; set; }
    public ButtonType? ButtonType { get; set; }
    public int? Width { get; set; }
}
