/*
 * Async extension methods on DbCommand. Each one opens a connection through OpenConnectionAsync
 * and runs the wrapped SqlCommand. Depending on the method it returns the affected row count, a
 * scalar, a new identity value, one mapped object or a list of mapped objects. The connection
 * wrapper is held in await using, so it is released on exit, also on exceptions, in whatever way
 * its DbConnection subclass decides. Rows are mapped either by a caller's delegate or by
 * Tools.GenericMapper, which builds each instance with new T().
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public static class DbCommandExecuteAsync
{
	// ExecuteNonQueryAsync
	public static async Task<int> ExecuteNonQueryAsync(this DbCommand dbCommand)
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		return await dbCommand.Command.ExecuteNonQueryAsync();
	}

	// ExecuteScalarAsync
	public static async Task<object> ExecuteScalarAsync( this DbCommand dbCommand)
		=> await dbCommand.ExecuteScalarAsync<object>();
	public static async Task<T> ExecuteScalarAsync<T>(this DbCommand dbCommand)
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		object result = await dbCommand.Command.ExecuteScalarAsync();
		// A null or DBNull result gives default(T), such as 0 for int. Any other value is unboxed
		// directly, so a bigint result read as int throws InvalidCastException.
		return result is DBNull or null ? default : (T) result;
	}

	// ExecuteIdentityAsync
	public static async Task<int> ExecuteIdentityAsync(this DbCommand dbCommand)
	{
		// The identity is read by a second command on the same connection.
		SqlCommand identityCommand = dbCommand.Command;
		SqlCommand scopeCommand = new();
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		identityCommand.Connection = connection.Connection;
		scopeCommand.Connection = connection.Connection;
		// A stored procedure runs first. After that, @@identity returns the last identity value
		// created on this connection in any scope.
		if (identityCommand.CommandType == CommandType.StoredProcedure)
		{
			await identityCommand.ExecuteNonQueryAsync();
			scopeCommand.CommandText = "select @@identity";
		}
		else
		{
			// For text, SELECT SCOPE_IDENTITY() is appended so the insert and the identity read
			// run in one batch. The parameters come through CloneParameters because a SqlParameter
			// already in one command's collection cannot be added to another.
			scopeCommand.CommandText = identityCommand.CommandText + "\r\n SELECT SCOPE_IDENTITY()";
			scopeCommand.Parameters.AddRange(identityCommand.CloneParameters());
		}
		object result = await scopeCommand.ExecuteScalarAsync();
		// A null result, for example when no row was inserted, raises an exception rather than
		// returning 0.
		if (result is null || result is DBNull) throw new Exception("IdentityInsertException");
		// SCOPE_IDENTITY returns numeric(38,0), which arrives as a decimal. Convert.ToInt32
		// handles that type, and it throws OverflowException above the int range.
		return Convert.ToInt32(result);
	}
	
	// ExecuteObjectAsync
	public static async Task<T> ExecuteObjectAsync<T>(this DbCommand dbCommand, Func<SqlDataReader, T> createDelegate, bool allowNull = false, bool forceSingleRow = true)
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		// With CloseConnection, closing the reader also closes the connection.
		SqlDataReader rdr = await dbCommand.Command.ExecuteReaderAsync( CommandBehavior.CloseConnection);
		T result = await rdr.ReadRowAsync(createDelegate, allowNull, forceSingleRow);
		await rdr.CloseAsync();
		return result;
	}

	public static async Task<T> ExecuteObjectAsync<T>(this DbCommand dbCommand, bool allowNull = false, bool forceSingleRow = true) where T : class, new()
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		SqlDataReader rdr = await dbCommand.Command.ExecuteReaderAsync(CommandBehavior.CloseConnection);
		// The mapper is given the open reader and a factory that creates each row's instance.
		Tools.GenericMapper<T> mapper = new Tools.GenericMapper<T>(rdr, static () => new T());
		T result = await rdr.ReadRowAsync(mapper.ProcessRow, allowNull, forceSingleRow);
		await rdr.CloseAsync();
		return result;
	}

	// ExecuteListAsync
	public static async Task<List<T>> ExecuteListAsync<T>(this DbCommand dbCommand, Func<SqlDataReader, T> createDelegate)
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		SqlDataReader rdr = await dbCommand.Command.ExecuteReaderAsync( CommandBehavior.CloseConnection);
		List<T> result = new();
		// All rows are buffered before the reader closes. An empty result gives an empty list.
		await foreach (var row in rdr.ReadRowsAsync(createDelegate))
			result.Add(row);
		await rdr.CloseAsync();
		return result;
	}

	public static async Task<List<T>> ExecuteListAsync<T>(this DbCommand dbCommand) where T : class, new()
	{
		await using DbConnection connection = await dbCommand.OpenConnectionAsync();
		SqlDataReader rdr = await dbCommand.Command.ExecuteReaderAsync( CommandBehavior.CloseConnection);
		Tools.GenericMapper<T> mapper = new Tools.GenericMapper<T>(rdr, static () => new T());
		List<T> result = new();
		await foreach (var row in rdr.ReadRowsAsync(mapper.ProcessRow))
			result.Add(row);
		await rdr.CloseAsync();
		return result;
	}
}
