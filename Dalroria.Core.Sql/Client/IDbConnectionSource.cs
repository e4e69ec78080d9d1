/*
 * Gives out DbConnection wrappers whose disposal decides what happens to the connection.
 */
namespace Dalroria.Core.Sql.Client;

public interface IDbConnectionSource
{
	DbConnection GetDbConnection();
}
