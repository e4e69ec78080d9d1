/*
 * Treats a panel as a host that shows one child at a time. Show hides every other child, adds the
 * target if it is missing, and makes the target fill the panel. Clear hides all children without
 * removing them.
 */
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Helpers;

public static class PanelHelper
{
    public static void Show(this Panel parent, Control child)
    {
        bool found = false;
        foreach (Control item in parent.Controls)
        {
            if (item == child)
            {
                found = true;
            }
            else
            {
                item.Visible = false;
            }
        }
        
        if (found == false)
        {
            parent.Controls.Add(child);
        }

        // A null child leaves every existing child hidden and hides the panel itself.
        if (child == null)
        {
            parent.Visible = false;
        }
        else
        {
            parent.Visible = true;
            child.Visible = true;
            child.Dock = DockStyle.Fill;
        }
    }

    public static void Clear(this Panel parent)
    {
        foreach (Control item in parent.Controls)
        {
            item.Visible = false;
        }
    }
}
