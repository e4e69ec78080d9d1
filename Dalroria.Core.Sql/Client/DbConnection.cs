/*
 * Abstract wrapper around a SqlConnection. On sync or async dispose, subclasses decide whether to
 * close the connection, dispose it or leave it alone.
 */
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client;

public abstract class DbConnection : IDisposable, IAsyncDisposable
{
	public SqlConnection Connection { get; init; }

	protected virtual void Dispose(bool disposing) { }

	protected virtual async ValueTask DisposeAsyncCore() { }

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
		
	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore();
		// DisposeAsyncCore runs first, then Dispose(false), so subclasses must release nothing
		// twice.
		Dispose(false);
		GC.SuppressFinalize(this);
	}
}
