/*
 * Starts the interactive client: MainApp builds the main form and hands it to MainAppHandler, and
 * closing that form ends the message loop. The handler's constructor picks a configuration file,
 * builds the service provider from it, and sets up the toolbar label and the stop button. Start
 * then shows the form, runs the updater, validates the licence and adds download, upload and
 * configuration views to the tree as the configuration allows. Constructor and Start share the
 * splash screen, and TaskManager state drives the form's running state.
 */
using System.Drawing;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Client.Helpers;
using Sync.Client.Views;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Security.Licensing;
using Dalroria.Core.App.Updater;
using Dalroria.UI.Controls;
using Dalroria.UI.Controls.Components;
using Dalroria.UI.Controls.Themes;
using Dalroria.UI.Controls.Views;
using Dalroria.UI.SeriLog;
using DateTime = System.DateTime;

namespace Sync.Client;

public class MainApp : ApplicationContext
{
   public MainApp()
   {
      var form = new MainForm();
      form.FormClosed += OnFormClosed;

      var mainAppHandler = new MainAppHandler(form);
      mainAppHandler.Start();
   }


   /// <summary>
   /// Ending this thread's message loop when the form closes is what lets Application.Run in
   /// Program return.
   /// </summary>
   private void OnFormClosed(object? sender, FormClosedEventArgs e) => ExitThread();

}

public class MainAppHandler
{
   private readonly ILogger logger;
   private readonly MainForm form;
   private readonly IConsoleWriter console;
   private readonly ServiceProvider services;
   /// <summary>
   /// Holds a splash only while a modeless one is on screen; it is cleared once handled, so the
   /// later Hide call is skipped.
   /// </summary>
   private SplashScreen? splashScreen;

   public MainAppHandler(MainForm form)
   {
      this.form = form;

      splashScreen = new SplashScreen();
      // Every file in the startup folder whose name contains "config" and ends in .xml is a
      // candidate, kept without its extension for display. At least one must exist, because the
      // single-file branch reads files[0].
      var files = Directory.GetFiles(Application.StartupPath, "*.xml").Where(f => Path.GetFileName(f).ToLowerInvariant().Contains("config"))
         .Select(Path.GetFileNameWithoutExtension).ToArray();
      string xmlFile;
      if (files.Length > 1)
      {
         splashScreen.cbxConfig.DataSource = files;
         // With several candidates the modal dialog blocks until the user picks one. The splash is
         // then already closed, so the field is cleared and Start will not hide it again.
         splashScreen.ShowDialog();
         xmlFile = $"{splashScreen.cbxConfig.SelectedItem}.xml";
         splashScreen = null;
      }
      else
      {
         splashScreen.pnlConfig.Visible = false;
         xmlFile = $"{files[0]}.xml";
         // With one candidate the picker is hidden and the splash is shown modeless, so it stays
         // up while services load; Start hides it once the main form is visible.
         splashScreen.Show();
      }

      // The rich text box is passed so console output lands in it; SilentApp passes null here.
      services = Startup.GetServiceProvider(form.richTextBox, xmlFile);
      logger = services.GetRequiredService<ILogger>();
      console = services.GetRequiredService<IConsoleWriter>();
      AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
      var version = ClientVersion.GetClientVersion(assemblyName.Version);
      logger.Information($"Start aplikace verze {version: yyyy.MM.dd}.");

      Application.ThreadException += Application_ThreadException;
      SetupToolBar(assemblyName.Name, version);
      SetupStopButton();
   }

   public async Task Start()
   {
      try
      {
         await Start(form.treeView, form.pnlToolBar, form.pnlContent, form.pnlConsole,
            form.propertyGrid, form.richTextBox);
      }
      catch (Exception e)
      {
         logger.Error(e, "Start aplikace se nezdařil.");
      }
   }

   private void SetupToolBar(string? name, DateTime version)
   {
      form.pnlToolBar.FixedItems.Add(new Dalroria.UI.Controls.MenuItems.Label
      {
         Text = $"{name} {version:yyyy.MM.dd}"
      });
      form.pnlToolBar.FixedItems.Add(new Dalroria.UI.Controls.MenuItems.Placeholder { Width = 75 });
   }
   private void SetupStopButton()
   {
      // StateChanged reports whether a job is running; the form uses that to show the stop button
      // and lock the tree and toolbar.
      var taskManager = services.GetRequiredService<TaskManager>();
      taskManager.StateChanged += (_, isRunning) =>
      {
         form.IsProcessRunning = isRunning;
      };
      form.btnStop.Command = new Command(_ =>
      {
         console.NewLine();
         console.Write("Přerušeno uživatelem", Color.Red);
         // The red note is written first, then the running job is asked to stop.
         taskManager.Cancel();
      });
   }

   public async Task Start(TreeView treeView, ToolBar pnlToolBar, Panel pnlContent, Panel pnlConsole, PropertyGrid propertyGrid, RichTextBox richTextBox)
   {
      var viewManager = new ViewManager(treeView, pnlToolBar, pnlContent, pnlConsole);
      var rootView = new RootView(console, richTextBox.Parent);
      viewManager.RegisterView(treeView, rootView);
      viewManager.Refresh();
      // The console is cleared and locked here. Only the download subscription handler below
      // unlocks it.
      console.Clear();
      console.IsLocked = true;
      // A single tab stop at 800 pixels lines up the "downloady" and "uploady" counts written
      // below.
      richTextBox.SelectionTabs = new[] { 800 };
      form.Show();
      splashScreen?.Hide();
      // The update runs before any controller is resolved. If it needs a restart, the provider is
      // disposed first and then the application restarts.
      await Updater.Update(new ConsoleUpdateProgressWriter(console, Color.Green, Color.DimGray, Color.Red, "    "));
      if (Updater.RestartNeeded)
      {
         await services.DisposeAsync();
         Application.Restart();
         return;
      }

      var configController = services.GetRequiredService<ConfigController>();
      ConfigView configView = services.CreateInstance<ConfigView>(propertyGrid, richTextBox);

      // One licence check gates every data view. When it fails, only the configuration view is
      // added and it gets selected, so the user can correct the settings.
      var isValid = configController.ValidateLicense();

      if (isValid)
      {
         console.Write("Načítání downloadů a uploadů dat", Color.Green, FontStyle.Bold);
         console.NewLine();
      }

      if (isValid && configController.Config.Downloader.Enabled)
      {
         DownloadView downloadView = services.CreateInstance<DownloadView>(pnlConsole);
         viewManager.RegisterView(rootView.Node, downloadView);
         pnlToolBar.FixedItems.Add(CreateDownloadButton(downloadView.DownloadCommand));
         // Fires with the number of download subscriptions; the upload count is always printed as
         // 1 when uploading is enabled. The console snapshot is taken again here so the
         // configuration view shows the finished summary.
         downloadView.SubscriptionLoaded += (_, count) =>
         {
            console.Write($"    downloady\t{count}\n", Color.DimGray, FontStyle.Regular);
            if (configController.Config.Uploader.Enabled)
            {
               console.Write("    uploady\t1\n", Color.DimGray, FontStyle.Regular);
            }

            console.IsLocked = false;
            configView.ConsoleContent = richTextBox.Rtf;
            rootView.Activate();
         };
      }

      if (isValid && configController.Config.Uploader.Enabled)
      {
         UploadView uploadView = services.CreateInstance<UploadView>(pnlConsole);
         viewManager.RegisterView(rootView.Node, uploadView);
         pnlToolBar.FixedItems.Add(CreateUploadButton(uploadView.UploadCommand));
      }
      // A snapshot is taken now for cases where no subscription event follows, such as downloading
      // being disabled or the licence failing.
      configView.ConsoleContent = richTextBox.Rtf;
      viewManager.RegisterView(rootView.Node, configView);

      treeView.ExpandAll();
      treeView.SelectedNode = isValid ? rootView.Node : configView.Node;
      viewManager.Refresh();
      // The splash is hidden or already closed by now, so the field is no longer needed.
      splashScreen = null;
   }

   private void Application_ThreadException(object? sender, ThreadExceptionEventArgs e)
   {
      // UI-thread exceptions are only logged, with an empty message, and the application keeps
      // running.
      logger.Error(e.Exception, string.Empty);
   }

   /// <summary>
   /// The download button is styled as success and the upload button as warning; both are 100 wide
   /// and run their view's command.
   /// </summary>
   public Dalroria.UI.Controls.MenuItems.Button CreateDownloadButton(ICommand downloadCommand) => new()
   {
      ImageKey = "download",
      ToolTip = "Stahování dat",
      Text = "Stahování",
      ButtonType = ButtonType.Success,
      Command = downloadCommand,
      Width = 100,
   };

   public Dalroria.UI.Controls.MenuItems.Button CreateUploadButton(ICommand uploadCommand) => new()
   {
      ImageKey = "upload",
      ToolTip = "Odesílání dat",
      Text = "Odesílání",
      ButtonType = ButtonType.Warning,
      Command = uploadCommand,
      Width = 100,
   };
}
