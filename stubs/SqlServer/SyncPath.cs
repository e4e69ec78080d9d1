// The sync data path of the SQL Server stand-in: SyncTable's save batch (sp_xml_preparedocument,
// OPENXML ... WITH, UPDATE ... FROM, INSERT ... SELECT ... WHERE ... not in, IDENTITY_INSERT,
// SELECT @upd, @ins), the upload query (... FOR XML AUTO) and @@DBTS.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SqlServerStandIn;

public partial class Engine
{
    private static Result SyncPath(Database db, string sql, Dictionary<string, object> p)
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        Match m;

        if (Regex.IsMatch(sql, @"^select @@DBTS$", options))
        {
            var stamp = BitConverter.GetBytes(db.RowVersion);
            Array.Reverse(stamp);
            return Scalar("", "binary", stamp);
        }

        if ((m = Regex.Match(sql, @"^if not exists \(select \* from sys\.objects where name = '(\w+)'\) (create table .+)$", options)).Success)
        {
            return Find(db, null, m.Groups[1].Value) != null ? new Result() : Catalog(db, m.Groups[2].Value, p);
        }

        if (sql.Contains("sp_xml_preparedocument", StringComparison.OrdinalIgnoreCase))
        {
            return SaveXml(db, sql, p);
        }

        if ((m = Regex.Match(sql, $@"^SELECT (.+) FROM {Name}(?: as (\w+))? WHERE (.+) FOR XML AUTO$", options)).Success)
        {
            var source = Source(db, m.Groups[2].Value, m.Groups[3].Value);
            var items = SplitTopLevel(m.Groups[1].Value).Where(c => c.Trim().Length > 0).Select(c =>
            {
                var parts = Regex.Split(c.Trim(), @"\s+as\s+", RegexOptions.IgnoreCase);
                return (ordinal: source.table.Ordinal(parts[0]), name: parts.Length > 1 ? parts[1] : parts[0].Trim('[', ']'));
            }).ToList();
            var element = m.Groups[4].Success ? m.Groups[4].Value : m.Groups[3].Value;
            var rows = Where(new Table { Name = source.table.Name, Columns = source.table.Columns, Rows = source.rows }, m.Groups[5].Value, p);
            var xml = string.Concat(rows.Select(r => new XElement(element, items.Where(i => r[i.ordinal] != null).Select(i => new XAttribute(i.name, ToXml(r[i.ordinal])))).ToString(SaveOptions.DisableFormatting)));
            return Scalar("XML_F52E2B61-18A1-11d1-B105-00805F49916B", "nvarchar(max)", xml);
        }

        return null;
    }

    private static string ToXml(object value) => value switch
    {
        byte[] b => Convert.ToBase64String(b),
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    /// <summary>
    /// A table, or a view's rows projected from its source table.
    /// </summary>
    private static (Table table, List<object[]> rows) Source(Database db, string schema, string name)
    {
        var view = db.Views.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (view == null)
        {
            var table = Get(db, schema, name);
            return (table, table.Rows);
        }
        var ordinals = view.Columns.Select(c => view.ViewOf.Ordinal(c.Source)).ToList();
        return (view, view.ViewOf.Rows.Select(r => ordinals.Select(o => r[o]).ToArray()).ToList());
    }

    private static object FromXml(string text, TableColumn column)
    {
        if (text == null) return null;
        return column.Type switch
        {
            "int" => int.Parse(text, CultureInfo.InvariantCulture),
            "smallint" => short.Parse(text, CultureInfo.InvariantCulture),
            "tinyint" => byte.Parse(text, CultureInfo.InvariantCulture),
            "bigint" => long.Parse(text, CultureInfo.InvariantCulture),
            "bit" => text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase),
            "decimal" or "numeric" or "money" or "float" or "real" => decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture),
            "uniqueidentifier" => Guid.Parse(text),
            "datetime" or "date" or "datetime2" => DateTime.Parse(text, CultureInfo.InvariantCulture),
            "binary" or "varbinary" or "timestamp" => Convert.FromBase64String(text),
            _ => text
        };
    }

    private static Result SaveXml(Database db, string sql, Dictionary<string, object> p)
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        var path = Regex.Match(sql, @"OPENXML \(@idoc, '/Root/([^']+)'\)", options).Groups[1].Value;
        var nameParts = path.Split('.');
        var table = Get(db, nameParts.Length > 1 ? nameParts[0] : null, nameParts[^1]);
        var identityInsert = Regex.IsMatch(sql, @"SET IDENTITY_INSERT \S+ ON", options);
        XElement document;
        try
        {
            document = XElement.Parse((string)p["@xml"]);
        }
        catch (System.Xml.XmlException e)
        {
            throw new SqlError("XML parsing: " + e.Message);
        }
        var rows = document.Elements(path).ToList();
        int updated = 0, inserted = 0;

        object Read(XElement row, string column) => FromXml((string)row.Attribute(column), table.Columns[table.Ordinal(column)]);

        var update = Regex.Match(sql, @"UPDATE \S+ SET (.+?) FROM .*? WHERE X\.(\w+) = ", options);
        if (update.Success)
        {
            var uid = table.Ordinal(update.Groups[2].Value);
            var assignments = update.Groups[1].Value.Split(',').Select(a => a.Split('=')[0].Trim()).ToList();
            foreach (var row in rows)
            {
                var key = Read(row, update.Groups[2].Value);
                foreach (var target in table.Rows.Where(r => Equals(r[uid], key)).ToList())
                {
                    foreach (var column in assignments) Assign(table, target, column, Read(row, column));
                    Stamp(db, table, [target]);
                    updated++;
                }
            }
        }

        var insert = Regex.Match(sql, @"INSERT \S+\((.+?)\)\s*SELECT .*? WHERE (\w+) not in", options);
        if (insert.Success)
        {
            var columns = insert.Groups[1].Value.Split(',').Select(c => c.Trim()).ToList();
            var uid = table.Ordinal(insert.Groups[2].Value);
            var identity = table.Columns.FindIndex(c => c.Identity);
            if (identity >= 0 && !identityInsert && columns.Any(c => table.Ordinal(c) == identity))
                throw new SqlError($"Cannot insert explicit value for identity column in table '{table.Name}' when IDENTITY_INSERT is set to OFF.");
            foreach (var row in rows)
            {
                var key = Read(row, insert.Groups[2].Value);
                if (table.Rows.Any(r => Equals(r[uid], key))) continue;
                var target = NewRow(db, table);
                if (identity >= 0) table.NextIdentity--;
                foreach (var column in columns) Assign(table, target, column, Read(row, column));
                if (identity >= 0) table.NextIdentity = Math.Max(table.NextIdentity, Convert.ToInt32(target[identity]) + 1);
                table.Rows.Add(target);
                inserted++;
            }
        }

        var result = new Result();
        result.Columns.AddRange([new Column("", "int"), new Column("", "int")]);
        result.Rows.Add([updated, inserted]);
        return result;
    }

    /// <summary>
    /// A number stored in a binary column becomes its big-endian bytes, as CAST(0 AS binary(8)) does;
    /// decimal, money and date columns keep decimal and DateTime values.
    /// </summary>
    internal static object Coerce(TableColumn column, object value)
    {
        try
        {
            // Decimal values keep every digit here, while SQL Server rounds them to the column's
            // scale, so 1.2345 stored in decimal(10,2) becomes 1.23 there.
            if (value != null && column.Type is "decimal" or "numeric" or "money") return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if (value != null && column.Type is "date") return Convert.ToDateTime(value, CultureInfo.InvariantCulture).Date;
            // The time is kept at full precision here, while SQL Server rounds datetime values to
            // steps of about 3 milliseconds.
            if (value != null && column.Type is "datetime") return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlError($"Error converting data type of '{value}' to {column.Type}.");
        }
        if (column.Type is "binary" or "varbinary" && value is int or long)
        {
            var bytes = BitConverter.GetBytes(Convert.ToInt64(value));
            Array.Reverse(bytes);
            return bytes[^Math.Max(1, Math.Min(8, column.Length))..];
        }
        return value;
    }

    private static void Assign(Table table, object[] row, string column, object value)
    {
        var ordinal = table.Ordinal(column);
        var definition = table.Columns[ordinal];
        if (value is string text && definition.Length > 0 && text.Length > definition.Length)
            throw new SqlError($"String or binary data would be truncated in table '{table.Name}', column '{definition.Name}'.");
        row[ordinal] = value;
    }
}
