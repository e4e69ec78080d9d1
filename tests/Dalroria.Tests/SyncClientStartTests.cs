/*
 * Tests the sync client's start: reading settings through Startup, the licence check with its
 * tolerance of expiry, the SQL password stored encrypted, entering a licence key through the modal
 * dialog, and fetching a new file from the update service. Licences are signed with a key pair
 * made for this run and bound to DeviceId.Value. CreateController builds a ConfigController
 * directly, with a temp settings file and a console box the tests read. The dialog test reads the
 * saved file's path from the private field configFile.
 */
using System.Security.Cryptography;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Security.Cryptography;
using Dalroria.Core.Security.Licensing;
using Dalroria.Core.Sql.Client;
using Microsoft.Extensions.DependencyInjection;
using Sync.Client;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Xunit;
using File = System.IO.File;

namespace Dalroria.Tests;

[Collection("UI")]
public class SyncClientStartTests : IClassFixture<SyncStandIns>
{
    // Generated for this run only; the private half is never written anywhere.
    private static readonly RSA Rsa = RSA.Create(2048);

    private static string WriteConfig(string server = "127.0.0.1,1", string database = "Sync")
    {
        // The settings file sits in Application.StartupPath under a unique name. Its licence has
        // no signature and an expiry long past.
        var name = $"test{Guid.NewGuid():N}.config.xml";
        File.WriteAllText(Path.Combine(Application.StartupPath, name),
            $"<Config><License><Provider>localhost</Provider><Expiration>2020-01-01T00:00:00</Expiration></License><Sql><Server>{server}</Server><Database>{database}</Database></Sql>" +
            "<Uploader><Enabled>true</Enabled></Uploader><Downloader><Enabled>true</Enabled></Downloader></Config>");
        return name;
    }

    private static (ConfigController controller, System.Windows.Forms.RichTextBox box) CreateController(Sync.Client.Cfg.LicenseInfo license, bool withSql = true)
    {
        var box = new System.Windows.Forms.RichTextBox();
        var config = new Config { License = license };
        // Without Sql settings the licence check also writes the SQL server message. The tests
        // here pass withSql, so that message must not appear.
        if (withSql) { config.Sql = new SqlConfig { Server = "s", Database = "d" }; }
        var validator = new LicenseValidator(Rsa.ToXmlString(false), Sync.Client.DeviceId.Value);
        return (new ConfigController(config, Path.GetTempFileName(), new Dalroria.UI.Controls.RichTextBox.ConsoleWriter(box), validator), box);
    }

    private static Sync.Client.Cfg.LicenseInfo Signed(DateTime expiration)
    {
        var license = new Sync.Client.Cfg.LicenseInfo { Id = 3, Provider = "localhost", Customer = "Zákazník", Application = "Sync", Expiration = expiration, HardwareId = Sync.Client.DeviceId.Value };
        license.Signature = Convert.ToBase64String(Rsa.SignData(LicenseValidator.GetSignedData(license), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        return license;
    }

    [Fact]
    public void StartReadsSettingsAndRefusesTheLicence()
    {
        // Empty server and database settings make the console mention the SQL server next to the
        // licence refusal. The file is deleted once the services have been resolved.
        var file = WriteConfig("", "");
        using var services = Startup.GetServiceProvider(new System.Windows.Forms.RichTextBox(), file);
        var controller = services.GetRequiredService<ConfigController>();
        var console = services.GetRequiredService<IConsoleWriter>();
        File.Delete(Path.Combine(Application.StartupPath, file));

        Assert.Equal("localhost", controller.Config.License.Provider);
        Assert.False(controller.ValidateLicense());
        var text = console.Save();
        Assert.Contains("Kontrola licence", text);
        Assert.Contains("Neplatn", text);
        Assert.Contains("SQL serveru", text);
    }

    /// <summary>
    /// The cases are: 30 days ahead is valid with a confirmation; 90 days past is valid and writes
    /// only the check's header line; 300 days past is still valid but warns; 400 days past is
    /// refused.
    /// </summary>
    [Theory]
    [InlineData(30, true, "licence je platn")]
    [InlineData(-90, true, null)]
    [InlineData(-300, true, "maxim")]
    [InlineData(-400, false, "Platnost licence vypr")]
    public void ValidateLicenseToleratesExpiryForTwelveMonths(int days, bool valid, string text)
    {
        var (controller, box) = CreateController(Signed(DateTime.Today.AddDays(days)));

        Assert.Equal(valid, controller.ValidateLicense());
        if (text != null) { Assert.Contains(text, box.Text); }
        Assert.DoesNotContain("SQL serveru", box.Text);
        if (days == -90) { Assert.Equal("Kontrola licence", box.Text.Trim()); }
    }

    [Fact]
    public void SettingsStoreThePasswordEncryptedAndSaveTheFile()
    {
        var file = WriteConfig();
        var path = Path.Combine(Application.StartupPath, file);
        using (var services = Startup.GetServiceProvider(new System.Windows.Forms.RichTextBox(), file))
        {
            var presenter = services.GetRequiredService<ConfigPresenter>();
            presenter.Uid = "sa";
            // The password is set through the presenter and then saved, so the file must not
            // contain it as plain text.
            presenter.SqlPassword = "Heslo1";
            services.GetRequiredService<ConfigController>().SaveConfig();
        }

        Assert.DoesNotContain("Heslo1", File.ReadAllText(path));
        // A second provider, built without a console box, reads the file back and decrypts the
        // password. The credential's password length of 6 matches "Heslo1".
        using (var services = Startup.GetServiceProvider(null, file))
        {
            Assert.Equal("Heslo1", services.GetRequiredService<ConfigPresenter>().SqlPassword);
            var credential = services.GetRequiredService<Config>().Sql.GetCredential();
            Assert.Equal("sa", credential.UserId);
            Assert.Equal(6, credential.Password.Length);
        }
        File.Delete(path);
    }

    [Fact]
    public void LicenceKeyIsParsedAndSavedButStillRefused()
    {
        var (controller, box) = CreateController(new Sync.Client.Cfg.LicenseInfo { Provider = "localhost" });
        using var parent = new Form();
        parent.Show();
        string server = null;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        // EditLicense blocks in the modal dialog, so a timer finds the dialog, reads the server
        // text, enters a key and clicks OK.
        timer.Tick += (_, _) =>
        {
            var form = Application.OpenForms.OfType<Dalroria.UI.App.ModalDialogForm>().FirstOrDefault();
            if (form == null) return;
            timer.Stop();
            var control = form.pnlContent.Controls.OfType<Dalroria.Core.Security.Client.Licensing.LicenseDialogControl>().Single();
            server = control.txtLicenseServer.Text;
            control.txtLicenseKey.Text = "{\"Id\":9,\"Provider\":\"localhost\",\"Customer\":\"Firma\",\"Expiration\":\"2030-01-01T00:00:00\",\"Signature\":\"AAAA\"}";
            form.btnOk.PerformClick();
        };
        timer.Start();

        Assert.True(controller.EditLicense(parent));
        // The server text is built from the siteId and the device id. The key's Id and Customer
        // are taken into the settings and saved to the file, yet ValidateLicense still returns
        // false.
        Assert.Equal($"https://localhost:5443/license/generate?siteId=0&hwId={Sync.Client.DeviceId.Value}", server);
        Assert.Equal(9, controller.Config.License.Id);
        var saved = Dalroria.Core.Xml.Serializer.Deserialize<Config>(new StringReader(File.ReadAllText(GetConfigFile(controller))));
        Assert.Equal("Firma", saved.License.Customer);
        Assert.False(controller.ValidateLicense());
    }

    [Fact]
    public void UpdateAtStartFetchesANewFileFromTheUpdateService()
    {
        var name = $"update{Guid.NewGuid():N}.txt";
        // The file is placed in the update service's SNC folder and must arrive under the same
        // name in Application.StartupPath.
        var served = Path.Combine(SqlStandIn.Root, "stubs", "UpdateService", "files", "SNC", name);
        var landed = Path.Combine(Application.StartupPath, name);
        File.WriteAllText(served, "nový");
        var box = new System.Windows.Forms.RichTextBox();
        var proxy = System.Net.WebRequest.DefaultWebProxy;
        // As http_proxy does for the program: the vendor's address reaches the update stand-in.
        System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:8085", true);
        try
        {
            var update = Updater.Update(new Dalroria.Core.App.Updater.ConsoleUpdateProgressWriter(new Dalroria.UI.Controls.RichTextBox.ConsoleWriter(box), Color.Green, Color.DimGray, Color.Red, "    "));
            while (!update.IsCompleted) { Application.DoEvents(); Thread.Sleep(5); }
            update.GetAwaiter().GetResult();
            Assert.Equal("nový", File.ReadAllText(landed));
            // The console must name the file, followed later on the same line by "AKTUALIZOVÁNO".
            Assert.Matches(name + ".*AKTUALIZOVÁNO", box.Text);
        }
        finally
        {
            System.Net.WebRequest.DefaultWebProxy = proxy;
            File.Delete(served);
            File.Delete(landed);
        }
    }

    /// <summary>
    /// Reads the private field configFile by reflection to find the file ConfigController saved to.
    /// </summary>
    private static string GetConfigFile(ConfigController controller) =>
        (string)typeof(ConfigController).GetField("configFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(controller);
}
