/*
 * Builds the installer's MainForm and its internal MainFormController the way the installer's
 * Program does, over a fresh temp folder holding a settings file, a target folder and, in some
 * tests, a License.xml. The controller's type is not accessible, so it is created by reflection,
 * and Call invokes its non-public methods and waits on those that return a Task. Pump keeps the
 * message queue running while asynchronous work completes. The tests check the form's fields and
 * texts, the files written into the target and settings folders, and the console text.
 */
using System.Reflection;
using Dalroria.Core.App.Updater;
using Dalroria.Installer;
using Dalroria.UI.Controls.RichTextBox;
using Xunit;
using File = System.IO.File;

namespace Dalroria.Tests;

[Collection("UI")]
public class InstallerTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder, which Dispose
    /// then deletes with all its contents.
    /// </summary>
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "inst" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private string Target => Path.Combine(dir, "target");

    /// <summary>
    /// Creates the target folder and writes a settings file whose source skips *.log files and
    /// keeps *.ini files. The tests use both "Config.xml" and "Dalroria.Installer.xml" as the file
    /// name.
    /// </summary>
    private void WriteConfig(string fileName, string source = "")
    {
        Directory.CreateDirectory(Target);
        File.WriteAllText(Path.Combine(dir, fileName), $"<Config><Target><Path>{Target}</Path></Target><Source><Path>{source}</Path><Skip><File><Mask>*.log</Mask></File></Skip><Keep><File><Mask>*.ini</Mask></File></Keep></Source></Config>");
    }

    /// <summary>
    /// The licence is written without a Signature element. Only SkipUpdate changes between tests,
    /// and it decides whether the skip-update box starts checked.
    /// </summary>
    private void WriteLicense(bool skipUpdate) =>
        File.WriteAllText(Path.Combine(Target, "License.xml"), $"<LicenseInfo><Id>5</Id><Provider>localhost:5443</Provider><Application>Dalroria</Application><Expiration>2030-01-01T00:00:00</Expiration><SkipUpdate>{(skipUpdate ? "true" : "false")}</SkipUpdate></LicenseInfo>");

    /// <summary>
    /// Builds the window as the installer's Program does.
    /// </summary>
    private (MainForm form, object controller, ConfigController config) Start()
    {
        var form = new MainForm();
        var console = new ConsoleWriter(form.richTextBox, 0, 0, 100000);
        var config = new ConfigController(dir);
        var license = new LicenseController(config.Config, "HW-TEST");
        var updater = new UpdateController(config.Config, new ConsoleUpdateProgressWriter(console));
        // MainFormController is looked up by name in the installer assembly. It is created with
        // non-public binding and constructor arguments in the order config, license, updater,
        // console, form.
        var type = typeof(MainForm).Assembly.GetType("Dalroria.Installer.MainFormController");
        return (form, Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { config, license, updater, console, form }, null), config);
    }

    private static object Call(object controller, string method, params object[] args)
    {
        // Instance | NonPublic finds only non-public methods. For a Task result, Call pumps until
        // the task completes, rethrows its exception, and returns the task itself.
        var result = controller.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, args);
        if (result is Task task) { Pump(() => task.IsCompleted); task.GetAwaiter().GetResult(); }
        return result;
    }

    /// <summary>
    /// Same polling as in the download tests, but with a 20-second limit and a 10 ms step.
    /// </summary>
    private static void Pump(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(10); }
    }

    [Fact]
    public void StartShowsLicenceFolderPlatformAndTheRefusal()
    {
        WriteConfig("Config.xml");
        WriteLicense(true);
        var (form, _, _) = Start();

        // The fields are filled when the controller is built, before the form is shown. The
        // platform button follows the operating system's bitness, and a licence with SkipUpdate
        // checks the skip-update box and disables it.
        Assert.Equal("2026.12.18", form.Text);
        Assert.Equal("Dalroria", form.License.Application);
        Assert.Equal(Target, form.txtPath.Text);
        Assert.Equal(Environment.Is64BitOperatingSystem, form.rbtX64.Checked);
        Assert.True(form.chbSkipUpdate.Checked && !form.chbSkipUpdate.Enabled);

        // The licence check writes to the console only once the form is shown. Its refusal leaves
        // the run button as "Registrace".
        form.Show();
        Pump(() => form.richTextBox.Text.Length > 0);
        Assert.Equal("Neplatná licence.", form.richTextBox.Text.Trim());
        Assert.Equal("Registrace", form.btnRun.Text);
        form.Close();
    }

    [Fact]
    public void RunWithoutLicenceSavesTheKeyAndChecksItAgain()
    {
        WriteConfig("Dalroria.Installer.xml");
        var (form, _, _) = Start();
        form.Show();
        Pump(() => form.richTextBox.Text.Length > 0);
        string server = null;
        // PerformClick on the run button blocks inside the modal dialog, so a timer polls every 50
        // ms for the dialog. It reads the server text, enters a key, clicks OK and stops itself.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var dialog = Application.OpenForms.OfType<Dalroria.UI.App.ModalDialogForm>().FirstOrDefault();
            if (dialog == null) return;
            timer.Stop();
            var control = dialog.pnlContent.Controls.OfType<Dalroria.Core.Security.Client.Licensing.LicenseDialogControl>().Single();
            server = control.txtLicenseServer.Text;
            control.txtLicenseKey.Text = "{\"Id\":8,\"Provider\":\"localhost:5443\",\"Application\":\"Dalroria\",\"Expiration\":\"2030-01-01T00:00:00\",\"Signature\":\"AAAA\"}";
            dialog.btnOk.PerformClick();
        };
        timer.Start();

        form.btnRun.PerformClick();
        // The wait needs all three: the server read, the run button enabled again, and the refusal
        // written after the saved key was checked.
        Pump(() => server != null && form.btnRun.Enabled && form.richTextBox.Text.Contains("Neplatná"));

        Assert.Equal("https://admin.vendor.example/license/generate?app=Dalroria&hwId=HW-TEST", server);
        Assert.Contains("<Id>8</Id>", File.ReadAllText(Path.Combine(Target, "License.xml")));
        Assert.Equal("Registrace", form.btnRun.Text);
        form.Close();
    }

    [Fact]
    public void UpdateFromLocalSourceThenRegistrationFilesOnce()
    {
        var source = Directory.CreateDirectory(Path.Combine(dir, "source")).FullName;
        Directory.CreateDirectory(Path.Combine(source, "Bin"));
        File.WriteAllText(Path.Combine(source, "Bin", "App.dll"), "app");
        File.WriteAllText(Path.Combine(source, "debug.log"), "log");
        File.WriteAllText(Path.Combine(source, "user.ini"), "source");
        File.WriteAllText(Path.Combine(source, "License.xml"), "<source/>");
        File.SetLastWriteTime(Path.Combine(source, "License.xml"), DateTime.Now.AddDays(1));
        WriteConfig("Config.xml", source);
        WriteLicense(false);
        var (form, controller, config) = Start();

        // Runs the update directly with its own progress writer, and the controller then writes
        // the registration files. CreateInstallReg is called twice on purpose.
        var updater = new UpdateController(config.Config, new AggregateUpdateProgressWriter()).GetUpdater(5, 0);
        var update = updater.Update();
        Pump(() => update.IsCompleted);
        update.GetAwaiter().GetResult();
        Call(controller, "CreateRegsvrBat");
        Call(controller, "CreateInstallReg");
        Call(controller, "CreateInstallReg");

        Assert.Equal("app", File.ReadAllText(Path.Combine(Target, "Bin", "App.dll")));
        // The *.log mask kept debug.log out of the target. The target's License.xml still holds Id
        // 5 even though the source copy is a day newer.
        Assert.False(File.Exists(Path.Combine(Target, "debug.log")));
        Assert.Equal("source", File.ReadAllText(Path.Combine(Target, "user.ini")));
        Assert.Contains("<Id>5</Id>", File.ReadAllText(Path.Combine(Target, "License.xml")));
        Assert.Contains("Dalroria.AddIn.comhost.dll", File.ReadAllText(Path.Combine(dir, "Regsvr.bat")));
        Assert.Contains("Excel\\Addins\\Dalroria.Addin", File.ReadAllText(Path.Combine(dir, "Install.reg")));
        // Split gives one more piece than there are matches. Two matches means one creation line
        // for Regsvr.bat and one for Install.reg, so the second CreateInstallReg writes no such
        // line.
        Assert.Equal(2, form.richTextBox.Text.Split(new[] { "Vytvořen soubor" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void TargetFolderAndPlatformAreSavedAndDefaultsRemoveTheFile()
    {
        WriteConfig("Config.xml");
        var (form, controller, config) = Start();
        // Saved back to the file they were read from.
        var saved = Path.Combine(dir, ConfigController.CONFIG_FILE_OLD);

        // The "current" menu item sets the path to AppContext.BaseDirectory and saves it at once
        // to the file named by CONFIG_FILE_OLD.
        Call(controller, "ContextMenuClicked", "current");
        Assert.Equal(AppContext.BaseDirectory, form.txtPath.Text);
        Assert.Contains(AppContext.BaseDirectory, File.ReadAllText(saved));
        Pump(() => form.btnRun.Enabled);

        // Checking the x86 button saves the platform straight away. A freshly read
        // ConfigController maps the saved x86 to windows_32.
        form.rbtX86.Checked = true;
        Assert.Contains("<Platform>x86</Platform>", File.ReadAllText(saved));
        Assert.Equal(Dalroria.Core.App.FileExtensions.Platform.windows_32, new ConfigController(dir).Config.Platform);
        form.rbtX64.Checked = true;

        // "default" restores the default path and deletes the settings file. A new Start without
        // the file also falls back to that default path.
        Call(controller, "ContextMenuClicked", "default");
        Assert.Equal(config.GetDefaultPath(), form.txtPath.Text);
        Assert.False(File.Exists(saved));
        Assert.Equal(config.GetDefaultPath(), Start().form.txtPath.Text);
    }
}
