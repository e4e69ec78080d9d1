/*
 * Pulls changed rows from the sync service into the local SQL database, one subscription at a
 * time. RunDownload runs the before-script, makes sure the SyncSources table exists, and then
 * handles either the given subscription or all of the server's subscriptions. For each
 * subscription it starts a session and loads the table list from that session's model. Each table
 * is then streamed in batches, and every batch is saved through the table's download command.
 * After each batch, the last timestamp is stored in SyncSources, so the next run asks only for
 * newer rows. Errors are shown in the progress output and logged to the server under the current
 * session, and cancellation is checked between tables and between batches.
 */
using System.Diagnostics;
using System.Text;
using System.Xml;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Serilog;
using Sync.Client.Cfg;
using Sync.Client.Views;
using Sync.Contracts;
using Sync.Model.MappingObjects;
using Sync.Model.SyncObjects;

namespace Sync.Client.Controller;

public class DownloadController : ControllerBase {
    private readonly ISyncService service;
    private readonly IProgressWriter progressWriter;
    private readonly ILogger logger;
    private readonly TaskManager taskManager;
    /// <summary>
    /// The version is computed once at construction and sent with every StartDownload request.
    /// </summary>
    private readonly DateTime version;

    public DownloadController(Config config, ISyncService service, IProgressWriter progressWriter, ILogger logger, TaskManager taskManager) : base(config, progressWriter) {
        this.service = service;
        this.progressWriter = progressWriter;
        this.logger = logger;
        this.taskManager = taskManager;
        version = ClientVersion.GetClientVersion();
    }

    public async ValueTask<IEnumerable<Subscription>> GetSubscriptionsExt() {
        return await service.GetSubscriptionsAsync();
    }

    /// <summary>
    /// Does nothing when no session has started yet. If logging itself fails, the failure only goes
    /// to the local logger, so it never replaces the error being reported.
    /// </summary>
    public async Task LogSessionErrorToServer(Guid? sessionUID, string message) {
        try {
            if (sessionUID != null) {
                await service.LogSessionErrorAsync(new LogSessionErrorRequest {
                    sessionUID = sessionUID.Value,
                    ErrorMessage = message
                });
            }
        } catch (Exception ex) {
            logger.Error(ex, "Chyba při ukládání logu na server.");
        }
    }

    public async Task RunDownload(Subscription? selectedSubscription = null) {
        try {
            taskManager.Start();
            // This is declared outside the loop so the outer catch can report to the session that
            // was last started.
            Guid? sessionUID = null;
            try {
                progressWriter.Clear();
                progressWriter.Write("\nStahování dat\n", Color.Green);
                RunScript(Config.Downloader.Before, "Run before script");
                // This must run before any GetLastTimestamp call, because that method reads and
                // inserts rows in SyncSources.
                CreateSyncSourceTable();

                IEnumerable<Subscription> subscriptions;
                if (selectedSubscription == null) {
                    var currProgress = progressWriter.Write("Načtení zdrojů dat", Color.Blue);
                    try {
                        subscriptions = await GetSubscriptionsExt();
                    } catch (Exception ex) {
                        // The rethrow reaches the outer catch, which skips every subscription and
                        // the after-script.
                        Console.WriteLine(ex);
                        throw;
                    }

                    currProgress.Update(subscriptions.ToList().Count.ToString());
                } else {
                    var currProgress = progressWriter.Write("Zvolený zdroj dat", Color.Blue);
                    subscriptions = new List<Subscription> { selectedSubscription };
                    currProgress.Update(selectedSubscription.SourceSite.Name);
                }

                foreach (var subscription in subscriptions) {
                    // The value is reset for each subscription, so a failure before StartDownload
                    // returns is not logged under the previous subscription's session.
                    sessionUID = null;
                    try {
                        var session = await StartDownload(subscription);
                        sessionUID = session.SessionUID;
                        var model = Sync.Model.MappingObjects.Model.LoadFromXml(session.Model);
                        var tables = LoadTablesFromModel(model, subscription.TargetSite.Id);
                        foreach (var table in tables) {
                            if (taskManager.CancellationToken.IsCancellationRequested) {
                                break;
                            }

                            await DownloadTable(subscription.SourceSite.Id, session, table);
                        }

                        // On cancellation, EndDownload is skipped and the error is logged to the
                        // session. The loop then exits, skipping the remaining subscriptions, but
                        // the after-script at the end still runs.
                        if (taskManager.CancellationToken.IsCancellationRequested) {
                            taskManager.Stop();
                            progressWriter.Write("přerušeno uživatelem", Color.Red);
                            await LogSessionErrorToServer(sessionUID, "Přerušeno uživatelem");
                            break;
                        }

                        await EndDownload(session);
                    } catch (Exception ex) {
                        var msg = new StringBuilder();
                        // Walks the InnerException chain, printing each message and joining them
                        // with newlines. A row failure from SaveDataRowByRow therefore shows the
                        // row's XML followed by the SQL error.
                        while (ex != null) {
                            progressWriter.Write(ex.Message, Color.Red);
                            msg.AppendLine(ex.Message);
                            ex = ex.InnerException;
                        }

                        await LogSessionErrorToServer(sessionUID, msg.ToString());
                    }
                }

                RunScript(Config.Downloader.After, "Run after script");
            } catch (Exception ex) {
                var msg = new StringBuilder();
                while (ex != null) {
                    progressWriter.Write(ex.Message, Color.Red);
                    msg.AppendLine(ex.Message);
                    ex = ex.InnerException;
                }

                await LogSessionErrorToServer(sessionUID, msg.ToString());
            }
        } catch (Exception ex) {
            logger.Error(ex, "Něco se pokazilo");
        } finally {
            // Stop runs on every exit path, including the cancellation path that has already
            // called it.
            taskManager.Stop();
        }
    }

    private async Task<DownloadSession> StartDownload(Subscription subscription) {
        progressWriter.NewLine();
        var currProgress = progressWriter.Write("Stahování " + subscription.SourceSite.Name, Color.Blue);
        var session = await service.StartDownloadWithVersionAsync(new StartDownloadRequest {
            appCode = subscription.App,
            sourceSite = subscription.SourceSite.Id,
            clientVersion = version
        });
        currProgress.Update("OK");
        return session;
    }

    private async Task EndDownload(DownloadSession session) {
        var currProgress = progressWriter.Write("Stahování dokončeno", Color.Blue);
        await service.EndDownloadAsync(new EndDownloadRequest { sessionUID = session.SessionUID });
        currProgress.Update("OK");
    }

    private async Task DownloadTable(int sourceSiteId, DownloadSession session, SyncTable table) {
        // The timestamp is keyed by source site id and full table name, and it is read once,
        // before the stream starts.
        var timestamp = GetLastTimestamp(sourceSiteId, table.DbTable.FullName);
        var inserted = 0;
        var updated = 0;

        var progress = progressWriter.Write("stahování tabulky " + table.DbTable.FullName, Color.Gray);
        progress.Update($"ins {inserted}, upd {updated}");
        var sw = new Stopwatch();
        sw.Start();
        // BufferSize falls back to 100 when it is not configured.
        await foreach (var data in service.DownloadAsync(new DownloadRequest {
                           sessionUID = session.SessionUID,
                           tableName = table.DbTable.FullName,
                           timeStamp = timestamp,
                           bufferSize = Config.Downloader.BufferSize ?? 100
                       }).WithCancellation(taskManager.CancellationToken)) {
            if (taskManager.CancellationToken.IsCancellationRequested) {
                break;
            }

            // downloadSeconds is the wait for this batch, measured from the restart after the
            // previous save. saveSeconds covers only SaveData.
            var downloadSeconds = sw.Elapsed.TotalSeconds;
            sw.Restart();
            var saved = await SaveData(table, data.Xml);
            var saveSeconds = sw.Elapsed.TotalSeconds;
            inserted += saved.Inserted;
            updated += saved.Updated;
            if (Config.ShowDownloadTimes)
                progress.Update($"{inserted:#,##0}, {updated:#,##0} ({downloadSeconds:0.0}s+{saveSeconds:0.0}s)");
            else
                progress.Update($"{inserted:#,##0}, {updated:#,##0}");

            // The timestamp is stored after each saved batch, so an interrupted table resumes
            // after the last saved batch rather than from its start.
            SetLastTimestamp(sourceSiteId, table.DbTable.FullName, data.LastTimeStamp);

            sw.Restart();
        }

        sw.Stop();
    }

    /// <summary>
    /// There are three cases. With no row, it inserts one with timestamp 0 and returns eight zero
    /// bytes; that insert is needed because SetLastTimestamp only updates. A NULL column also gives
    /// eight zero bytes. Otherwise it returns the stored binary(8) value.
    /// </summary>
    private byte[] GetLastTimestamp(int sourceId, string tableName) {
        var res = DbAdapter.CreateCommand("select LastTimestamp from SyncSources where SourceId=@SourceId and TableName=@TableName")
            .AddParameter("@SourceId", sourceId)
            .AddParameter("@TableName", tableName)
            .ExecuteScalar();

        if (res == null) {
            DbAdapter.CreateCommand("insert SyncSources(SourceId,TableName,LastTimestamp)Values(@SourceId,@TableName,0)")
                .AddParameter("@SourceId", sourceId)
                .AddParameter("@TableName", tableName)
                .ExecuteNonQuery();
            return new byte[8];
        }

        if (Convert.IsDBNull(res)) {
            return new byte[8];
        }

        return (byte[])res;
    }

    /// <summary>
    /// This only updates, relying on the row that GetLastTimestamp created for the same source and
    /// table.
    /// </summary>
    private void SetLastTimestamp(int sourceId, string tableName, byte[] timestamp) {
        DbAdapter.CreateCommand("update SyncSources set LastTimestamp=@LastTimestamp where SourceId=@SourceId and TableName=@TableName")
            .AddParameter("@SourceId", sourceId)
            .AddParameter("@TableName", tableName)
            .AddParameter("@LastTimestamp", timestamp)
            .ExecuteNonQuery();
    }

    private async Task<SaveResult> SaveData(SyncTable table, string xml) {
        try {
            return await DbAdapter.CreateCommand(table.GetDownloadCommand())
                .AddParameter("@xml", xml)
                .ExecuteObjectAsync(rdr => new SaveResult {
                    Updated = rdr.GetInt32(0),
                    Inserted = rdr.GetInt32(1)
                });
        } catch (Exception) {
            return await SaveDataRowByRow(table, xml);
        }
    }

    private async Task<SaveResult> SaveDataRowByRow(SyncTable table, string xml) {
        var cmd = DbAdapter.CreateCommand(table.GetDownloadCommand())
            .AddParameter("@xml", xml);

        var result = new SaveResult();
        foreach (var row in ExtractRows(xml)) {
            try {
                var res = await cmd.SetParametrValue<string>("@xml", "<Root>" + row + "</Root>").ExecuteObjectAsync(rdr => new SaveResult {
                    Updated = rdr.GetInt32(0),
                    Inserted = rdr.GetInt32(1)
                });

                result.Add(res);
            } catch (Exception ex) {
                throw new Exception(row, ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Accumulates per-row counts in SaveDataRowByRow.
    /// </summary>
    private class SaveResult {
        public int Updated { get; set; }
        public int Inserted { get; set; }

        public void Add(SaveResult value) {
            Updated += value.Updated;
            Inserted += value.Inserted;
        }
    }

    /// <summary>
    /// The method is lazy, so LoadXml runs when enumeration starts. Malformed XML therefore throws
    /// outside the per-row try in SaveDataRowByRow. Every child node of the root is yielded, text
    /// and comment nodes included.
    /// </summary>
    private IEnumerable<string> ExtractRows(string xml) {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        var root = doc.DocumentElement;

        if (root == null) {
            yield break;
        }

        foreach (XmlNode node in root.ChildNodes) {
            yield return node.OuterXml;
        }
    }

    /// <summary>
    /// The existence check matches the name in sys.objects only, whatever the schema. Nothing in
    /// the table enforces one row per source and table; only GetLastTimestamp's insert-when-missing
    /// keeps it that way.
    /// </summary>
    private void CreateSyncSourceTable() {
        DbAdapter.CreateCommand(@"if not exists (select * from sys.objects where name = 'SyncSources')
create table SyncSources
(
	Id int identity,
	SourceId int,
	TableName varchar(100),
	LastTimestamp binary(8),
	CONSTRAINT SyncSources_PK PRIMARY KEY CLUSTERED (Id)
)")
            .ExecuteNonQuery();
    }
}
