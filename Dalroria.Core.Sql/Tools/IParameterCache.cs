/*
 * Stores and returns SqlParameter arrays keyed by SQL command text.
 */
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Tools;

public interface IParameterCache
{
	SqlParameter[] Get(string sql);
	bool Contains(string sql);
	void Set(string sql, SqlParameter[] parameters);
}
