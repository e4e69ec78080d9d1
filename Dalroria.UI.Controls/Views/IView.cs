/*
 * Contract for a view that is linked to tree nodes and a manager. It can be activated with a
 * parameter or deactivated, and it exposes its control, its menu items and the controls it uses.
 */
using Dalroria.UI.Controls.MenuItems;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Views;

public interface IView
{
    TreeNode Node { get; }
    TreeNode ActiveNode { get; set; }
    ViewManager Manager { get; set; }
    void Activate(object parameter);
    void Deactivate();
    IEnumerable<MenuItem> Menu { get; }
    Control Control { get; }
    List<Control> UsedControls { get; }
}
