// Dalroria.Core.Security.Client example: the licence properties control, collapsed and expanded,
// and the licence dialog whose key is shown once it closes.
using Dalroria.Core.Security.Client.Licensing;
using Dalroria.Core.Security.Licensing;

var form = new Form { Text = "Dalroria.Core.Security.Client", ClientSize = new Size(680, 320) };
var properties = new LicensePropertiesControl
{
    Dock = DockStyle.Top,
    License = new LicenseInfo { Id = 42, Application = "Dalroria", Provider = "localhost", Customer = "Ukázkový zákazník", Expiration = DateTime.Today.AddYears(1) }
};
var button = new Button { Text = "Nová licence", Dock = DockStyle.Bottom, Height = 36 };
var result = new Label { Dock = DockStyle.Bottom, Height = 24 };
// Show blocks until the dialog closes. A true result shows the key, and any other result shows
// "Zrušeno".
button.Click += (_, _) =>
{
    var dialog = new LicenseDialog { LicenseServer = "https://localhost:5443/license/generate?app=Dalroria&hwId=EXAMPLE" };
    result.Text = dialog.Show(form) ? "Klíč: " + dialog.LicenseKey : "Zrušeno";
};
// WinForms docks the last-added control first. The button therefore takes the bottom edge, the
// label sits above it and the properties control takes the top.
form.Controls.AddRange(new Control[] { properties, result, button });
// The control is built expanded and collapses only once the window has appeared.
form.Shown += (_, _) => properties.IsExpanded = false;
Application.Run(form);
