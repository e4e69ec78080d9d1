using Dalroria.Core.Sql.Client;
using Microsoft.Extensions.DependencyInjection;
using Sync.Client;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Xunit;
using File = System.IO.File;

namespace Dalroria.Tests;

/// <summary>
/// The download job behind the licence check: the test does MainAppHandler's part (settings file,
/// Startup's services), the program's controller does the rest against the stand-ins.
/// </summary>
[Collection("UI")]
public class DownloadJobTests(SqlStandIn server) : IClassFixture<SqlStandIn>, IClassFixture<SyncStandIns>
{
    private static void Wait(Task task)
    {
        var until = DateTime.Now.AddSeconds(60);
        while (!task.IsCompleted && DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(5); }
        task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// MainAppHandler's part: a settings file for a new database, Startup's services and the
    /// database adapter, with the console box the progress is written to.
    /// </summary>
    private (ServiceProvider services, DbAdapter adapter, System.Windows.Forms.RichTextBox box) Start(string prefix, string downloader)
    {
        var name = $"{prefix}{Guid.NewGuid():N}.config.xml";
        var database = prefix + Guid.NewGuid().ToString("N");
        File.WriteAllText(Path.Combine(Application.StartupPath, name), $"<Config><License><Provider>localhost</Provider><Token>test</Token></License><Sql><Server>127.0.0.1,{server.Port}</Server><Database>{database}</Database><Uid>sa</Uid></Sql>" +
            $"<Uploader><Enabled>true</Enabled></Uploader><Downloader><Enabled>true</Enabled>{downloader}</Downloader></Config>");
        var box = new System.Windows.Forms.RichTextBox();
        var services = Startup.GetServiceProvider(box, name);
        File.Delete(Path.Combine(Application.StartupPath, name));
        return (services, new DbAdapter(services.GetRequiredService<Config>().Sql), box);
    }

    [Fact]
    public void DownloadOfAllSubscriptionsSavesRowsAndThenOnlyChanges()
    {
        var (services, adapter, box) = Start("Download", "<BufferSize>2</BufferSize>");
        using var _ = services;
        adapter.CreateCommand("CREATE TABLE Country (Id int identity primary key, Name nvarchar(50))").ExecuteNonQuery();
        adapter.CreateCommand("CREATE TABLE Product (Code nvarchar(10) primary key, Name nvarchar(50), Price decimal(10,2), Note nvarchar(50))").ExecuteNonQuery();
        var controller = services.GetRequiredService<DownloadController>();

        Wait(controller.RunDownload());

        Assert.Contains("stahování tabulky Country 2, 0", box.Text);
        Assert.Contains("stahování tabulky Product 3, 0", box.Text);
        Assert.Contains("Stahování Pobočka Brno OK", box.Text);
        Assert.Equal(new[] { "Česko", "Rakousko", "Slovensko" }, adapter.CreateCommand("SELECT Name FROM Country").ExecuteList(r => r.GetString(0)).OrderBy(n => n));
        Assert.Equal(2, adapter.CreateCommand("SELECT COUNT(*) FROM SyncSources WHERE SourceId = 1").ExecuteScalar<int>());

        box.Clear();
        Wait(controller.RunDownload());
        Assert.DoesNotContain("Country 2, 0", box.Text);
        Assert.Contains("stahování tabulky Country ins 0, upd 0", box.Text);
        var subscriptions = controller.GetSubscriptionsExt().AsTask();
        Wait(subscriptions);
        Assert.All(subscriptions.Result, s => Assert.NotNull(s.LastCompletedDownload));
    }

    [Fact]
    public void UploadSendsTheViewsChangedRows()
    {
        var (services, adapter, box) = Start("Upload", "");
        using var _ = services;
        foreach (var sql in new[] { "CREATE SCHEMA sales", "CREATE TABLE sales.Orders (OrderId int primary key, SiteId smallint, Amount money)", "CREATE VIEW sales.vOrders AS SELECT * FROM sales.Orders",
            "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (1, 7, 100)", "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (2, 7, 250)", "INSERT INTO sales.Orders (OrderId, SiteId, Amount) VALUES (3, 8, 1)" })
        {
            adapter.CreateCommand(sql).ExecuteNonQuery();
        }
        var controller = services.GetRequiredService<UploadController>();

        Wait(controller.RunUpload());

        Assert.Contains("Aktualizace tabulky sales.Orders OK", box.Text);
        Assert.Contains("Odesílání tabulky sales.Orders 2", box.Text);
        Assert.Contains("Odesílání dokončeno OK", box.Text);
        var publication = controller.GetPublication().AsTask();
        Wait(publication);
        Assert.Equal("", publication.Result.LastCompletedUpload.ErrorMessage);
    }
}
