/*
 * Runs one unattended pass with the fixed Config.xml: update, licence check, then download and
 * upload as enabled, each waited on synchronously in that order. Any failure is logged and the run
 * ends.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalroria.Core.Base.Types;
using Sync.Client.Cfg;
using Dalroria.Core.Security.Licensing;
using Dalroria.UI.SeriLog;
using Serilog;
using Sync.Client.Controller;

namespace Sync.Client;

public static class SilentApp
{
   public static void Run()
   {
      var services = Startup.GetServiceProvider(null, "Config.xml");

      var logger = services.GetRequiredService<ILogger>();
      try
      {
         var config = services.GetRequiredService<Config>();

         Updater.Update(new LoggerUpdateProgressWriter(logger)).Wait();

         if (Updater.RestartNeeded)
         {
            services.Dispose();
            Application.Restart();
            return;
         }

         var licenseValidator = services.GetRequiredService<LicenseValidator>();
         try
         {
            licenseValidator.Validate(config.License);
         }
         catch (Exception e)
         {
            // An expired licence is tolerated for 12 months after its expiry date. An expiry five
            // months ago plus 12 months still lies ahead, so only a warning is logged; any other
            // validation error is rethrown and logged below.
            if (e.Message == "Platnost licence vypršela." && config.License.Expiration.AddMonths(12) >= DateTime.Today)
            {
               logger.Warning($"Platnost licence vypršela. Program můžete používat maximálně do {config.License.Expiration.AddMonths(12):d}.");
            }
            else
            {
               throw;
            }

         }
         if (config.Downloader.Enabled)
         {

            var downloadController = services.GetRequiredService<DownloadController>();
            // Wait blocks until the download finishes, so uploads start only afterwards.
            downloadController.RunDownload().Wait();

         }

         if (config.Uploader.Enabled)
         {
            var uploadController = services.GetRequiredService<UploadController>();
            uploadController.RunUpload().Wait();
         }
      }
      catch (Exception exception)
      {
         logger.Error(exception, string.Empty);
      }
   }

}
