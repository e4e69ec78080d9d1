/*
 * Entry point: "/a" runs a silent pass with no window, otherwise the interactive form runs. Fatal
 * exceptions are written to FatalError.txt in the working directory.
 */
namespace Sync.Client;

static class Program
{
   [STAThread]
   static void Main(string[] args)
   {
      // Sends UI-thread exceptions to Application.ThreadException, which MainAppHandler handles.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      AppDomain.CurrentDomain.UnhandledException += Domain_UnhandledException;
      if (args.Contains("/a"))
      {
         SilentApp.Run();
         return;
      }

      Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainApp());
   }

   private static void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
   {
      Exception ex = (Exception)e.ExceptionObject;
      File.WriteAllText("FatalError.txt", ex.ToString());
   }

}
