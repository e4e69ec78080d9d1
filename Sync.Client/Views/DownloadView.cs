/*
 * Lists the download subscriptions as child nodes of this view's tree node and writes the selected
 * one's download and upload status into the shared console. The list is fetched from the
 * controller when the view is built, after each download and when the refresh button is used. Each
 * node's Tag holds a subscription Id. Activate takes that Id as its parameter and looks it up in
 * the cached list. DownloadCommand runs a download for the current selection, which may be null,
 * then re-reads the list and recolours the nodes.
 */
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.MenuItems;
using Dalroria.UI.Controls.Views;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Client.Presenters;
using Sync.Contracts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Button = Dalroria.UI.Controls.MenuItems.Button;

namespace Sync.Client.Views
{
  public class DownloadView : EmptyView
  {
    private readonly DownloadController controller;
    private readonly IConsoleWriter consoleWriter;
    private readonly ServiceConfig config;
    /// <summary>
    /// Cached list from the last fetch; it stays null until the first fetch completes.
    /// </summary>
    private List<Subscription> subscriptions;
    /// <summary>
    /// The subscription picked by the last Activate, or null. The download command and the refresh
    /// button act on it.
    /// </summary>
    private Subscription subscription;

    public DownloadView(Config config, DownloadController controller, IConsoleWriter consoleWriter, Control console) : base("Stahování dat", "Sync")
    {
      this.config = config.Downloader;

      DownloadCommand = new Command(RunDownload);

      Menu.Add(new Placeholder() { Width = 100, Aligment = ItemAligment.Right });
      Menu.Add(new Button() { ImageKey = "Sync", ToolTip = "Aktualizace zdrojů dat", Aligment = ItemAligment.Right, Command = new Command(RunRefresh) });

      this.controller = controller;
      this.consoleWriter = consoleWriter;
      UsedControls.Add(console);

      // Async void, so the constructor returns before the list arrives; SubscriptionLoaded reports
      // when it has.
      LoadSubTree();
    }

    public ICommand DownloadCommand { get; }

    #region Treeview items

    private async void LoadSubTree()
    {
      subscriptions = [.. await controller.GetSubscriptionsExt()];

      Node.Nodes.Clear();
      // Tag holds the Id as a boxed int, which RefreshNodes and Activate match with an int
      // pattern.
      Node.Nodes.AddRange([.. subscriptions.Select(s => new TreeNode()
      {
        Text = SubscriptionPresenter.DisplayName(s),
        Tag = s.Id,
        ForeColor = SubscriptionPresenter.DisplayColor(s, config),
        ImageKey = "file",
        SelectedImageKey = "file"
      })]);

      Node.Expand();
      // Passes the number of loaded subscriptions, for example 3 after three nodes were added.
      SubscriptionLoaded?.Invoke(this, subscriptions.Count);
    }

    public event EventHandler<int> SubscriptionLoaded;

    #endregion Treeview items

    #region Commands

    private async void RunDownload(object par = null)
    {
      // Reactivates this view on the current selection. The console is then cleared, so the run's
      // output starts on an empty console.
      Manager.ActivateView(this, subscription?.Id);            

      consoleWriter.Clear();
      await controller.RunDownload(subscription);

      // Fetched again so the colours and error marks reflect this run.
      subscriptions = [.. await controller.GetSubscriptionsExt()];

      RefreshNodes();
    }

    private void RefreshNodes()
    {
      foreach (TreeNode node in Node.Nodes)
      {
        // A node whose Tag is not an int, or whose Id is missing from the new list, keeps its old
        // text and colour.
        if (node.Tag is not int id)
          continue;

        Subscription subscription = subscriptions.FirstOrDefault(s => s.Id == id);
        if (subscription == null)
          continue;

        // A subscription in error gets " !!!" appended, so "Orders" becomes "Orders !!!".
        node.Text = $"{SubscriptionPresenter.DisplayName(subscription)}{(SubscriptionPresenter.IsError(subscription) ? " !!!" : "")}";
        node.ForeColor = SubscriptionPresenter.DisplayColor(subscription, config);
      }
    }

    private async void RunRefresh(object par = null)
    {
      subscriptions = [.. await controller.GetSubscriptionsExt()];

      RefreshNodes();

      // With no selection, Activate(0) usually clears the console; it shows a subscription only if
      // one has Id 0. Otherwise the selection is re-activated through the manager, so its status
      // is rewritten from the fresh list.
      if (subscription == null)
        Activate(0);
      else
        Manager.ActivateView(this, subscription.Id);
    }

    #endregion Commands

    #region Overrides

    public override void Activate(object parameter)
    {
      base.Activate(parameter);
      consoleWriter.Clear();

      // Reset before the lookup, so an unknown Id or a non-int parameter leaves nothing selected.
      subscription = null;

      if (parameter is int id)
        subscription = subscriptions.FirstOrDefault(s => s.Id == id);

      if (subscription != null)
      {
        consoleWriter.Write(SubscriptionPresenter.DisplayName(subscription), Color.Green, FontStyle.Bold);
        consoleWriter.NewLine();
        consoleWriter.Write(SubscriptionPresenter.Description(subscription), Color.DimGray);

        consoleWriter.NewLine();
        consoleWriter.NewLine();
        // Red when IsAlert returns true for config.DataExpiration, black otherwise.
        consoleWriter.Write("poslední úspěšné stažení\t" + subscription.LastCompletedDownload.Info(), GetAlertColor(subscription.LastCompletedDownload.IsAlert(config.DataExpiration)));

        if (subscription.LastDownload != null)
        {
          consoleWriter.NewLine();

          // The last attempt is always printed in red, whether or not it succeeded.
          consoleWriter.Write("poslední stažení\t" + subscription.LastDownload.Info(), GetAlertColor(true));
          if (subscription.LastDownload.ErrorMessage.HasValue())
          {
            consoleWriter.NewLine();
            consoleWriter.NewLine();
            consoleWriter.Write(subscription.LastDownload.ErrorMessage, GetAlertColor(true));
          }
        }

        consoleWriter.NewLine();

        consoleWriter.Write("poslední úspěšné odeslání\t" + subscription.LastCompletedDataUpload.Info(), GetAlertColor(subscription.LastCompletedDataUpload.IsAlert(config.DataExpiration)));

        if (subscription.LastDataUpload != null)
        {
          consoleWriter.NewLine();
          consoleWriter.Write("poslední odeslání\t" + subscription.LastDataUpload.Info(), GetAlertColor(true));
          if (subscription.LastDataUpload.ErrorMessage.HasValue())
          {
            consoleWriter.NewLine();
            consoleWriter.NewLine();
            consoleWriter.Write(subscription.LastDataUpload.ErrorMessage, GetAlertColor(true));
          }
        }
      }
      else
        consoleWriter.Clear();
    }

    private Color GetAlertColor(bool isAlert) => isAlert ? Color.Red : Color.Black;
    

    /// <summary>
    /// Only clears the console on leaving; it does not call the base Deactivate.
    /// </summary>
    public override void Deactivate() => consoleWriter.Clear();

    #endregion Overrides
  }
}
