/*
 * Describes one migration script as a version, a name and a factory that opens a TextReader over
 * its SQL on demand. The SQL can come from a literal string, a File's bytes or any async source.
 * When only a name is given, a leading version in the name is split off into Version.
 */
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.Sql.Updater;

public class DbScript
{
	public DbScript(string name, string sql)
		: this(name, () => Task.FromResult<TextReader>(new StringReader(sql))) {
	}

	public DbScript(File file)
		:this(file.Name, () => GetReader(file.GetData())) {
	}

	public DbScript(string name, Func<Task<TextReader>> sql)
		: this(ParseVersion(ref name), name, sql)
	{
	}

	public DbScript(Version version, string name, Func<Task<TextReader>> sql)
	{
		Version = version;
		Name = name;
		Sql = sql;
	}

	/// <summary>
	/// For example, "1.2 Add users" gives 1.2.0 and the name "Add users", and "1.2.3 Fix" gives
	/// 1.2.3. A name such as "Setup" gives 0.0.0 and stays unchanged. A two-part version has Build
	/// -1, which is set to 0 here, so ToString(3) works and the script counts as incremental.
	/// </summary>
	private static Version ParseVersion(ref string name)
	{
		if (name.Contains('.') && name.Contains(' '))
		{
			var spaceIndex = name.IndexOf(' ');
			var versionStr = name[..spaceIndex];
			if (Version.TryParse(versionStr, out var version))
			{
				name = name[(spaceIndex + 1) ..];
				return version.Build < 0 ? new Version(version.Major, version.Minor, 0) : version;
			}
		}

		return new Version(0, 0, 0);
	}

	private static async Task<TextReader> GetReader(Task<byte[]> task)
	{
		return new StreamReader(new MemoryStream(await task));
	}

	public string Name { get; }
	public Version Version { get; }
	public Func<Task<TextReader>> Sql { get; }
	public string? TargetSchema { get; set; }

	public override string ToString()
	{
		// A 0.0.0 version is left out, so unversioned scripts show only their name.
		if (Version.Major + Version.Minor + Version.Build > 0)
		{
			return Version.ToString(3) + " " + Name;
		}

		return Name;
	}
}
