/*
 * Builds a hardware identity string from WMI data, and holds the entry point that passes this
 * string to the licence controller. The baseboard manufacturer and serial are queried once, when
 * DeviceId is first used, while ProcessorId runs a query on every read. Main creates the form,
 * console, config, licence, updater and controller in dependency order, then runs the message
 * loop.
 */
using System.Management;
using Dalroria.Core.App.Updater;

namespace Dalroria.Installer.Exe
{
    public static class DeviceId
    {
        /// <summary>
        /// Static initialisers run on first access to DeviceId, so both queries happen then and
        /// their results are cached.
        /// </summary>
        public static string? Manufacturer = GetValue("Manufacturer", "Win32_BaseBoard");
        public static string? SerialNumber = GetValue("SerialNumber", "Win32_BaseBoard");

        public static string Value
        {
            get
            {
                // For example, an empty manufacturer with serial S1 gives "Unknown_S1". An empty
                // serial falls back to the processor id, and if that is empty too, only the
                // manufacturer is returned.
                string? manufacturer = Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "Unknown";
                }

                string? serialNumber = SerialNumber;
                if (string.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = ProcessorId;
                }

                if (string.IsNullOrEmpty(serialNumber))
                {
                    return manufacturer;
                }

                return $"{manufacturer}_{serialNumber}";
            }
        }

        public static string ProcessorId => GetValue("ProcessorId", "Win32_Processor");

        public static string GetValue(string propertyName, string className)
        {
            // Returns the first instance whose property is a string, trimmed, or an empty string
            // when there is none. Each object is disposed in the finally, even on the early
            // return.
            using var searcher = new ManagementObjectSearcher("SELECT " + propertyName + " FROM " + className);
            using var collection = searcher.Get();
            foreach (var obj in collection)
            {
                try
                {
                    if (obj[propertyName] is string value)
                    {
                        return value.Trim();
                    }
                }
                finally
                {
                    obj.Dispose();
                }
            }

            return string.Empty;
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            try
            {
                var form = new MainForm();
                var console = new UI.Controls.RichTextBox.ConsoleWriter(form.richTextBox, 0, 0, 100000);
                var progressWriter = new ConsoleUpdateProgressWriter(console);
                var config = new ConfigController(AppContext.BaseDirectory);
                var license = new LicenseController(config.Config, DeviceId.Value);
                var updater = new UpdateController(config.Config, progressWriter);
                // A discard is enough, because the form's event handlers capture the controller
                // and keep it alive while the form runs.
                var _ = new MainFormController(config, license, updater, console, form);
                Application.Run(form);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
