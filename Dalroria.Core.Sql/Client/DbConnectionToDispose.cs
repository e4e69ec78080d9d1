/*
 * Wraps a connection that the wrapper owns, and disposes it on either sync or async disposal.
 */
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public class DbConnectionToDispose : DbConnection
{
	public DbConnectionToDispose(SqlConnection connection)
	{
		Connection = connection;
	}

	protected override void Dispose(bool disposing)
	{
		// Dispose(false) comes from DisposeAsync after DisposeAsyncCore has already disposed the
		// connection, so it is skipped.
		if (disposing)
		{
			Connection.Dispose();
		}
	}

	protected override async ValueTask DisposeAsyncCore()
	{
		await Connection.DisposeAsync();
	}
}
