/*
 * Registers an extended-properties source on a builder, and adds a TryGet overload that runs a
 * callback only when the provider holds the key.
 */
using System;
using System.Security;
using Microsoft.Extensions.Configuration;

namespace Dalroria.Core.Sql.CfgProvider;

public static class SqlConfigurationExtensions
{
		public static IConfigurationBuilder AddExtendedProperties(this IConfigurationBuilder builder, string section, Func<string, SecureString> decryptFunction)
		{
			builder.Add(new ExtendedPropertiesConfigurationSource(section, decryptFunction));
			return builder;
		}
		
		public static void TryGet(this IConfigurationProvider provider, string key, Action<string> action)
			{
				// The lookup always runs, but a null action means nothing happens when the key is
				// found.
				if (provider.TryGet(key, out var val) && action != null)
				{
					action(val);

				}
			}
}
