/*
 * Adds null-tolerant reads to SqlDataReader. Each method returns the caller's nullValue for a
 * DBNull column and the typed value otherwise. The by-name overloads look up the ordinal with
 * GetOrdinal and hand off to the ordinal overloads.
 */
namespace Dalroria.Core.Sql.Tools;

public static class SqlReaderExtensions
{
	public static string GetString(this SqlDataReader reader, string name, string nullValue)
	{
		return reader.GetString(reader.GetOrdinal(name), nullValue);
	}

	public static string GetString(this SqlDataReader reader, int ordinal, string nullValue)
	{
		return reader.IsDBNull(ordinal)
		       	? nullValue
		       	: reader.GetString(ordinal);
	}

	public static T GetValue<T>(this SqlDataReader reader, string name, T nullValue)
	{
		return reader.GetValue(reader.GetOrdinal(name), nullValue);
	}

	public static T GetValue<T>(this SqlDataReader reader, int ordinal, T nullValue)
	{
		// GetFieldValue<T> needs T to match the column's type; no conversion is done here.
		return reader.IsDBNull(ordinal)
		       	? nullValue
		       	: reader.GetFieldValue<T>(ordinal);
	}
}
