/*
 * A combo box that runs its Command with the selected item whenever the selection changes.
 */
using Dalroria.Core.Base.Types;

namespace Dalroria.UI.Controls;

public class DropDown : ComboBox
{
    public ICommand Command { get; set; }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        base.OnSelectedIndexChanged(e);
        Command?.Execute(SelectedItem);
    }
}
