/*
 * Base for menu entries, holding visibility, which defaults to true, and horizontal alignment.
 */
namespace Dalroria.UI.Controls.MenuItems;

public abstract class MenuItem
{
    public bool Visible { get; set; } = true;
    public ItemAligment Aligment { get; set; }
}
