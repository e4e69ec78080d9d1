/*
 * The installer window: the licence, the target folder with its context menu, the platform, the
 * console and the run and renew buttons. MainFormController fills it and handles its events.
 */
using Dalroria.Core.Security.Licensing;

namespace Dalroria.Installer;

public sealed partial class MainForm : Form
{
    public MainForm()
    {
        InitializeComponent();
    }

    public LicenseInfo License
    {
        get => licenseProperties.License;
        set => licenseProperties.License = value;
    }
}
