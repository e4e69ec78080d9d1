/*
 * View for sending data. It loads the publication through the controller and colours its node red
 * when the last completed upload has expired. On activation it writes the upload status to the
 * console. The constructor starts loading without waiting, so publication stays null until that
 * load finishes; until then, Activate writes nothing after clearing, and RunUpload returns
 * immediately. Uploads and refreshes reload the publication afterwards so colours and text reflect
 * the new state.
 */
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.MenuItems;
using Dalroria.UI.Controls.Views;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Client.Presenters;
using Button = Dalroria.UI.Controls.MenuItems.Button;

namespace Sync.Client.Views;

public class UploadView : EmptyView
{
    private readonly ServiceConfig config;
    private readonly UploadController controller;
    private readonly IConsoleWriter consoleWriter;
    private Contracts.Publication? publication;

    public UploadView(Config config, UploadController controller, IConsoleWriter consoleWriter, Control console) : base("Odesílání dat", "Sync")
    {
        // Only the uploader section of the configuration is kept; its DataExpiration drives every
        // alert colour here.
        this.config = config.Uploader;
        UploadCommand = new Command(RunUpload);
        Menu.Add(new Placeholder { Width = 100, Aligment = ItemAligment.Center });
        Menu.Add(new Button { ImageKey = "Sync", ToolTip = "Aktualizace cílů dat", Command = new Command(RunRefresh), Aligment = ItemAligment.Center });
        this.controller = controller;
        this.consoleWriter = consoleWriter;
        UsedControls.Add(console);
        LoadSubTree();
    }

    public ICommand UploadCommand { get; }

    private async Task LoadSubTree()
    {
        // Can leave publication null, in which case the node colour is left as it was.
        publication = await controller.GetPublication();
        if (publication != null)
        {
            Node.ForeColor = GetAlertColor(publication.IsAlert(config));
        }
    }

    private async void Reload(object? par = null)
    {
        await LoadSubTree();
        Activate(null);
    }

    private async void RunUpload(object? par = null)
    {
        if (publication == null)
        {
            return;
        }

        // The view is brought to front and the console cleared before the upload, so the
        // controller's progress output appears on a clean console.
        Manager!.ActivateView(this);
        consoleWriter.Clear();
        await controller.RunUpload(publication);
        // Reloaded afterwards so the node colour reflects the finished upload.
        await LoadSubTree();
    }

    private async void RunRefresh(object? par = null)
    {
        await LoadSubTree();
        Activate(this);
    }

    /// <summary>
    /// Always clears the console first, so reactivating never duplicates earlier output.
    /// </summary>
    public override void Activate(object? parameter)
    {
        base.Activate(parameter);
        consoleWriter.Clear();
        if (publication == null)
        {
            return;
        }

        consoleWriter.Write("poslední úspěšné odeslání\t" + publication.LastCompletedUpload.Info(), GetAlertColor(publication.IsAlert(config)));
        if (publication.LastUpload != null)
        {
            consoleWriter.NewLine();
            // The latest attempt is always shown in red, whether or not it failed.
            consoleWriter.Write("poslední odeslání \t" + publication.LastUpload.Info(), GetAlertColor(true));

            // The error text is written after a blank line, below the status lines.
            if (publication.LastUpload.ErrorMessage.HasValue())
            {
                consoleWriter.NewLine();
                consoleWriter.NewLine();
                consoleWriter.Write(publication.LastUpload.ErrorMessage!, GetAlertColor(true));
            }
        }
    }

    private Color GetAlertColor(bool isAlert) => isAlert ? Color.Red : Color.Black;

    public override void Deactivate()
    {
        // Clearing on leave keeps this view's output out of the shared console used by other
        // views.
        consoleWriter.Clear();
    }
}
