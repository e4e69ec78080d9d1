/*
 * Sends local changes to the sync service for one publication. RunUpload runs the before-script
 * and takes either the given publication or the first one from the server. It starts an upload
 * session, loads the model's tables, and reads the database's current timestamp once. Each table's
 * upload command selects rows between the session's last timestamp and that current value, and the
 * XML result is sent in batches. EndUpload then passes the same current timestamp back to the
 * server before the after-script runs. Errors are logged to the server under the session, and
 * cancellation is checked between tables and at batch boundaries.
 */
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Serilog;
using Sync.Client.Cfg;
using Sync.Client.Views;
using Sync.Contracts;
using Sync.Model.MappingObjects;
using Sync.Model.SyncObjects;

namespace Sync.Client.Controller;

public class UploadController : ControllerBase {
    private readonly ISyncService service;
    private readonly IProgressWriter progressWriter;
    private readonly ILogger logger;
    private readonly TaskManager taskManager;

    public UploadController(Config config, ISyncService service, IProgressWriter progressWriter, ILogger logger, TaskManager taskManager) : base(config, progressWriter) {
        this.service = service;
        this.progressWriter = progressWriter;
        this.logger = logger;
        this.taskManager = taskManager;
    }

    public async ValueTask<IEnumerable<Publication>> GetPublications() {
        return await service.GetPublicationsAsync();
    }

    /// <summary>
    /// With no publications this returns null, and RunUpload's later use of it throws into its
    /// error handler.
    /// </summary>
    public async ValueTask<Publication> GetPublication() {
        return (await GetPublications()).FirstOrDefault();
    }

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

    public async Task RunUpload(Publication? selectedPublication = null) {
        try {
            taskManager.Start();
            progressWriter.NewLine();
            // This progress line is disposed in the inner finally on every exit path.
            var progress = progressWriter.Write("SyncCall");
            try {
                Guid? sessionUID = null;
                try {
                    progressWriter.Clear();
                    progressWriter.Write("\nOdesílání\n", Color.Green);
                    RunScript(Config.Uploader.Before, "Run before script");

                    if (selectedPublication == null) {
                        var currProgress = progressWriter.Write("Nahrávání cílů dat", Color.Blue);
                        selectedPublication = await GetPublication();
                        currProgress.Update("OK");
                    } else {
                        var currProgress = progressWriter.Write("Zvolený cíl", Color.Blue);
                        currProgress.Update(selectedPublication.SourceSite.Name);
                    }

                    var session = await StartUpload(selectedPublication);
                    sessionUID = session.SessionUID;

                    var model = Sync.Model.MappingObjects.Model.LoadFromXml(session.Model);
                    var tables = LoadTablesFromModel(model, selectedPublication.SourceSite.Id, true);
                    // The value is read once, so every table gets the same @CurrentTimeStamp and
                    // EndUpload sends that same value.
                    var currentTimestamp = GetCurrentTimestamp();
                    foreach (var table in tables) {
                        if (taskManager.CancellationToken.IsCancellationRequested) {
                            break;
                        }

                        await UploadTable(selectedPublication, session, table, currentTimestamp);
                    }

                    // On cancellation, EndUpload and the after-script are skipped. The return
                    // still passes through both finally blocks.
                    if (taskManager.CancellationToken.IsCancellationRequested) {
                        taskManager.Stop();
                        progressWriter.NewLine();
                        progressWriter.NewLine();
                        progressWriter.Write("Přerušeno uživatelem", Color.Red);
                        await LogSessionErrorToServer(sessionUID, "Přerušeno uživatelem");
                        return;
                    }

                    await EndUpload(session, currentTimestamp);
                    RunScript(Config.Uploader.After, "Run after script");
                } catch (Exception ex) {
                    var msg = new System.Text.StringBuilder();

                    while (ex != null) {
                        progressWriter.Write(ex.Message, Color.Red);
                        msg.AppendLine(ex.Message);
                        ex = ex.InnerException;
                    }

                    await LogSessionErrorToServer(sessionUID, msg.ToString());
                }
            } finally {
                progress?.Dispose();
            }
        } catch (Exception ex) {
            logger.Error(ex, "Něco se pokazilo");
        } finally {
            taskManager.Stop();
        }
    }

    private byte[] GetCurrentTimestamp() {
        return (byte[])DbAdapter
            .CreateCommand("select @@DBTS")
            .ExecuteScalar();
    }

    private async Task<UploadSession> StartUpload(Publication publication) {
        progressWriter.NewLine();
        var currProgress = progressWriter.Write("Začátek odesílání " + publication.SourceSite.Name, Color.Blue);
        var session = await service.StartUploadAsync(new StartUploadRequest { app = publication.App });
        currProgress.Update("OK");
        return session;
    }

    private async Task EndUpload(UploadSession session, byte[] currentTimestamp) {
        var currProgress = progressWriter.Write("Odesílání dokončeno", Color.Blue);
        await service.EndUploadAsync(new EndUploadRequest { sessionUID = session.SessionUID, timeStamp = currentTimestamp });
        currProgress.Update("OK");
    }

    /// <summary>
    /// Runs the table's upload command as an XML reader and sends each element's outer XML to the
    /// service in groups of BufferSize. For example, with a BufferSize of 100 and 250 rows, the
    /// batches are 100, 100 and then 50 from the tail send. If BufferSize is null, the count never
    /// matches, so every row goes out in one final call.
    /// </summary>
    private async Task UploadTable(Publication publication, UploadSession session, SyncTable table, byte[] currentTimestamp) {
        var progress = progressWriter.Write("Odesílání tabulky " + table.DbTable.FullName, Color.Blue);

        var command = DbAdapter.CreateCommand(table.GetUploadCommand())
            .AddParameter("@SiteId", publication.SourceSite.Id)
            .AddParameter("@LastTimeStamp", session.LastTimeStamp)
            .AddParameter("@CurrentTimeStamp", currentTimestamp);
        // The connection stays open until the method returns, because the XML reader streams from
        // it.
        using var connection = command.OpenConnection();

        using var xml = command.Command.ExecuteXmlReader();
        var buffer = new System.Text.StringBuilder();
        var bufferCounter = 0;
        var totalCounter = 0;

        // This moves the reader onto the first element. After that, each ReadOuterXml call
        // consumes one element and advances to the next.
        xml.Read();
        while (!xml.EOF) {
            buffer.Append(xml.ReadOuterXml());
            bufferCounter++;
            totalCounter++;
            if (bufferCounter == Config.Uploader.BufferSize) {
                // Cancellation is checked only when a buffer is full, before that buffer is sent.
                if (taskManager.CancellationToken.IsCancellationRequested) {
                    break;
                }

                await service.UploadAsync(new UploadRequest {
                    sessionUID = session.SessionUID,
                    tableName = table.DbTable.FullName,
                    data = buffer.ToString()
                });
                progress.Update($"{totalCounter:#,##0}");

                buffer.Clear();
                bufferCounter = 0;
            }
        }

        if (buffer.Length > 0) {
            await service.UploadAsync(new UploadRequest {
                sessionUID = session.SessionUID,
                tableName = table.DbTable.FullName,
                data = buffer.ToString()
            });
            progress.Update($"{totalCounter:#,##0}");
        }

        // With no rows, nothing else updates the progress line, so it shows "0".
        if (totalCounter == 0) {
            progress.Update($"{totalCounter}");
        }

        xml.Close();
    }
}
