/*
 * Runs a DbScript by splitting its SQL text with ScriptParser and executing each command in turn
 * on a single opened connection, through the same SqlCommand. The optional writer is told the
 * script name and a 1-based number for each command before it runs.
 */
using System;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Sql.Updater;
using System.IO;

namespace Dalroria.Core.Sql.Client
{
  public static class DbCommandRunScript
  {
    public static async System.Threading.Tasks.Task RunScript(
      this DbCommand dbCommand,
      DbScript script,
      IDbUpdateProgressWriter writer)
    {
      try
      {
        writer?.StartScript(script.ToString());
        await using (DbConnection con = await dbCommand.OpenConnectionAsync())
        {
          int n = 1;
          TextReader textReader = await script.Sql();
          foreach (string cmd in ScriptParser.Parse(textReader))
          {
            writer?.ProgressScript(n++);
            // The shared command's CommandText is overwritten for each statement, so its earlier
            // text is lost.
            dbCommand.Command.CommandText = cmd;
            await dbCommand.Command.ExecuteNonQueryAsync();
          }
        }
      }
      catch (Exception ex)
      {
        // The exception goes to the console and is then rethrown unchanged to the caller.
        Console.WriteLine(ex);
        throw;
      }
    }
  }
}
