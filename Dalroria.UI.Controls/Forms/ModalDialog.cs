/*
 * Hosts a given control in a modal dialog sized to that control, with padding around it and a
 * validator bound to it, and returns true only when the dialog closes with OK.
 */
using Dalroria.UI.App;
using System;
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Forms;

public static class ModalDialog
{
    public static bool Show<T>(T control, string title, Func<T, string> validator, Control parent, int padding = 20) where T : Control
    {
        using var dialog = new ModalDialogForm
        {
            Text = title,
            ClientSize = control.Size,
            Validator = () => validator(control)
        };

        dialog.pnlContent.Controls.Add(control);
        dialog.pnlContent.Padding = new Padding(padding);
        // The dialog's client size is copied from the control before docking, because Fill docking
        // then makes the control follow the panel's size.
        control.Dock = DockStyle.Fill;

        return dialog.ShowDialog(parent) == DialogResult.OK;
    }
}
