/*
 * Menu entry that holds only a width and has no content of its own.
 */
namespace Dalroria.UI.Controls.MenuItems;

public class Placeholder : MenuItem
{
    public int Width { get; set; }
}
