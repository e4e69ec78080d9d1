/*
 * Members that Mono's WinForms lacks and the code uses: Control.DeviceDpi, DpiChangedEventArgs,
 * HighDpiMode and Application.SetHighDpiMode. They sit in System.Windows.Forms, where their
 * callers already look for them; Mono has one DPI per screen, so the mode cannot be changed.
 */
namespace System.Windows.Forms;

public static class MonoCompat
{
    extension(Control control)
    {
        public int DeviceDpi => ScreenDpi;
    }

    extension(PropertyGrid propertyGrid)
    {
        public Color ViewBorderColor
        {
            get => propertyGrid.LineColor;
            set { }
        }
    }

    extension(Application)
    {
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }

    public static int ScreenDpi
    {
        get
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return (int)graphics.DpiX;
        }
    }
}

public class DpiChangedEventArgs : EventArgs
{
    public int DeviceDpiNew { get; set; }
}

public enum HighDpiMode
{
    DpiUnaware,
    SystemAware,
    PerMonitor,
    PerMonitorV2,
    DpiUnawareGdiScaled
}
