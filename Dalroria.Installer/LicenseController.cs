/*
 * Keeps the installer's license as an XML file in the target folder, checks it against an RSA
 * public key resource and a hardware id, and replaces it from a license server through a dialog or
 * by renewal. Reads go through ExtendedLicenseInfo, so a SkipUpdate flag travels beside the signed
 * fields. Each new license is written back with Save.
 */
using Dalroria.Core.Security.Client.Licensing;
using Dalroria.Core.Security.Licensing;
using Dalroria.Core.Xml;
using Dalroria.Installer;
using System.Net.Http.Headers;
using System.Xml.Serialization;

namespace Dalroria.Installer;

/// <summary>
/// The root name matches the plain license element, so the file keeps that element name while
/// adding SkipUpdate.
/// </summary>
[XmlRoot(ElementName = "LicenseInfo")]
public class ExtendedLicenseInfo
{
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to deserialize.
    /// </summary>
    public ExtendedLicenseInfo()
    {

    }

    public ExtendedLicenseInfo(LicenseInfo license, bool skipUpdate)
    {
        Id = license.Id;
        Provider = license.Provider;
        Customer = license.Customer;
        Application = license.Application;
        Expiration = license.Expiration;
        Signature = license.Signature;
        HardwareId = license.HardwareId;
        SkipUpdate = skipUpdate;
    }

    public LicenseInfo CreateLicenseInfo()
    {
        return new LicenseInfo
        {
            Id = Id,
            Provider = Provider,
            Customer = Customer,
            Application = Application,
            Expiration = Expiration,
            Signature = Signature,
            HardwareId = HardwareId
        };
    }

    public int Id { get; set; }

    public string? Provider { get; set; }

    public string? Customer { get; set; }

    public string? Application { get; set; }

    public DateTime Expiration { get; set; }

    public string? Signature { get; set; }

    public string? HardwareId { get; set; }

    public bool SkipUpdate { get; set; }
}

public class LicenseController
{
    public const string LICENSE_FILE = "License.xml";

    private readonly Config config;
    private readonly LicenseValidator validator;

    public LicenseController(Config config, string? hardwareId)
    {
        this.config = config;

        // A missing file yields a default license with only provider and application set, so
        // server URLs can still be built.
        License = Open() ?? CreateDefault();

        if (string.IsNullOrEmpty(hardwareId))
        {
            // Falling back to the stored hardware id lets callers pass null, as Installer does.
            hardwareId = License.HardwareId;
        }

        validator = new LicenseValidator(Properties.Resources.RSA_Public, hardwareId);
    }

    private string Path => System.IO.Path.Combine(config.Target!.Path!, LICENSE_FILE);

    public LicenseInfo License { get; private set; }

    public void Reload()
    {
        License = Open() ?? CreateDefault();
    }

    public bool SkipUpdate { get; private set; }

    public void Validate()
    {
        validator.Validate(License);
    }

    private LicenseInfo? Open()
    {
        // When the file is absent, SkipUpdate keeps its previous value, since only a successful
        // read sets it.
        if (!File.Exists(Path)) return null;

        using Stream stream = File.OpenRead(Path);
        using TextReader reader = new StreamReader(stream);

        var extended = Serializer.Deserialize<ExtendedLicenseInfo>(reader);

        SkipUpdate = extended.SkipUpdate;

        return extended.CreateLicenseInfo();
    }

    private static LicenseInfo CreateDefault()
    {
        return new LicenseInfo
        {
            Provider = "admin.vendor.example",
            Application = "Dalroria"
        };
    }

    public void CreateLicense(Form parent)
    {
        var dialog = new LicenseDialog
        {
            LicenseServer = $"https://{License.Provider}/license/generate?app={License.Application}&hwId={validator.HardwareId}"
        };

        if (dialog.Show(parent))
        {
            // The pasted key is parsed by the validator before it is stored and saved; a cancelled
            // dialog leaves the license unchanged.
            License = validator.Parse<LicenseInfo>(dialog.LicenseKey);

            Save();
        }
    }

    public void Save()
    {
        // Creating the folder first lets Save run before anything is installed; File.Create then
        // overwrites any existing file.
        Directory.CreateDirectory(config.Target.Path);
        using Stream stream = File.Create(Path);
        using TextWriter writer = new StreamWriter(stream);
        Serializer.Serialize(new ExtendedLicenseInfo(License, SkipUpdate), writer);
    }

    public async Task RenewLicenseAsync()
    {
        var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", License.Token);

        var url = "https://" + License.Provider + "/license/renew";

        var response = await httpClient.GetAsync(url);

        if (response.IsSuccessStatusCode)
        {
            var contents = await response.Content.ReadAsStringAsync();

            License = validator.Parse<LicenseInfo>(contents);

            Save();
        }
        else
        {
            // Any non-success status becomes an exception carrying the reason phrase, and the
            // current license stays unchanged.
            throw new Exception(response.ReasonPhrase);
        }
    }
}
