/*
 * Connection source that hands out the same SqlConnection every time, wrapped so it is closed
 * again only if it was closed before.
 */
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public class DbConnectionFromInstance : IDbConnectionSource
{
	private readonly SqlConnection connection;

	public DbConnectionFromInstance(SqlConnection connection)
	{
		this.connection = connection;
	}

	public DbConnection GetDbConnection()
	{
		return new DbConnectionToClose(connection);
	}
}
