/*
 * Runs the installer window. The constructor fills the form from the config and licence
 * controllers and wires its events, and the licence check runs when the form is first shown.
 * Validation, folder changes, renewal and the run button all go through ValidateLicence, which
 * sets the shared isLicenseValid flag that GetBtnRunText and Run read. Run creates a licence if
 * needed, updates unless told to skip, and then writes a registration batch file and a registry
 * file. Each handler catches its own errors and prints them to the console writer instead of
 * letting them reach the message loop.
 */
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;

namespace Dalroria.Installer
{
    internal class MainFormController
    {
        private readonly ConfigController configController;
        private readonly LicenseController licenseController;
        private readonly UpdateController updaterController;
        private readonly IConsoleWriter console;
        private readonly MainForm mainForm;
        /// <summary>
        /// Set only after Validate returns without throwing. It starts false, so until the first
        /// check the button reads "Registrace" and Run tries to create a licence.
        /// </summary>
        private bool isLicenseValid;

        public MainFormController(ConfigController configController, LicenseController licenseController, UpdateController updaterController, IConsoleWriter console, MainForm mainForm)
        {
            this.configController = configController;
            this.licenseController = licenseController;
            this.updaterController = updaterController;
            this.console = console;
            this.mainForm = mainForm;

            mainForm.Text = Core.App.VersionHelper.DateFormat(Core.App.VersionHelper.AssemblyVersion);
            mainForm.License = licenseController.License;
            mainForm.txtPath.Text = configController.DisplayPath;
            mainForm.btnRun.Text = GetBtnRunText();

            mainForm.contextMenuStrip1.ItemClicked += async (s, e) => await ContextMenuClicked((string)e.ClickedItem.Tag);

            SetPlatform();
            SetSkipUpdate();

            // Validation waits for Shown, so the window is on screen before the check and its
            // console output begin.
            mainForm.Shown += async (s, e) => await ValidateLicence();
            mainForm.btnBrowse.Click += async (s, e) => await ChangeTargetPath();
            mainForm.btnRun.Click += async (s, e) => await Run();
            mainForm.btnRenew.Click += async (s, e) => await Renew();
        }

        private void SetPlatform()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                mainForm.rbtX86.Checked = configController.Config.Platform == Core.App.FileExtensions.Platform.windows_32;
                mainForm.rbtX64.Checked = !mainForm.rbtX86.Checked;
                // The handler is attached only after the saved platform is loaded into the
                // buttons, so that loading does not trigger a Save. On a 32-bit OS it is never
                // attached.
                mainForm.rbtX86.CheckedChanged += ChangePlatform;
            }
            else
            {
                mainForm.rbtX86.Checked = true;
                mainForm.rbtX64.Checked = false;
                mainForm.rbtX64.Enabled = false;
                // This forces windows_32 in memory only. It is written to disk only when a later
                // Save runs.
                configController.Config.Platform = Core.App.FileExtensions.Platform.windows_32;
            }
        }

        private void SetSkipUpdate()
        {
            // When the licence skips updates, the box is shown checked and locked. Otherwise it is
            // hidden, so the user never toggles it.
            if (licenseController.SkipUpdate)
            {
                mainForm.chbSkipUpdate.Checked = true;
                mainForm.chbSkipUpdate.Enabled = false;
            }
            else
            {
                mainForm.chbSkipUpdate.Visible = false;
            }
        }

        private void ChangePlatform(object? sender, EventArgs e)
        {
            configController.Config.Platform = mainForm.rbtX86.Checked ? Core.App.FileExtensions.Platform.windows_32 : Core.App.FileExtensions.Platform.windows_64;
            configController.Save();
        }

        private async Task ValidateLicence()
        {
            try
            {
                isLicenseValid = false;
                mainForm.btnRun.Enabled = false;
                // Validate runs on a thread-pool thread so the window stays responsive. If it
                // throws, the flag stays false and the exception reaches the catch through the
                // await.
                await Task.Run(() =>
                {
                    licenseController.Validate();
                    isLicenseValid = true;
                });
                console.Write("Licence OK\r\n", System.Drawing.Color.Green);
            }
            catch (Exception ex)
            {
                Write(ex);
                mainForm.btnRun.Text = "Licence";
            }
            finally
            {
                mainForm.btnRun.Enabled = true;
                mainForm.btnRun.Text = GetBtnRunText();
                mainForm.btnRun.Focus();
            }
        }

        private async Task ChangeTargetPath(string? path = null)
        {
            // The browse button calls this with no argument and opens the folder dialog, while the
            // context menu passes a path. A cancelled dialog leaves path null and nothing changes.
            if (path is null)
            {
                path = GetPath();
            }

            if (path is null)
            {
                return;
            }

            try
            {
                console.Clear();
                configController.Config.Target.Path = path;
                configController.Save();
                mainForm.txtPath.Text = configController.DisplayPath;
                mainForm.btnRun.Text = GetBtnRunText();
                // Once the new folder is saved, the licence is reloaded and revalidated so the
                // form's licence and button match that folder.
                licenseController.Reload();
                mainForm.License = licenseController.License;
                await ValidateLicence();
            }
            catch (Exception ex)
            {
                Write(ex);
            }
        }

        private string? GetPath()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = configController.Config.Target.Path;
                if (dialog.ShowDialog(mainForm) == DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }

            return null;
        }

        private async Task Run()
        {
            try
            {
                console.Clear();
                mainForm.btnRun.Enabled = false;
                // Without a valid licence, a licence is created and checked again. If it still
                // fails, Run stops and the finally re-enables the button.
                if (!isLicenseValid)
                {
                    licenseController.CreateLicense(mainForm);
                    await ValidateLicence();
                    // ValidateLicence enables the button again; it stays disabled until Run ends.
                    mainForm.btnRun.Enabled = false;
                }

                if (!isLicenseValid)
                {
                    return;
                }

                if (!licenseController.SkipUpdate)
                {
                    var updater = updaterController.GetUpdater(licenseController.License.Id, 5);
                    await updater.Update();
                }

                // CreateFile writes only files that are absent or differ, so later runs follow a
                // changed target folder or platform.
                CreateRegsvrBat();
                CreateInstallReg();
                console.Write("Hotovo\r\n", System.Drawing.Color.Blue);
                mainForm.btnRun.Text = GetBtnRunText();
            }
            catch (Exception ex)
            {
                Write(ex);
            }
            finally
            {
                mainForm.btnRun.Enabled = true;
            }
        }

        private async Task Renew()
        {
            try
            {
                console.Clear();
                await licenseController.RenewLicenseAsync();
                await ValidateLicence();
            }
            catch (Exception ex)
            {
                Write(ex);
            }
            finally
            {
                mainForm.btnRun.Enabled = true;
            }
        }

        private async Task ContextMenuClicked(string tag)
        {
            // Tags not listed are ignored. "open" shows the displayed path in Explorer, and
            // "default" and "current" retarget the install to the default folder or to the
            // installer's own directory.
            switch (tag)
            {
                case "open":
                    System.Diagnostics.Process.Start("explorer.exe", mainForm.txtPath.Text);
                    break;
                case "default":
                    await ChangeTargetPath(configController.GetDefaultPath());
                    break;
                case "current":
                    await ChangeTargetPath(AppContext.BaseDirectory);
                    break;
            }
        }

        private string GetBtnRunText()
        {
            // For example, with a valid licence and target C:\X, a missing C:\X\Bin gives
            // "Instalace" and an existing one gives "Aktualizace". An invalid licence always gives
            // "Registrace".
            if (!isLicenseValid)
            {
                return "Registrace";
            }

            if (string.IsNullOrEmpty(configController.Config?.Target?.Path))
            {
                return "Instalace";
            }

            if (!Directory.Exists(Path.Combine(configController.Config.Target.Path, "Bin")))
            {
                return "Instalace";
            }

            return "Aktualizace";
        }

        private void Write(Exception ex)
        {
            var color = System.Drawing.Color.Red;
            console.Clear();
            // The console is cleared first. The outer message is printed in red and each inner
            // exception below it in gray, one per line.
            while (ex is not null)
            {
                console.Write(ex.Message + "\r\n", color);
                ex = ex.InnerException;
                color = System.Drawing.Color.Gray;
            }
        }

        private void CreateRegsvrBat()
        {
            var sysDir = Environment.SystemDirectory;
            // For the 32-bit build on a 64-bit OS, the path is switched so the 32-bit regsvr32 is
            // used. For example, C:\Windows\System32 becomes C:\Windows\SysWoW64.
            if (Environment.Is64BitOperatingSystem)
            {
                if (configController.Config.Platform == Core.App.FileExtensions.Platform.windows_32)
                {
                    sysDir = sysDir.Replace("System32", "SysWoW64", StringComparison.OrdinalIgnoreCase);
                }
            }

            var regsvr32 = Path.Combine(sysDir, "regsvr32.exe");
            var dll = Path.Combine(configController.Config.Target.Path, "Bin\\Dalroria.AddIn.comhost.dll");

            var content = $"{regsvr32} \"{dll}\"";
            CreateFile("Regsvr.bat", content);
        }

        private void CreateInstallReg()
        {
            // In this verbatim string each doubled quote becomes one quote in the .reg file. The
            // key sits under HKEY_CURRENT_USER, so it applies to the current user only.
            var content = @$"Windows Registry Editor Version 5.00

[HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\Excel\Addins\Dalroria.Addin]
""CommandLineSafe"" = dword:00000001
""LoadBehavior"" = dword:00000003
""FriendlyName"" = ""Dalroria 2022""";

            CreateFile("Install.reg", content);
        }

        private void CreateFile(string name, string content)
        {
            // Files go to the config's BaseDirectory, not to the target folder. An existing file
            // with the same content is left alone and not reported.
            var fileName = Path.Combine(configController.BaseDirectory, name);
            if (!File.Exists(fileName) || File.ReadAllText(fileName) != content)
            {
                File.WriteAllText(fileName, content);
                console.Write($"Vytvořen soubor {name}\r\n", System.Drawing.Color.Green);
            }
        }
    }
}
