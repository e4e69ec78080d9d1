/*
 * A settings view that shows the config presenter in a property grid. Right-aligned menu buttons
 * save the config and edit the license key. The grid is refreshed only when the license edit
 * reports a change. The console box is shared with other views, so this view stores the box's RTF
 * when it is deactivated and writes it back when it is activated.
 */
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.Helpers;
using Dalroria.UI.Controls.MenuItems;
using Dalroria.UI.Controls.Views;
using System.Windows.Forms;
using Button = Dalroria.UI.Controls.MenuItems.Button;

namespace Sync.Client.Views
{
  public class ConfigView : PropertyGridView
  {
    private readonly System.Windows.Forms.RichTextBox console;

    public ConfigView(ConfigController configController, ConfigPresenter configPresenter, PropertyGrid propertyGrid, System.Windows.Forms.RichTextBox console) : base("Nastavení", "settings", configPresenter, propertyGrid)
    {
      Command commandSave = new(_ => configController.SaveConfig());
      Command commandEditLicense = new(_ =>
      {
        if (configController.EditLicense(console.GetTopmostParent()))
          propertyGrid.Refresh();
      });

      Menu.Add(new Placeholder() { Width = 100, Aligment = ItemAligment.Right });
      Menu.Add(new Button() { ImageKey = "save", ToolTip = "Uložit", Aligment = ItemAligment.Right, Command = commandSave });
      Menu.Add(new Button() { ImageKey = "key", ToolTip = "Zadat licenční klíč", Aligment = ItemAligment.Right, Command = commandEditLicense });

      this.console = console;
      // Registers the console's parent container, not the console itself, as a control this view
      // uses.
      UsedControls.Add(console.Parent);
    }

    public string ConsoleContent { get; set; }

    public override void Deactivate()
    {
      // Captured before the base deactivation, while the box still holds this view's text.
      ConsoleContent = console.Rtf;
      base.Deactivate();
    }

    public override void Activate(object parameter)
    {
      base.Activate(parameter);
      // Restored after the base activation; it is null on the first activation, before any
      // Deactivate has stored content.
      console.Rtf = ConsoleContent;
    }
  }
}
