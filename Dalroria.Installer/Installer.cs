/*
 * Drives one install run over a folder: it loads the config there and shares it with license and
 * update controllers, whose progress is shown on the given bar. Callers check or renew the license
 * before Update, because the updater is keyed by the license id.
 */
using Dalroria.Core.App.Client.Updater;
using Dalroria.Core.App.Updater;
using Dalroria.UI.Controls;

namespace Dalroria.Installer;

public class Installer
{
    private readonly ConfigController configController;
    private readonly LicenseController licenseController;
    private readonly UpdateController updateController;

    public Installer(string path, ProgressBarWithText progressBar)
    {
        var progressWriter = new ProgressBarUpdateProgressWriter(progressBar);

        configController = new ConfigController(path);
        // Passing a null hardware id makes the license controller validate against the hardware id
        // stored in the license file.
        licenseController = new LicenseController(configController.Config, null);
        updateController = new UpdateController(configController.Config, progressWriter);
    }

    public void ValidateLicense()
    {
        licenseController.Validate();
    }

    public async Task RenewLicense()
    {
        // Renewal happens only when expiration falls before 45 days from today; a license ending
        // in ten days is renewed, one ending in ninety is not.
        if (licenseController.License.Expiration < DateTime.Today.AddDays(45))
        {
            await licenseController.RenewLicenseAsync();
        }
    }

    public bool SkipUpdate => licenseController.SkipUpdate;

    public async Task Update()
    {
        // Passes a delay of 1 instead of the updater's default of 5.
        var updater = updateController.GetUpdater(licenseController.License.Id, 1);

        await updater.Update();

        RestartNeeded = updater.RestartNeeded;
    }

    public bool RestartNeeded { get; private set; }
}
