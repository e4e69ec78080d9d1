/*
 * Stores SqlParameter arrays keyed by exact SQL text. Set replaces an existing entry. Get throws
 * for unknown text, so callers check Contains first.
 */
namespace Dalroria.Core.Sql.Tools;

public class ParameterCache : IParameterCache
{
	private readonly Dictionary<string, SqlParameter[]> cache;

	public ParameterCache() {
		this.cache = new();
	}

	public bool Contains(string sql) {
		return this.cache.ContainsKey(sql);
	}

	public SqlParameter[] Get(string sql) {
		return this.cache[sql];
	}

	public void Set(string sql, SqlParameter[] parameters) {
		if (cache.ContainsKey(sql)) {
			cache[sql] = parameters;
		} else {
			cache.Add(sql, parameters);
		}
	}
}
