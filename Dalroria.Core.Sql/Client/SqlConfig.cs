/*
 * Holds SQL connection settings. ToString gives "Server.Database", for example "srv.Sales".
 */
using System;
using System.Security;
using System.Xml.Serialization;

namespace Dalroria.Core.Sql.Client;

public class SqlConfig
{
	public string Server { get; set; }
	public string Database { get; set; }
	public string Uid { get; set; }
	public string Pwd { get; set; }
	/// <summary>
	/// When null, GetConnectionString(SqlConfig) uses 5 seconds.
	/// </summary>
	public int? ConnectionTimeout { get; set; }

	public int? CommandTimeout { get; set; }
	public string ApplicationName { get; set; }
	public override string ToString() => Server + "." + Database;

	/// <summary>
	/// Being a delegate, it is hidden from property grids and from XML serialization.
	/// </summary>
	[System.ComponentModel.Browsable(false)]
	[XmlIgnore]
	public Func<string, SecureString> DecryptFunction { get; set; }
}
