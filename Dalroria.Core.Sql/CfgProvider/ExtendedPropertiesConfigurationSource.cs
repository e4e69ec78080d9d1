/*
 * Configuration source that stores a section name and a decrypt function and passes both to a new
 * ExtendedPropertiesConfigurationProvider each time the builder calls Build.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Security;

namespace Dalroria.Core.Sql.CfgProvider;

public class ExtendedPropertiesConfigurationSource : IConfigurationSource
{
	private readonly string section;
	private readonly Func<string, SecureString> decryptFunction;

	public ExtendedPropertiesConfigurationSource(string section, Func<string, SecureString> decryptFunction)
	{
		this.section = section;
		this.decryptFunction = decryptFunction;
	}

	public IConfigurationProvider Build(IConfigurationBuilder builder)
	{
		// The provider's constructor throws unless the builder is a SqlConfigurationBuilder.
		return new ExtendedPropertiesConfigurationProvider(builder, section, decryptFunction);
	}
}
