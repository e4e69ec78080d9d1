/*
 * Brings a schema up to date. It reads the schema's current version, picks the pending scripts and
 * runs each one inside its own TransactionScope together with the version update. A script's
 * changes and its version record therefore commit or roll back as a unit.
 */
using System.Transactions;
using Dalroria.Core.Sql.Client;

namespace Dalroria.Core.Sql.Updater;

public class DbUpdater
{
	private readonly DbAdapter dbAdapter;
	private readonly IDbUpdateProgressWriter? writer;

	public DbUpdater(Func<SqlConnection> getConnection, IDbUpdateProgressWriter? writer)
	{
		this.writer = writer;
		this.dbAdapter = new DbAdapter(getConnection);
	}

	public async Task Run(IEnumerable<DbScript> scripts, string schemaName = "")
	{
		var version = this.dbAdapter.GetVersion(schemaName);
		var count = 0;
		foreach (var script in scripts.GetScriptsForVersion(version))
		{
			// UpdateStarted is sent once, just before the first pending script.
			if (count == 0)
			{
				this.writer?.UpdateStarted(version);
			}
			count++;

			try
			{
				using var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);

				await DbCommandRunScript.RunScript(this.dbAdapter.CreateCommand(), script, this.writer);

				this.dbAdapter.SetVersion(script.Version, schemaName);
				scope.Complete();
				// The version is moved forward only after a commit, so the final message shows the
				// last applied version.
				version = script.Version;
			}
			catch (Exception ex) when (this.writer is not null)
			{
				// The scope is disposed without Complete, which rolls back this script. Scripts
				// already applied stay committed, and the run stops. With no writer the filter is
				// false, and the exception reaches the caller.
				this.writer?.Exception(ex);
				return;
			}
		}

		if (count > 0)
		{
			this.writer?.UpdateCompleted(version);
		}
		else
		{
			this.writer?.NoUpdateFound(version);
		}
	}
}
