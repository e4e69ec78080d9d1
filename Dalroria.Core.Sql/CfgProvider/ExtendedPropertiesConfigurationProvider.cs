/*
 * Reads name/value pairs with the ReadExtendedProperties query and adds them to this provider's
 * configuration data. When a section is given, each key is prefixed with the section name and a
 * colon, so a name "Mode" under section "App" becomes "App:Mode". Without both server and
 * database, Load adds nothing.
 */
using System.Data;
using System.Security;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Sql.Client;

namespace Dalroria.Core.Sql.CfgProvider;

using Properties;

public class ExtendedPropertiesConfigurationProvider : SqlConfigurationProvider
{
	private readonly string? section;

	public ExtendedPropertiesConfigurationProvider(IConfigurationBuilder builder, string? section, Func<string, SecureString> decryptFunction) : base(builder, decryptFunction)
	{
		this.section = section;
	}

	public override void Load(SqlConfig config)
	{
		if (!config.ContainsConnectionString())
		{
			return;
		}
		using var con = config.CreateConnection();
		using var comm = new SqlCommand(Resources.ReadExtendedProperties, con);
		con.Open();
		using var reader = comm.ExecuteReader(CommandBehavior.CloseConnection);
		var prefix = section.HasValue() ? section + ":" : "";
		while (reader.Read())
		{
			if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
			{
				// Rows with a null name or value are skipped. Data.Add throws on a duplicate key,
				// so two rows with the same name make Load fail.
				Data.Add(prefix + reader.GetString(0), reader.GetString(1));
			}
		}
	}
}
