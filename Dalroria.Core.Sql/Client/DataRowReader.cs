/*
 * Turns rows from a SqlDataReader into objects through a caller-supplied delegate. The single-row
 * readers either return default or throw when there is no row, and with forceSingleRow they read
 * one extra row to reject a second match. The multi-row readers are lazy iterators: they read
 * nothing until enumerated and yield each mapped row that is not null.
 */
namespace Dalroria.Core.Sql.Client;

public static class DataRowReader
{
	public static T? ReadRow<T>(SqlDataReader? rdr, Func<SqlDataReader, T> createDelegate, bool allowNull, bool forceSingleRow)
	{
		if (!rdr!.Read())
		{
			if (allowNull)
			{
				return default;
			}

			throw new Exception("No data");
		}

		var instance = createDelegate(rdr);
		// The check only runs after the first row is mapped, and the extra Read moves the reader
		// past that row. For example, a two-row result with forceSingleRow true maps row one and
		// then throws; with forceSingleRow false it returns row one and leaves row two unread.
		if (forceSingleRow && rdr.Read())
		{
			throw new Exception("More than 1 row");
		}

		return instance;
	}

	public static async Task<T?> ReadRowAsync<T>(this SqlDataReader? rdr, Func<SqlDataReader, T> createDelegate, bool allowNull, bool forceSingleRow)
	{
		if (!await rdr!.ReadAsync())
		{
			if (allowNull)
			{
				return default;
			}

			throw new Exception("No data");
		}

		var result = createDelegate(rdr);
		if (forceSingleRow && await rdr.ReadAsync())
		{
			throw new Exception("More than 1 row");
		}

		return result;
	}

	public static IEnumerable<T> ReadRows<T>(SqlDataReader rdr, Func<SqlDataReader, T> createDelegate)
	{
		while (rdr.Read())
		{
			var row = createDelegate(rdr);
			// Rows the delegate maps to null are skipped, so the sequence can be shorter than the
			// result set.
			if (row is not null)
			{
				yield return row;
			}
		}
	}

	public static async IAsyncEnumerable<T> ReadRowsAsync<T>(this SqlDataReader rdr, Func<SqlDataReader, T> createDelegate)
	{
		while (await rdr.ReadAsync())
		{
			var row = createDelegate(rdr);
			if (row is not null)
			{
				yield return row;
			}
		}
	}
}
