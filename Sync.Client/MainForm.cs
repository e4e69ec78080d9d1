/*
 * Gives the main window its runtime behaviour. The IsProcessRunning flag switches the UI between
 * idle and busy and drives the stop button, a one-second timer and a stopwatch that show elapsed
 * time. The form also lets the console fill the window when no content panel is shown, and bolds
 * the selected tree node.
 */
using System.Diagnostics;
using System.Drawing;
using Sync.Client.Properties;
using Dalroria.UI.Controls.Components;
using Dalroria.UI.Controls.Themes;
using Timer = System.Windows.Forms.Timer;

namespace Sync.Client;

public sealed partial class MainForm : Form
{
   private bool isProcessRunning;
   public bool IsProcessRunning
   {
      get => isProcessRunning;
      // Busy shows the stop button and disables the tree and toolbar. Going busy restarts the
      // stopwatch from zero; going idle stops it and the timer but leaves the last elapsed text in
      // place.
      set
      {
         btnStop.Visible = value;
         treeView.Enabled = !value;
         pnlToolBar.Enabled = !value;
         isProcessRunning = value;

         if (value)
         {
            lblElapsedTime.Text = "";
            stopwatch.Restart();
            timer.Start();
            return;
         }

         stopwatch.Stop();
         timer.Stop();
      }
   }

   private readonly Timer timer;
   private readonly Stopwatch stopwatch;

   public MainForm()
   {
      InitializeComponent();
      propertyGrid.Visible = false;
      pnlContent.Visible = false;
      themeGallery.Name = ThemeName.MetroOrange;
      ResourceImageLoader.Create(this, imageList, Resources.ResourceManager);
      Text = string.Empty;
      timer = new Timer(components)
      {
         Interval = 1000
      };
      stopwatch = new Stopwatch();
      timer.Tick += (_, _) =>
      {
         // Shows whole seconds, rounded: 12.6 s elapsed displays "13 s.".
         lblElapsedTime.Text = $@"{stopwatch.Elapsed.TotalSeconds:0} s.";
      };

      lblElapsedTime.Text = string.Empty;
      // The form starts idle, which hides the stop button and keeps the timer stopped.
      IsProcessRunning = false;

   }

   private void pnlContent_VisibleChanged(object? sender, EventArgs e)
   {
      // With content shown, the console is a resizable strip at the bottom. Without it, the
      // console fills the free area and has no border.
      if (pnlContent.Visible)
      {
         pnlConsole.Dock = DockStyle.Bottom;
         pnlConsole.Borders = Dalroria.UI.Controls.Common.BorderPositions.Top;
         pnlConsole.SizableBorder = Dalroria.UI.Controls.Common.BorderPositions.Top;
         pnlContent.Dock = DockStyle.Fill;
      }
      else
      {
         pnlContent.Dock = DockStyle.None;
         pnlConsole.Dock = DockStyle.Fill;
         pnlConsole.Borders = Dalroria.UI.Controls.Common.BorderPositions.None;
         pnlConsole.SizableBorder = Dalroria.UI.Controls.Common.BorderPositions.None;
      }
   }
   private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
   {
      if (treeView.SelectedNode != null)
      {
         treeView.SelectedNode.NodeFont = new Font(treeView.Font, FontStyle.Regular);
      }

      if (e.Node != null)
      {
         e.Node.NodeFont = new Font(treeView.Font, FontStyle.Bold);
         // Setting the same text again makes the tree measure the node again for the wider bold
         // font.
         e.Node.Text = e.Node.Text;
      }
   }
}
