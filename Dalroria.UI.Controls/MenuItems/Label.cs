/*
 * Menu entry that carries only a piece of text.
 */
namespace Dalroria.UI.Controls.MenuItems;

public class Label : MenuItem
{
    public string Text { get; set; }
}
