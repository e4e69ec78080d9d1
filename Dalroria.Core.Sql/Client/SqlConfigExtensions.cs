/*
 * Builds connection strings, credentials and SqlConnections from a SqlConfig. CreateConnection
 * never puts a password in the string: GetConnectionString(config) passes a null password, and the
 * login travels separately as a SqlCredential.
 */
using System;
using System.Security;
using System.Text;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Sql.Client;

public static class SqlConfigExtensions
{
	public static SqlConnection CreateConnection(this SqlConfig config)
	{
		string connectionString = GetConnectionString(config);
		SqlCredential credential = GetCredential(config);

		return new SqlConnection(connectionString, credential);
	}

	public static string GetConnectionString(this SqlConfig config)
	{
		// Passing no password with a uid leaves out both Integrated Security and User ID, which
		// SqlConnection requires when a SqlCredential is supplied.
		return GetConnectionString(config.Server, config.Database, config.Uid, null, config.ApplicationName, config.ConnectionTimeout ?? 5);
	}

	public static bool ContainsConnectionString(this SqlConfig config)
	{
		return config.Server.HasValue() && config.Database.HasValue();
	}

	/// <summary>
	/// Returns false without contacting the server when the server or database is missing.
	/// </summary>
	public static bool TestConnection(this SqlConfig config)
	{
		if (!config.ContainsConnectionString())
		{
			return false;
		}
		var adapter = new DbAdapter(config);
		return adapter.TestConnection();
	}

	public static SqlCredential GetCredential(this SqlConfig config)
	{
		// With no uid there is no credential, and the connection string uses integrated security.
		if (config.Uid.IsNullOrEmpty())
		{
			return null;
		}

		// DecryptFunction's result is used when it is set and returns non-null. Otherwise Pwd is
		// copied as plain text, and a null Pwd then throws in the foreach.
		SecureString pwd = config.DecryptFunction?.Invoke(config.Pwd) ?? GetSecureString(config.Pwd);
		return new SqlCredential(config.Uid, pwd);
	}

	/// <summary>
	/// Example: server "srv", database "db", no uid and timeout 5 give "Data Source=srv;Initial
	/// catalog=db;Encrypt=false;Connection Timeout=5;Integrated Security=SSPI;".
	/// </summary>
	public static string GetConnectionString(string server, string database, string uid = null, string password = null, string applicationName = null, int? connectionTimeout = null)
	{
		if (server.IsNullOrEmpty())
			throw new ArgumentException("Nedefinovaný parametr SQL Server");
		if (database.IsNullOrEmpty())
			throw new ArgumentException("Nedefinovaný parametr Database Name");
		StringBuilder sb = new StringBuilder();
		sb.Append($"Data Source={server};");
		sb.Append($"Initial catalog={database};");
		sb.Append("Encrypt=false;");

		if (connectionTimeout != null) sb.Append($"Connection Timeout={connectionTimeout.Value};");

		// A uid without a password adds no login keys at all.
		if (uid.IsNullOrEmpty())
		{
			sb.Append("Integrated Security=SSPI;");
		}
		else if (password.HasValue())
		{
			sb.Append($"User ID={uid};Password={password};");
		}


		if (applicationName.HasValue())
		{
			sb.Append($"Application Name={applicationName};");
		}

		return sb.ToString();
	}

	private static SecureString GetSecureString(string text)
	{
		SecureString secureString = new SecureString();
		foreach (var c in text)
		{
			secureString.AppendChar(c);
		}
		// SqlCredential accepts only a read-only SecureString.
		secureString.MakeReadOnly();
		return secureString;
	}

}
