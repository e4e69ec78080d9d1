/*
 * Runs the shared application updater over the program's folder. It takes only the files for the
 * current process's bitness and ignores zip files and the other architecture's folder. Xml files
 * are on the keep list. Afterwards it records whether a restart is required.
 */
using Dalroria.Core.App.FileSource;
using Dalroria.Core.App.Updater;
using System.Threading.Tasks;
using Application = System.Windows.Forms.Application;

namespace Sync.Client
{
  public class Updater
  {
    public static async Task Update(IUpdateProgressWriter writer)
    {
      ProjectServiceFileSource fileSource = new("SNC", "2021", ProjectServiceFileType.Application);
      global::Dalroria.Core.App.Updater.Updater updater = new(fileSource, writer, 10);

      // Reset before the update runs, so an update that throws leaves it false.
      RestartNeeded = false;

      updater.Root = Application.StartupPath;
      updater.IgnoreMasks.Add("*.zip");

      if (System.Environment.Is64BitProcess)
      {
        updater.IgnoreMasks.Add(@"x86\*");
        updater.RelativeTo = @"x64";
      }
      else
      {
        updater.IgnoreMasks.Add(@"x64\*");
        updater.RelativeTo = @"x86";
      }

      updater.KeepMasks.Add(@"*.xml");
      await updater.Update();

      RestartNeeded = updater.RestartNeeded;
    }

    public static bool RestartNeeded { get; set; }
  }
}
