/*
 * Wraps a shared connection and records its state at wrap time, so that disposal restores that
 * state rather than destroying the connection.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public class DbConnectionToClose : DbConnection
{
	private readonly ConnectionState initialState;

	public DbConnectionToClose(SqlConnection connection)
	{
		Connection = connection;
		initialState = Connection.State;
	}

	protected override void Dispose(bool disposing)
	{
		// If the connection was Closed when wrapped and was opened later, it is closed here. If it
		// was already Open, the caller's open connection is left as it is.
		if (initialState == ConnectionState.Closed && Connection.State != ConnectionState.Closed)
		{
			Connection.Close();
		}
	}
		
	protected override async ValueTask DisposeAsyncCore()
	{
		if (initialState == ConnectionState.Closed && Connection.State != ConnectionState.Closed)
		{
			await Connection.CloseAsync();
		}
	}
}
