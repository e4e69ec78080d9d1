/*
 * Picks the scripts newer than currentVersion. It yields every incremental script (Build 0) in
 * ascending order, then the newest script only when it is a summary. For example, from 1.0.0 with
 * 1.1.5 and 1.2.0, it yields only 1.2.0.
 */
namespace Dalroria.Core.Sql.Updater;

public static class VersionSelector
{
	public static IEnumerable<DbScript> GetScriptsForVersion(this IEnumerable<DbScript> source, Version currentVersion)
	{
		DbScript? candidate = null;
		foreach (var s in source.Where(s => s.Version > currentVersion).OrderBy(s => s.Version))
		{
			if (s.IsIncremental())
			{
				yield return s;
			}

			candidate = s;
		}

		if (candidate is not null && candidate.IsSummary())
		{
			yield return candidate;
		}
	}

	public static bool IsIncremental(this DbScript script) => script.Version.Build == 0;
	public static bool IsSummary(this DbScript script) => script.Version.Build > 0;
}
