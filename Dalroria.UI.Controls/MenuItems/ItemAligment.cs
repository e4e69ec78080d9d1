/*
 * Horizontal placement choices for a menu item: left, right or center.
 */
namespace Dalroria.UI.Controls.MenuItems;

public enum ItemAligment
{
    Left,
    Right,
    Center
}
