/*
 * A home view: when activated, it fills the shared console with the About resource. If the console
 * writer is locked, it leaves the console untouched.
 */
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.MenuItems;
using Dalroria.UI.Controls.Views;
using Sync.Client.Properties;
using System.Windows.Forms;

namespace Sync.Client.Views
{
  public class RootView : EmptyView
  {
    private readonly IConsoleWriter consoleWriter;
    private int commandsCount;

    public RootView(IConsoleWriter consoleWriter, Control control) : base("Domů", "home")
    {
      UsedControls.Add(control);
      this.consoleWriter = consoleWriter;
    }

    public override void Activate(object parameter = null)
    {
      if (consoleWriter.IsLocked)
        return;

      consoleWriter.Restore(Sync.Client.Properties.Resources.About);
    }

    /// <summary>
    /// Adds a separator before every command except the first and counts the commands.
    /// </summary>
    private void AddSeparator()
    {
      if (commandsCount > 0)
        Menu.Add(new Separator());

      commandsCount++;
    }
  }
}
