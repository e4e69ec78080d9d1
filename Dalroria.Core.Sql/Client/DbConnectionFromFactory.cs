/*
 * Connection source that calls the factory for a new SqlConnection on every request and wraps it
 * so that disposing the wrapper disposes the connection.
 */
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public class DbConnectionFromFactory : IDbConnectionSource
{
	private readonly Func<SqlConnection> getConnection;

	public DbConnectionFromFactory(Func<SqlConnection> createConnection)
	{
		getConnection = createConnection;
	}

	public DbConnection GetDbConnection()
	{
		return new DbConnectionToDispose(getConnection.Invoke());
	}
}
