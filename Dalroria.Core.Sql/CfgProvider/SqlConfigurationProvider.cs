/*
 * Base provider that builds a SqlConfig from the keys Sql:Server, Sql:Database, Sql:Uid and
 * Sql:Pwd held by the builder's providers. It then passes that config to the virtual
 * Load(SqlConfig), which derived providers override to read their data.
 */
using Microsoft.Extensions.Configuration;
using Dalroria.Core.Sql.Client;
using System;
using System.Security;

namespace Dalroria.Core.Sql.CfgProvider;

public class SqlConfigurationProvider : ConfigurationProvider
{
	private readonly SqlConfigurationBuilder builder;
	private readonly Func<string, SecureString> decryptFunction;

	public SqlConfigurationProvider(IConfigurationBuilder builder, Func<string, SecureString> decryptFunction)
	{
		// Only a SqlConfigurationBuilder exposes the Providers list this class reads, so any other
		// builder is rejected.
		if (builder is not SqlConfigurationBuilder sqlConfigurationBuilder)
			throw new ArgumentException($"SqlConfigurationProvider requires SqlConfigurationBuilder");
		this.builder = sqlConfigurationBuilder;
		this.decryptFunction = decryptFunction;
	}

  public override void Load()
	{
		Load(GetSqlConfig());
	}

	public virtual void Load(SqlConfig sqlConfig)
	{
	}

	private SqlConfig GetSqlConfig()
	{
		SqlConfig config = new SqlConfig();
		// Providers are read in list order and later values overwrite earlier ones: if two
		// providers set Sql:Server, the last one wins.
		foreach (var provider in builder.Providers)
		{
			provider.TryGet("Sql:Server", s => config.Server = s);
			provider.TryGet("Sql:Database", s => config.Database = s);
			provider.TryGet("Sql:Uid", s => config.Uid = s);
			provider.TryGet("Sql:Pwd", s => config.Pwd = s);
		}

		config.DecryptFunction = decryptFunction;
		return config;
	}
}
