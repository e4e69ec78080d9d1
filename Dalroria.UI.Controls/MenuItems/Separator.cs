/*
 * Menu entry that adds no data beyond the base class.
 */
namespace Dalroria.UI.Controls.MenuItems;

public class Separator : MenuItem { }
