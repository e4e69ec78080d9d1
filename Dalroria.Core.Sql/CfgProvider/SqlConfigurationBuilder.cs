/*
 * Configuration builder that keeps its built providers in a public Providers list, so SQL
 * providers can read connection settings from the other providers. Build turns sources into
 * providers in the order they were added.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Dalroria.Core.Sql.CfgProvider;

public class SqlConfigurationBuilder : IConfigurationBuilder
{
	public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

	public IList<IConfigurationSource> Sources { get; } = new List<IConfigurationSource>();

	public IList<IConfigurationProvider> Providers { get; } = new List<IConfigurationProvider>();

	public IConfigurationBuilder Add(IConfigurationSource source)
	{
		if (source == null)
		{
			throw new System.ArgumentNullException("source");
		}
		this.Sources.Add(source);
		return this;
	}

	public IConfigurationRoot Build()
	{
		foreach (IConfigurationSource source in this.Sources)
		{
			IConfigurationProvider provider = source.Build(this);
			this.Providers.Add(provider);
		}
		// ConfigurationRoot loads the providers in list order, so a SQL provider sees values only
		// from providers that loaded before it.
		return new ConfigurationRoot(this.Providers);
	}
}
