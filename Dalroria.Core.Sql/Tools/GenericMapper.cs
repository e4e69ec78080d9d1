/*
 * Maps reader columns onto the writable public properties of T whose names match, ignoring case.
 * The column-to-property pairs are worked out once from the reader's schema in the constructor.
 * ProcessRow then applies them to every row. Columns with no matching writable property are
 * ignored.
 */
using System.Data;
using System.Reflection;

namespace Dalroria.Core.Sql.Tools;

public class GenericMapper<T>
{
	private readonly List<ColumnMapping> mappings;
	private readonly Func<T> create;

	public GenericMapper(SqlDataReader rdr, Func<T> create)
	{
		this.create = create ?? throw new ArgumentException(nameof(create), nameof(create));

		mappings = new List<ColumnMapping>();
		// When the result has no rows, no mappings are built, and ProcessRow would return
		// unchanged instances from create.
		if (!rdr.HasRows)
		{
			return;
		}

		var properties = typeof(T).GetProperties();
		for (var i = 0; i < rdr.FieldCount; i++)
		{
			var columnName = rdr.GetName(i);
			var property =
				properties.FirstOrDefault(
					p => p.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));

			if (property is not null && property.CanWrite)
			{
				mappings.Add(
					new ColumnMapping
					{
						Ordinal = i,
						Property = property,
						Type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType,
					});
			}
		}
	}

	public T ProcessRow(SqlDataReader rdr)
	{
		var instance = this.create();

		foreach (var mapping in this.mappings)
		{
			// A DBNull column leaves the property at whatever value create gave it.
			if (!rdr.IsDBNull(mapping.Ordinal))
			{
				// Enum properties are built from the raw column value with Enum.ToObject. For
				// example, a tinyint 2 becomes the enum member with value 2. Other types go
				// through Convert.ChangeType, so a decimal column can fill a double property.
				var value = mapping.Type.IsEnum ? Enum.ToObject(mapping.Type, rdr.GetValue(mapping.Ordinal)) : Convert.ChangeType(rdr.GetValue(mapping.Ordinal), mapping.Type);
				mapping.Property.SetValue(instance, value, null);
			}
		}

		return instance;
	}

	private class ColumnMapping
	{
		public int Ordinal { get; init; }
		public PropertyInfo Property { get; init; } = null!;
		public Type Type { get; init; } = null!;
	}
}
