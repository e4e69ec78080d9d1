/*
 * Tests the licence dialog and the licence properties control on the UI thread. The dialog's Show
 * blocks in a modal loop, so a 50 ms timer acts inside it. The first tick clicks OK with no key,
 * records the message and the server text, checks the dialog stays open, and then enters a key.
 * The second tick clicks OK again, which closes the dialog. The properties control is filled from
 * a LicenseInfo, cleared with an empty one, and collapsed and expanded again.
 */
using Dalroria.Core.Security.Client.Licensing;
using Dalroria.Core.Security.Licensing;
using Dalroria.UI.App;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Dalroria.Tests;

[Collection("UI")]
public class SecurityClientTests
{
    [Fact]
    public void LicenseDialogKeepsOpenWithoutKeyAndReturnsTheKey()
    {
        using var parent = new Form();
        parent.Show();
        var dialog = new LicenseDialog { LicenseServer = "https://localhost:5443/license/generate?app=A&hwId=H" };
        string message = null, server = null;
        var timer = new Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var form = Application.OpenForms.OfType<ModalDialogForm>().FirstOrDefault();
            if (form == null) return;
            var control = form.pnlContent.Controls.OfType<LicenseDialogControl>().Single();
            if (message == null)
            {
                server = control.txtLicenseServer.Text;
                form.btnOk.PerformClick();
                message = form.lblMessage.Text;
                Assert.True(form.Visible);
                control.txtLicenseKey.Text = "{\"id\":1}";
            }
            else
            {
                timer.Stop();
                form.btnOk.PerformClick();
            }
        };
        timer.Start();

        Assert.True(dialog.Show(parent));
        Assert.Equal("Není zadán licenční klíč.", message);
        Assert.Equal("https://localhost:5443/license/generate?app=A&hwId=H", server);
        Assert.Equal("{\"id\":1}", dialog.LicenseKey);
    }

    [Fact]
    public void LicensePropertiesControlShowsLicenceAndCollapsesRows()
    {
        using var form = new Form();
        var control = new LicensePropertiesControl();
        form.Controls.Add(control);
        form.Show();

        control.License = new LicenseInfo { Id = 7, Application = "Dalroria", Provider = "localhost", Customer = "Zákazník", Expiration = new DateTime(2030, 1, 31) };
        // The expiration is shown with the current culture's short date format "d".
        Assert.Equal(new[] { "7", "Dalroria", "localhost", "Zákazník", new DateTime(2030, 1, 31).ToString("d") },
            new[] { control.txtLicenseId.Text, control.txtApplication.Text, control.txtProvider.Text, control.txtCustomer.Text, control.txtExpiration.Text });
        control.License = new LicenseInfo();
        // An empty LicenseInfo must leave both the id and the expiration fields blank.
        Assert.Equal("", control.txtLicenseId.Text + control.txtExpiration.Text);

        control.IsExpanded = false;
        Assert.False(control.txtLicenseId.Visible);
        control.IsExpanded = true;
        Assert.True(control.txtCustomer.Visible);
    }
}
