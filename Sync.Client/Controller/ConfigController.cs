/*
 * Keeps the sync client's Config together with the file it is saved to, and reports each step on
 * the console. ValidateLicense checks the license and prints its expiration. An expired license is
 * still accepted for twelve months after expiration, with a warning during the last four of those
 * months. EditLicense gets a new key through LicenseDialog from the license server, using the site
 * id and this machine's DeviceId, then replaces the license, clears the console and saves.
 */
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Security.Licensing;
using Dalroria.Core.Sql.Client;
using Dalroria.Core.Xml;
using Dalroria.Core.Security.Client.Licensing;
using Sync.Client.Cfg;

namespace Sync.Client.Controller;

public class ConfigController
{
    private readonly string configFile;
    private readonly IConsoleWriter console;
    private readonly LicenseValidator licenseValidator;

    public ConfigController(Config config, string configFile, IConsoleWriter console, LicenseValidator licenseValidator)
    {
        Config = config;
        this.configFile = configFile;
        this.console = console;
        this.licenseValidator = licenseValidator;
    }

    public Config Config { get; }

    public void SaveConfig()
    {
        // Spaces and line breaks are stripped from the signature before writing, so a key pasted
        // across lines is stored as one string.
        Config.License.Signature = Config.License.Signature.RemoveCharacters(' ', '\n', '\r');
        using (var fs = File.Create(configFile))
        {
            var writer = new StreamWriter(fs);
            Serializer.Serialize(Config, writer);
            console.Write("Konfigurace byla uložena");
        }
    }

    public bool ValidateLicense()
    {
        try
        {
            console.Write("Kontrola licence", Color.Green, FontStyle.Bold);
            console.NewLine();
            
            licenseValidator.Validate(Config.License);
            
            console.Write($"    licence je platná do\t{Config.License.Expiration:d}", Color.DimGray, FontStyle.Regular);
            console.NewLine();
            console.NewLine();
            return true;
        }
        catch (Exception exp)
        {
            // Only this exact expiration message gets the grace period; any other failure is
            // reported as invalid.
            if (exp.Message == "Platnost licence vypršela.")
            {
                // A license that expired 5 months ago is accepted silently. At 10 months it is
                // accepted with the last allowed date shown. At 13 months it falls through and
                // fails.
                if (Config.License.Expiration.AddMonths(12) >= DateTime.Today)
                {
                    if (Config.License.Expiration.AddMonths(8) < DateTime.Today)
                    {
                        console.Write($"    Program můžete používat maximálně do {Config.License.Expiration.AddMonths(12):d}.", Color.Red, FontStyle.Regular);
                        console.NewLine();
                        console.NewLine();
                    }
                    return true;
                }
            }

            console.Write("    " + exp.Message, Color.Red);
            console.NewLine();
            // Missing SQL settings are reported along with the license error.
            if (!Config.Sql.ContainsConnectionString())
            {
                console.Write("    Chybějící nastavení SQL serveru.", Color.Red);
                console.NewLine();
            }

            console.NewLine();
            return false;
        }
    }

    public bool EditLicense(Control parent)
    {
        var provider = Config.License.Provider;
        // A bare localhost provider gets port 5443 in the URL.
        if(provider.Equals("localhost", StringComparison.OrdinalIgnoreCase)) provider = "localhost:5443";
        var dialog = new LicenseDialog
        {
            LicenseServer = $"https://{provider}/license/generate?siteId={Config.License.SiteId}&hwId={DeviceId.Value}"
        };
        if (dialog.Show(parent))
        {
            // The parsed key replaces the whole License. The console is cleared first, so the save
            // message is the only line left.
            Config.License = licenseValidator.Parse<Cfg.LicenseInfo>(dialog.LicenseKey);
            console.Clear();
            SaveConfig();
            return true;
        }

        return false;
    }
}
