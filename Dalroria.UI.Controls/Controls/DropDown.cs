/*
 * A combo box that runs its Command with the selected item when the user picks an item, not when
 * binding its DataSource selects one.
 */
using Dalroria.Core.Base.Types;

namespace Dalroria.UI.Controls;

public class DropDown : ComboBox
{
    public ICommand Command { get; set; }

    protected override void OnSelectionChangeCommitted(EventArgs e)
    {
        base.OnSelectionChangeCommitted(e);
        Command?.Execute(SelectedItem);
    }
}
