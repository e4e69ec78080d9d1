/*
 * Runs the sync client's download and upload controllers and views end to end against the SQL
 * server process of the SqlStandIn fixture, whose port goes into each settings file. Each test
 * first calls Start, which writes a settings file, builds Startup's services and creates tables in
 * a database with a fresh name. The test then drives a controller directly, or through a view that
 * Register has put in the form's tree. Until and Wait poll with message pumping until the work
 * ends, and the test checks console text, table rows, node colours and the files or log the run
 * leaves behind.
 */
using System.Xml.Linq;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Dalroria.UI.Controls.Views;
using Microsoft.Extensions.DependencyInjection;
using Sync.Client;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Client.Helpers;
using Sync.Client.Views;
using Xunit;
using File = System.IO.File;

namespace Dalroria.Tests;

/// <summary>
/// The download and upload jobs behind the licence check: the test does MainAppHandler's part
/// (settings file, Startup's services, the views in the tree), the program's code does the rest
/// against the stand-ins.
/// </summary>
[Collection("UI")]
public class DownloadJobTests(SqlStandIn server) : IClassFixture<SqlStandIn>, IClassFixture<SyncStandIns>
{
    /// <summary>
    /// Polls the condition every 5 ms for up to 60 seconds and calls Application.DoEvents between
    /// polls, so anything the code under test posts back to this thread's message queue can still
    /// run. On timeout it returns without error and leaves the failure to the assertion that
    /// follows.
    /// </summary>
    private static void Until(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(60);
        while (!condition() && DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(5); }
    }

    /// <summary>
    /// After polling, GetResult rethrows the exception the task ended with, if any, as itself
    /// rather than wrapped in an AggregateException. A failed run therefore fails the test with the
    /// program's own error.
    /// </summary>
    private static void Wait(Task task)
    {
        Until(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Joins the statements with ";\n" and ends the text with one more, so ("A", "B") becomes
    /// "A;\nB;\n". It returns the temp file's path, which goes into the Before and After elements
    /// of the settings.
    /// </summary>
    private static string Script(params string[] statements)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, string.Join(";\n", statements) + ";\n");
        return file;
    }

    /// <summary>
    /// MainAppHandler's part: a settings file for a new database (the service settings for both
    /// download and upload), Startup's services and the database adapter, with the console box the
    /// progress is written to (none in the silent pass).
    /// </summary>
    private (ServiceProvider services, DbAdapter adapter) Start(string prefix, string service, System.Windows.Forms.RichTextBox box, params string[] sql)
    {
        // The file goes into Application.StartupPath because only its name is passed to
        // Startup.GetServiceProvider, and the Guid keeps names from different calls apart.
        var name = $"{prefix}{Guid.NewGuid():N}.config.xml";
        // Each call gets its own database name, so every test starts from empty tables on the
        // server the whole class shares.
        var database = prefix + Guid.NewGuid().ToString("N");
        // The same service fragment is placed in both Uploader and Downloader. A test that sets
        // BufferSize or DataExpiration therefore sets it for both jobs.
        File.WriteAllText(Path.Combine(Application.StartupPath, name), $"<Config><License><Provider>localhost</Provider><Token>test</Token></License><Sql><Server>127.0.0.1,{server.Port}</Server><Database>{database}</Database><Uid>sa</Uid></Sql>" +
            $"<Uploader><Enabled>true</Enabled>{service}</Uploader><Downloader><Enabled>true</Enabled>{service}</Downloader></Config>");
        var services = Startup.GetServiceProvider(box, name);
        // The file is removed right after the provider is built, so everything the test relies on
        // must already have been read from it during that call.
        File.Delete(Path.Combine(Application.StartupPath, name));
        // The adapter uses the same Sql settings the program resolved, so the test's setup
        // statements and its checks hit the program's own database.
        var adapter = new DbAdapter(services.GetRequiredService<Config>().Sql);
        // Statements run in the given order. Orders relies on this, because it creates the schema
        // before the table and the table before the view and the inserts.
        foreach (var statement in sql) { adapter.CreateCommand(statement).ExecuteNonQuery(); }
        return (services, adapter);
    }

    private const string Country = "CREATE TABLE Country (Id int identity primary key, Name nvarchar(50))";
    private const string Product = "CREATE TABLE Product (Code nvarchar(10) primary key, Name nvarchar(50), Price decimal(10,2), Note nvarchar(50))";
    /// <summary>
    /// Rows 1 and 2 carry SiteId 7 and row 3 carries SiteId 8. The upload test expects only rows 1
    /// and 2 to be sent, each with SyncSID 7.
    /// </summary>
    private static readonly string[] Orders = { "CREATE SCHEMA sales", "CREATE TABLE sales.Orders (OrderId int primary key, SiteId smallint, Amount money)", "CREATE VIEW sales.vOrders AS SELECT * FROM sales.Orders",
        "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (1, 7, 100)", "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (2, 7, 250)", "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (3, 8, 1)" };

    /// <summary>MainAppHandler.Start's part after the licence check: the root view and the view in the tree.</summary>
    private static T Register<T>(ServiceProvider services, MainForm form) where T : IView
    {
        // Builds the view tree the way the program does: the root view hangs on the tree itself
        // and the view of type T hangs under the root's node. T is created through the services
        // with pnlConsole as an extra argument. The form is shown last, after both views are
        // registered.
        var viewManager = new ViewManager(form.treeView, form.pnlToolBar, form.pnlContent, form.pnlConsole);
        var rootView = new RootView(services.GetRequiredService<IConsoleWriter>(), form.richTextBox.Parent);
        viewManager.RegisterView(form.treeView, rootView);
        var view = services.CreateInstance<T>(form.pnlConsole);
        viewManager.RegisterView(rootView.Node, view);
        form.Show();
        return view;
    }

    [Fact]
    public void DownloadOfAllSubscriptionsSavesRowsAndThenOnlyChanges()
    {
        var before = Script("UPDATE Product SET Note = NULL", "DELETE FROM Country WHERE Name = 'Polsko'");
        var after = Script("UPDATE Product SET Note = 'staženo'", "DELETE FROM Country WHERE Name = 'Rakousko'");
        var box = new System.Windows.Forms.RichTextBox();
        // The second value in the "Country 2, 0" and "Product 0, 3" lines counts updates, as the
        // SyncUID comment further down shows. BufferSize 2 sends rows to the database in batches
        // of two.
        var (services, adapter) = Start("Download", $"<BufferSize>2</BufferSize><Before>{before}</Before><After>{after}</After>", box, Country, Product);
        using var _ = services;
        var controller = services.GetRequiredService<DownloadController>();

        Wait(controller.RunDownload());

        Assert.Contains("Run before script", box.Text);
        Assert.Contains("stahování tabulky Country 2, 0", box.Text);
        Assert.Contains("stahování tabulky Product 3, 0", box.Text);
        Assert.Contains("Stahování Pobočka Brno OK", box.Text);
        Assert.Contains("Run after script", box.Text);
        Assert.Contains("4 rows affected", box.Text);
        Assert.Equal(new[] { "Česko", "Slovensko" }, adapter.CreateCommand("SELECT Name FROM Country").ExecuteList(r => r.GetString(0)).OrderBy(n => n));
        Assert.Equal(3, adapter.CreateCommand("SELECT COUNT(*) FROM Product WHERE Note = 'staženo'").ExecuteScalar<int>());
        Assert.Equal(2, adapter.CreateCommand("SELECT COUNT(*) FROM SyncSources WHERE SourceId = 1").ExecuteScalar<int>());

        // The box is cleared so the second run's messages are checked on their own. Because rows
        // are now held, that run reports "ins 0, upd 0" instead of the first run's counts.
        box.Clear();
        Wait(controller.RunDownload());
        Assert.DoesNotContain("Country 2, 0", box.Text);
        Assert.Contains("stahování tabulky Country ins 0, upd 0", box.Text);
        // GetSubscriptionsExt is turned into a Task with AsTask so Wait can poll it. Every
        // subscription must now carry a last completed download.
        var subscriptions = controller.GetSubscriptionsExt().AsTask();
        Wait(subscriptions);
        Assert.All(subscriptions.Result, s => Assert.NotNull(s.LastCompletedDownload));

        // From the start again: the rows already held are updated by their SyncUID.
        adapter.CreateCommand("UPDATE SyncSources SET LastTimestamp = @Stamp").AddParameter("@Stamp", new byte[8]).ExecuteNonQuery();
        // The box is not cleared before this third run, so the assertion below searches the text
        // of both the second and the third run.
        Wait(controller.RunDownload());
        Assert.Contains("stahování tabulky Product 0, 3", box.Text);
    }

    [Fact]
    public void DownloadViewMarksFailedSubscriptionsAndDownloadsTheSelectedOne()
    {
        using var form = new MainForm();
        // Only Country is created, so every subscription fails on the missing Product table.
        // DataExpiration is the only service setting given here.
        var (services, adapter) = Start("View", "<DataExpiration>100000</DataExpiration>", form.richTextBox, Country);
        using var _ = services;
        // The value -1 marks that SubscriptionLoaded has not fired yet, so the wait below can tell
        // a load of zero subscriptions from no load at all.
        var loaded = -1;
        var view = Register<DownloadView>(services, form);
        view.SubscriptionLoaded += (_, count) => loaded = count;
        Until(() => loaded >= 0);
        Assert.Equal(2, loaded);
        // The TreeNode objects are captured once. Every later check reads the same nodes as the
        // runs change their text and colour.
        var nodes = view.Node.Nodes.Cast<TreeNode>().ToList();
        Assert.Equal(new[] { "Centrála Praha", "Pobočka Brno" }, nodes.Select(n => n.Text));

        // The toolbar button with no subscription chosen: Product is missing, each one fails and the run goes on.
        view.DownloadCommand.Execute();
        // A failed subscription's node gets " !!!" appended to its text and turns red. The run
        // goes on to the next subscription after a failure.
        Until(() => nodes.All(n => n.Text.EndsWith(" !!!")));
        Assert.All(nodes, n => Assert.Equal(Color.Red, n.ForeColor));

        // Selecting a node writes that subscription's details and last error into the console box.
        form.treeView.SelectedNode = nodes[1];
        Assert.Contains("aplikace: SNC, datový model: Obchod", form.richTextBox.Text);
        Assert.Contains("poslední stažení", form.richTextBox.Text);
        Assert.Contains("Table dbo.Product not found.", form.richTextBox.Text);

        adapter.CreateCommand(Product).ExecuteNonQuery();
        // Now that Product exists, the command with Brno's node selected downloads only that
        // subscription. Praha does not appear in the console, and its node keeps the failure mark.
        view.DownloadCommand.Execute();
        Until(() => !nodes[1].Text.EndsWith(" !!!"));
        Assert.Matches("Zvolený zdroj dat +Pobočka Brno", form.richTextBox.Text);
        Assert.DoesNotContain("Centrála", form.richTextBox.Text);
        Assert.Equal(Color.DimGray, nodes[1].ForeColor);
        Assert.EndsWith(" !!!", nodes[0].Text);
        Assert.Equal("Rakousko", adapter.CreateCommand("SELECT Name FROM Country").ExecuteScalar<string>());

        form.richTextBox.Clear();
        // The view's menu holds exactly one Button, whose command reloads the subscriptions. After
        // a good download, the missing-table error must no longer show.
        view.Menu.OfType<Dalroria.UI.Controls.MenuItems.Button>().Single().Command.Execute();
        Until(() => form.richTextBox.Text.Contains("poslední úspěšné stažení"));
        Assert.DoesNotContain("not found", form.richTextBox.Text);
    }

    [Fact]
    public void StopCancelsTheStreamInFlightAndEndsTheRun()
    {
        var box = new System.Windows.Forms.RichTextBox();
        // BufferSize 1 saves rows one at a time, so "Country 1, 0" is written while the stream is
        // still running. That gives the handler below a row to cancel after.
        var (services, adapter) = Start("Stop", "<BufferSize>1</BufferSize>", box, Country, Product);
        using var _ = services;
        var taskManager = services.GetRequiredService<TaskManager>();
        // StateChanged must fire exactly twice for the whole run, true and then false, even though
        // two subscriptions are processed.
        var states = new List<bool>();
        taskManager.StateChanged += (_, running) => states.Add(running);
        // TextChanged fires on every console write, and the flag makes Cancel run only once.
        var stopped = false;
        // The stop button's command, clicked once the first row is saved.
        box.TextChanged += (_, _) =>
        {
            if (!stopped && box.Text.Contains("Country 1, 0")) { stopped = true; taskManager.Cancel(); }
        };

        Wait(services.GetRequiredService<DownloadController>().RunDownload());
        // Only the single row saved before Cancel stays in Country.
        Assert.Equal(1, adapter.CreateCommand("SELECT COUNT(*) FROM Country").ExecuteScalar<int>());
        Assert.Equal(new[] { true, false }, states);
        // The stream in flight ends with the cancelled call as Praha's error; Brno's session is started and ended at once.
        var brno = box.Text.Substring(box.Text.IndexOf("Stahování Pobočka Brno", StringComparison.Ordinal));
        Assert.Contains("přerušeno uživatelem", brno);
        Assert.DoesNotContain("stahování tabulky", brno);
        var subscriptions = services.GetRequiredService<DownloadController>().GetSubscriptionsExt().AsTask();
        Wait(subscriptions);
        Assert.Contains("Cancelled", subscriptions.Result.First().LastDownload.ErrorMessage);
        Assert.Equal("Přerušeno uživatelem", subscriptions.Result.Last().LastDownload.ErrorMessage);

        // A window closed while busy stops its elapsed-time timer.
        var form = new MainForm { IsProcessRunning = true };
        // The private field "timer" is read by reflection. Disposing a form whose IsProcessRunning
        // is true must leave that timer disabled.
        var timer = (System.Windows.Forms.Timer)typeof(MainForm).GetField("timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        form.Dispose();
        Assert.False(timer.Enabled);
    }

    [Fact]
    public void ARejectedBatchIsSavedRowByRowAndTheFailingRowNamed()
    {
        var box = new System.Windows.Forms.RichTextBox();
        // Name is nvarchar(8). "Slovensko" has 9 characters and does not fit, while "Česko" with 5
        // does. The rejected batch is then saved row by row, the failing row is written out with
        // its Name value, and Česko is still stored.
        var (services, adapter) = Start("Rows", "", box, "CREATE TABLE Country (Id int identity primary key, Name nvarchar(8))", Product);
        using var _ = services;

        Wait(services.GetRequiredService<DownloadController>().RunDownload());
        Assert.Contains("Name=\"Slovensko\"", box.Text);
        Assert.Equal("Česko", adapter.CreateCommand("SELECT Name FROM Country").ExecuteScalar<string>());
    }

    [Fact]
    public void UploadViewSendsTheViewsChangedRowsToTheService()
    {
        using var form = new MainForm();
        var (services, _) = Start("Upload", "<BufferSize>1</BufferSize>", form.richTextBox, Orders);
        using var __ = services;
        var view = Register<UploadView>(services, form);
        // The view's single menu Button is the refresh command. It is run once before the upload
        // so the initial publication info is loaded and shown.
        var refresh = view.Menu.OfType<Dalroria.UI.Controls.MenuItems.Button>().Single().Command;
        refresh.Execute();
        Until(() => form.richTextBox.Text.Contains("poslední úspěšné odeslání"));

        // The node's colour follows the publication reloaded after a good upload and after a refresh.
        view.Node.ForeColor = Color.Red;
        view.UploadCommand.Execute();
        Until(() => view.Node.ForeColor == Color.Black);
        Assert.Contains("Odesílání dokončeno OK", form.richTextBox.Text);
        Assert.Contains("Aktualizace tabulky sales.Orders OK", form.richTextBox.Text);
        Assert.Contains("Odesílání tabulky sales.Orders 2", form.richTextBox.Text);
        // Takes the newest folder by LastWriteTime under the temp folder's sync-standin-uploads.
        // The sent rows are read from its sales.Orders.xml as one element per row, with the
        // columns as attributes.
        var held = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "sync-standin-uploads")).GetDirectories().OrderBy(d => d.LastWriteTime).Last();
        var rows = XElement.Load(Path.Combine(held.FullName, "sales.Orders.xml")).Elements().ToList();
        Assert.Equal(new[] { "1", "2" }, rows.Select(r => (string)r.Attribute("OrderId")));
        Assert.All(rows, r => Assert.Equal("7", (string)r.Attribute("SyncSID")));

        // The node is reset to red to show that a refresh alone also sets the colour again, and
        // the shown text must not contain "No yet".
        view.Node.ForeColor = Color.Red;
        refresh.Execute();
        Until(() => form.richTextBox.Text.Contains("poslední úspěšné odeslání"));
        Assert.DoesNotContain("No yet", form.richTextBox.Text);
        Assert.Equal(Color.Black, view.Node.ForeColor);
    }

    [Fact]
    public void SilentPassDownloadsThenUploadsIntoTheLog()
    {
        var log = Path.Combine("Logs", $"Log_{DateTime.Now:yyyyMMdd}.txt");
        // The log's current length is recorded so that only the text written by this test is read
        // back later.
        var length = File.Exists(log) ? new FileInfo(log).Length : 0;
        // With a null box there is no console control, so the progress can only be checked through
        // the daily log file.
        var (services, _) = Start("Silent", "", null, new[] { Country, Product }.Concat(Orders).ToArray());

        // SilentApp's part after the licence check, on a thread without a message loop.
        Task.Run(() =>
        {
            // The download runs to the end before the upload starts, and the services are disposed
            // before the log is read.
            services.GetRequiredService<DownloadController>().RunDownload().Wait();
            services.GetRequiredService<UploadController>().RunUpload().Wait();
        }).Wait();
        services.Dispose();

        // FileShare.ReadWrite lets the log be opened even if it is still held open for writing.
        // Reading starts at the recorded length.
        using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        reader.BaseStream.Position = length;
        var text = reader.ReadToEnd();
        // The download's finished line must come before the upload's, and the whole text is passed
        // as the message if the check fails.
        Assert.True(text.IndexOf("Stahování dokončeno", StringComparison.Ordinal) < text.IndexOf("Odesílání dokončeno", StringComparison.Ordinal), text);
        Assert.Contains("stahování tabulky Product", text);
        Assert.Contains("Odesílání tabulky sales.Orders", text);
    }
}
