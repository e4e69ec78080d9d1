/*
 * Prefills the server field from LicenseServer, shows the control through ModalDialog.Show with
 * Validate as its check, and returns that call's result.
 */
using System;
using System.Windows.Forms;
using Dalroria.UI.Controls.Forms;
using Dalroria.UI.Controls.Helpers;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Security.Client.Licensing
{
    public class LicenseDialog
    {
        public bool Show(Control parent)
        {
            var control = new LicenseDialogControl();
            control.txtLicenseServer.Text = LicenseServer;
            return ModalDialog.Show<LicenseDialogControl>(control, "Nová licence", Validate, parent, HighDpiHelper.DpiScale(20, parent.DeviceDpi));
        }

        /// <summary>
        /// Stores both fields before checking, so they keep the entered text even when the key is
        /// missing; an empty string means valid.
        /// </summary>
        private string Validate(LicenseDialogControl control)
        {
            LicenseKey = control.txtLicenseKey.Text;
            LicenseServer = control.txtLicenseServer.Text;
            if (!LicenseKey.IsNullOrEmpty())
                return String.Empty;
            return "Není zadán licenční klíč.";
        }

        public string LicenseServer { get; set; }
        public string LicenseKey { get; set; }
    }
}
