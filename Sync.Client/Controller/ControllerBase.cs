/*
 * Base for sync controllers. It holds the configuration, one DbAdapter built from the SQL
 * settings, and a progress writer, and derived controllers share all three. LoadTablesFromModel
 * pairs each model table with the table loaded from the database. It then brings the database
 * structure in line through update and index commands, reporting each step. RunScript executes an
 * optional SQL script file through the same adapter.
 */
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Sync.Client.Cfg;
using Sync.Model.DbObjects;
using Sync.Model.MappingObjects;
using Sync.Model.SyncObjects;

namespace Sync.Client.Controller;

public abstract class ControllerBase
{
    protected Config Config;

    protected readonly DbAdapter DbAdapter;
    protected IProgressWriter ProgressWriter;

    protected ControllerBase(Config config, IProgressWriter progressWriter)
    {
        Config = config;
        // The adapter is created once here, so every command issued by this class and by derived
        // controllers goes through the same connection settings.
        DbAdapter = new DbAdapter(config.Sql);
        ProgressWriter = progressWriter;
    }

    /// <summary>
    /// Returns one SyncTable per model table, in model order. Each table has already been updated
    /// or indexed where needed and was allowed. siteId is passed only to the update command.
    /// </summary>
    public List<SyncTable> LoadTablesFromModel(Sync.Model.MappingObjects.Model model, int siteId, bool isUpload = false)
    {
        var progress = ProgressWriter.Write($"načtení datového modelu " + model.Name, Color.Gray);
        var loader = new DbLoader(DbAdapter);
        var result = new List<SyncTable>();
        foreach (var modelTable in model.Tables)
        {
            var dbTable = loader.LoadTable(modelTable, isUpload);
            var syncTable = new SyncTable(modelTable, dbTable, isUpload);
            result.Add(syncTable);

            // An update that is required but not enabled is reported in red and skipped; that
            // table is still added to the result unchanged.
            if (syncTable.UpdateRequired)
            {
                if (syncTable.UpdateEnabled)
                {
                    var prog = ProgressWriter.Write("Aktualizace tabulky " + dbTable.FullName, Color.Gray);
                    DbCommandExecute.ExecuteNonQuery(DbAdapter.CreateCommand(syncTable.GetUpdateCommand(siteId)));
                    // The table is reloaded and its status refreshed after the update, so later
                    // checks such as IndexMissing see the altered structure rather than the state
                    // before it.
                    DbLoader.ReloadTable(DbAdapter, dbTable);
                    syncTable.RefreshStatus(DbAdapter);

                    // Only on upload, an updated view is refreshed. Its definition is then loaded
                    // again and replaces DbTable, so the returned SyncTable reflects the refreshed
                    // view.
                    if (isUpload && dbTable.IsView)
                    {
                        DbCommandExecute.ExecuteNonQuery(DbAdapter.CreateCommand(syncTable.GetRefreshViewCommand()));
                        syncTable.DbTable = loader.LoadTable(modelTable, isUpload);
                    }

                    prog.Update("OK");
                }
                else
                {
                    ProgressWriter.Write("Chybějící systémové sloupce ve view " + dbTable.FullName + ".",
                        Color.Red);
                }
            }

            if (syncTable.IndexMissing)
            {
                var prog = ProgressWriter.Write("Vytvoření indexu " + syncTable.IndexName, Color.Gray);
                DbCommandExecute.ExecuteNonQuery(DbAdapter.CreateCommand(syncTable.GetCreateIndexCommand()));
                // Recording the new index locally keeps DbTable consistent with the database
                // without another reload.
                syncTable.DbTable.Indexes.Add(syncTable.IndexName!);
                prog.Update("OK");
            }
        }

        progress.Update("OK");
        return result;
    }

    /// <summary>
    /// A null or empty path is a silent no-op and writes no progress line. A missing file is
    /// reported in red instead of throwing.
    /// </summary>
    public void RunScript(string file, string progressTitle)
    {
        if (string.IsNullOrEmpty(file))
        {
            return;
        }
        var progress = ProgressWriter.Write(progressTitle, Color.Blue);
        
        if (!File.Exists(file))
        {
            progress.Update("File "+file+" not found.", Color.Red);
            return;
        }
        string script = File.ReadAllText(file);
        // The whole file is sent as one command, and the affected row count it returns is shown on
        // the progress line.
        var result = DbCommandExecute.ExecuteNonQuery(DbAdapter.CreateCommand(script));
        progress.Update($"{result} rows affected");
    }
}
