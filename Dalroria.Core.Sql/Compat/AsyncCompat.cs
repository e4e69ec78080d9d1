/*
 * Each shim runs the synchronous Close or Dispose at once and returns an already completed task,
 * so awaiting it never yields.
 */
using System.Data.Common;

namespace Dalroria.Core.Sql.Client;

/// <summary>
/// CloseAsync and DisposeAsync, which netstandard2.0's ADO.NET types lack.
/// </summary>
internal static class AsyncCompat
{
	public static Task CloseAsync(this DbDataReader reader)
	{
		reader.Close();
		return Task.CompletedTask;
	}

	public static Task CloseAsync(this System.Data.Common.DbConnection connection)
	{
		connection.Close();
		return Task.CompletedTask;
	}

	public static ValueTask DisposeAsync(this System.Data.Common.DbConnection connection)
	{
		connection.Dispose();
		return default;
	}
}
