/*
 * Menu entry describing a drop-down of string items with a caption, tooltip and command.
 */
using Dalroria.Core.Base.Types;
using System.Collections.Generic;

namespace Dalroria.UI.Controls.MenuItems;

public class DropDown : MenuItem
{
    public ICommand Command { get; set; }
    public string Text { get; set; }
    public string ToolTip { get; set; }
    public IEnumerable<string> Items { get; set; }
}
