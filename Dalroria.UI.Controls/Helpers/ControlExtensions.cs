/*
 * Walks up the Parent chain and returns the outermost ancestor, or the control itself when it has
 * no parent.
 */
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Helpers;

public static class ControlExtensions
{
    public static Control GetTopmostParent(this Control control)
    {
        Control current = control;
        while (current.Parent != null)
        {
            current = current.Parent;
        }
        return current;
    }
}
