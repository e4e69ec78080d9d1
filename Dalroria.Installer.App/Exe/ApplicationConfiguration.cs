/*
 * Sets process-wide Windows Forms defaults, namely visual styles, GDI rather than GDI+ text
 * rendering, and system-aware DPI scaling, before Main creates any form.
 */
namespace Dalroria.Installer.Exe
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        ///  Initializes the application configuration.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
        }
    }
}
