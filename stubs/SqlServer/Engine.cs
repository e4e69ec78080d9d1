// The SQL Server stand-in's state and the statement forms it answers, each recognised by its shape.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public class TableColumn
{
    public string Name;
    public string Type;
    public bool Identity;
    public bool Computed;
    public int Length;
    public int Precision;
    public int Scale;
    public string Default;
    public string Source;

    public short MaxLength => Type switch
    {
        "int" => 4, "smallint" => 2, "tinyint" => 1, "bigint" => 8, "bit" => 1, "datetime" or "float" or "money" or "timestamp" => 8,
        "uniqueidentifier" => 16, "date" => 3, "decimal" or "numeric" => (short)(Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17),
        "nvarchar" or "nchar" => (short)(Length < 0 ? -1 : Length * 2), _ => (short)Length
    };

    public byte TypePrecision => Type switch
    {
        "int" => 10, "smallint" => 5, "tinyint" => 3, "bigint" => 19, "bit" => 1, "datetime" => 23, "float" => 53, "money" => 19, "decimal" or "numeric" => (byte)Precision, _ => 0
    };

    public byte TypeScale => Type switch { "datetime" => 3, "money" => 4, "decimal" or "numeric" => (byte)Scale, _ => 0 };
}

public class Table
{
    public int Id;
    public string Schema = "dbo";
    public string Name;
    public List<TableColumn> Columns = new();
    public List<object[]> Rows = new();
    public int NextIdentity = 1;
    public List<string> PrimaryKey = new();
    public List<int> References = new();
    public List<string> Indexes = new();
    public Table ViewOf;
    public string SelectList;

    public Table Copy()
    {
        var copy = (Table)MemberwiseClone();
        copy.Columns = [.. Columns];
        copy.Rows = Rows.Select(r => (object[])r.Clone()).ToList();
        copy.PrimaryKey = [.. PrimaryKey];
        copy.References = [.. References];
        copy.Indexes = [.. Indexes];
        return copy;
    }

    public int Ordinal(string column)
    {
        var i = Columns.FindIndex(c => c.Name.Equals(column.Trim('[', ']'), StringComparison.OrdinalIgnoreCase));
        return i >= 0 ? i : throw new SqlError($"Invalid column name '{column}'.");
    }
}

public class Database
{
    public string Name;
    public List<Table> Tables = new();
    public Dictionary<string, object> Properties = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<(string schema, string name), object> SchemaProperties = new();
    public HashSet<string> Schemas = new(StringComparer.OrdinalIgnoreCase) { "dbo" };
    public decimal? LastIdentity;
    public List<Table> Views = new();
    public List<StoredProcedure> Procedures = new();
    public long RowVersion = DateTime.UtcNow.Ticks / 1000;
    public int NextId = 1000;

    /// <summary>
    /// The database as it is now, for a transaction to go back to.
    /// </summary>
    public Database Copy()
    {
        var copy = (Database)MemberwiseClone();
        copy.Tables = Tables.Select(t => t.Copy()).ToList();
        copy.Views = Views.Select(v => v.Copy()).ToList();
        foreach (var view in copy.Views) view.ViewOf = copy.Tables.First(t => t.Id == view.ViewOf.Id);
        copy.Properties = new(Properties, StringComparer.OrdinalIgnoreCase);
        copy.SchemaProperties = new(SchemaProperties);
        copy.Schemas = new(Schemas, StringComparer.OrdinalIgnoreCase);
        copy.Procedures = [.. Procedures];
        return copy;
    }

    public byte[] NextRowVersion()
    {
        var bytes = BitConverter.GetBytes(++RowVersion);
        Array.Reverse(bytes);
        return bytes;
    }
}

public class StoredProcedure
{
    public string Schema;
    public string Name;
    public List<TableColumn> Parameters = new();
    public HashSet<string> Outputs = new(StringComparer.OrdinalIgnoreCase);
    public string Body;
}

public partial class Engine
{
    private readonly Dictionary<string, Database> databases = new(StringComparer.OrdinalIgnoreCase);
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    public void UseDatabase(string name)
    {
        lock (databases)
        {
            if (!databases.ContainsKey(name)) databases[name] = new Database { Name = name };
        }
    }

    public Database Snapshot(string name)
    {
        lock (databases) return databases[name].Copy();
    }

    /// <summary>
    /// A rolled back transaction puts the database back as it was at its start; rowversion stamps go on rising.
    /// </summary>
    public void Restore(Database snapshot)
    {
        lock (databases)
        {
            snapshot.RowVersion = databases[snapshot.Name].RowVersion;
            databases[snapshot.Name] = snapshot;
        }
    }

    private static string Normalize(string sql) => Regex.Replace(sql.Trim().TrimEnd(';'), @"\s+", " ");

    public List<Result> Execute(string databaseName, string sql, Dictionary<string, object> parameters)
    {
        lock (databases)
        {
            var db = databases[databaseName];
            var results = new List<Result>();
            // Statements that end a line with ';' run one after another, as does a trailing SCOPE_IDENTITY().
            foreach (var statement in Regex.Split(sql, @"\r?\n\s*(?=SELECT SCOPE_IDENTITY\(\))|(?<=;)[ \t]*\r?\n", Options).Where(s => s.Trim().Length > 0))
            {
                results.Add(Statement(db, Normalize(statement), parameters));
            }
            return results;
        }
    }

    public List<Result> Procedure(string databaseName, string name, Dictionary<string, object> p)
    {
        lock (databases)
        {
            var db = databases[databaseName];
            string Text(string key) => p.TryGetValue(key, out var v) ? v as string : null;
            var level0 = Text("@level0name");
            switch (name.ToLowerInvariant())
            {
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                    // sp_addextendedproperty and sp_updateextendedproperty both create or
                    // overwrite the property here, whereas SQL Server raises an error when add
                    // finds the property already present or update finds it missing.
                    if (level0 == null) db.Properties[Text("@name")] = p["@value"];
                    else db.SchemaProperties[(level0.ToLowerInvariant(), Text("@name").ToLowerInvariant())] = p["@value"];
                    return [new Result()];
                case "sp_dropextendedproperty":
                    // A property that does not exist is dropped silently here, while SQL Server's
                    // sp_dropextendedproperty raises an error for it.
                    if (level0 == null) db.Properties.Remove(Text("@name"));
                    else db.SchemaProperties.Remove((level0.ToLowerInvariant(), Text("@name").ToLowerInvariant()));
                    return [new Result()];
            }
            if (name.Equals("sp_describe_undeclared_parameters", StringComparison.OrdinalIgnoreCase)) return [DescribeParameters(db, Normalize(Text("@tsql")))];
            var procedureName = name.Split('.').Last().Trim('[', ']');
            if (procedureName.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase)) return [ProcedureParameters(db, Text("@procedure_name"), Text("@procedure_schema"))];
            var procedure = db.Procedures.FirstOrDefault(x => x.Name.Equals(procedureName, StringComparison.OrdinalIgnoreCase));
            if (procedure != null)
            {
                var arguments = new Dictionary<string, object>(p, StringComparer.OrdinalIgnoreCase);
                foreach (var parameter in procedure.Parameters.Where(x => !arguments.ContainsKey(x.Name))) arguments[parameter.Name] = parameter.Default == null ? null : Default(parameter.Default);
                return [Statement(db, Normalize(procedure.Body), arguments)];
            }
            throw new SqlError($"Stand-in SQL Server does not support the procedure {name}.");
        }
    }

    private static Result Scalar(string name, string type, object value)
    {
        var result = new Result();
        result.Columns.Add(new Column(name, type));
        result.Rows.Add([value]);
        return result;
    }

    private Result Statement(Database db, string sql, Dictionary<string, object> p)
    {
        Match m;
        if (Regex.IsMatch(sql, @"^SELECT COUNT\(\*\) FROM sys\.Tables$", Options))
            return Scalar("", "int", db.Tables.Count);

        if (Regex.IsMatch(sql, @"^SELECT @@SERVERNAME \+'\.'\+DB_NAME\(\) \+ ' \(' \+ USER \+ '\)'$", Options))
            return Scalar("", "nvarchar", $"STANDIN.{db.Name} (dbo)");

        if (Regex.IsMatch(sql, @"^SELECT SCOPE_IDENTITY\(\)$|^select @@identity$", Options))
            return Scalar("", "float", db.LastIdentity.HasValue ? (object)(double)db.LastIdentity.Value : null);

        if (Regex.IsMatch(sql, @"^select value from sys\.extended_properties where class=0 and name=@name$", Options))
        {
            var result = Scalar("value", "nvarchar", null);
            result.Rows.Clear();
            if (db.Properties.TryGetValue((string)p["@name"], out var v)) result.Rows.Add([v]);
            return result;
        }

        if (Regex.IsMatch(sql, @"^select P\.Value from sys\.extended_properties P inner join sys\.schemas S on S\.schema_id=P\.major_id where P\.class=3 and S\.name=@schema and P\.name=@name$", Options))
        {
            var result = Scalar("Value", "nvarchar", null);
            result.Rows.Clear();
            if (db.SchemaProperties.TryGetValue((((string)p["@schema"]).ToLowerInvariant(), ((string)p["@name"]).ToLowerInvariant()), out var v)) result.Rows.Add([v]);
            return result;
        }

        if (Regex.IsMatch(sql, @"^SELECT name, CAST\(value AS nvarchar\(4000\)\) FROM sys\.extended_properties WHERE class=0$", Options))
        {
            var result = new Result();
            result.Columns.Add(new Column("name", "nvarchar"));
            result.Columns.Add(new Column("value", "nvarchar"));
            foreach (var (k, v) in db.Properties) result.Rows.Add([k, v]);
            return result;
        }

        if ((m = Regex.Match(sql, @"^CREATE SCHEMA \[?(\w+)\]?$", Options)).Success)
        {
            // Creating a schema that already exists succeeds silently here, whereas SQL Server
            // fails because an object of that name is already there.
            db.Schemas.Add(m.Groups[1].Value);
            return new Result();
        }

        var catalog = Catalog(db, sql, p) ?? SyncPath(db, sql, p);
        if (catalog != null) return catalog;

        if ((m = Regex.Match(sql, @"^INSERT (?:INTO )?(?:\[?(\w+)\]?\.)?\[?(\w+)\]? ?\((.*?)\) ?VALUES ?\((.*)\)$", Options)).Success)
        {
            var table = Get(db, m.Groups[1].Value, m.Groups[2].Value);
            var columns = m.Groups[3].Value.Split(',').Select(c => table.Ordinal(c.Trim())).ToList();
            var values = SplitTopLevel(m.Groups[4].Value).Select(v => Value(v.Trim(), p)).ToList();
            var row = NewRow(db, table);
            // Values are not checked against the column's length here, so over-long text is stored
            // whole where SQL Server fails with a truncation error.
            for (var i = 0; i < columns.Count; i++) row[columns[i]] = Coerce(table.Columns[columns[i]], values[i]);
            table.Rows.Add(row);
            return new Result { RowCount = 1 };
        }

        if ((m = Regex.Match(sql, @"^SELECT (.+?) FROM (?:\[?(\w+)\]?\.)?\[?(\w+)\]?(?: WHERE (.+?))?(?: ORDER BY (\w+))?$", Options)).Success)
        {
            var table = Get(db, m.Groups[2].Value, m.Groups[3].Value);
            var rows = Where(table, m.Groups[4].Value, p);
            if (m.Groups[5].Success) { var o = table.Ordinal(m.Groups[5].Value); rows = rows.OrderBy(r => r[o]).ToList(); }
            var result = new Result();
            if (m.Groups[1].Value.Equals("COUNT(*)", StringComparison.OrdinalIgnoreCase)) return Scalar("", "int", rows.Count);
            var ordinals = m.Groups[1].Value == "*" ? Enumerable.Range(0, table.Columns.Count).ToList() : m.Groups[1].Value.Split(',').Select(c => table.Ordinal(c.Trim())).ToList();
            foreach (var o in ordinals) result.Columns.Add(new Column(table.Columns[o].Name, table.Columns[o].Type, table.Columns[o].Precision, table.Columns[o].Scale));
            foreach (var row in rows) result.Rows.Add(ordinals.Select(o => row[o]).ToArray());
            return result;
        }

        if ((m = Regex.Match(sql, @"^UPDATE (?:\[?(\w+)\]?\.)?\[?(\w+)\]? SET (.+?)(?: WHERE (.+))?$", Options)).Success)
        {
            var table = Get(db, m.Groups[1].Value, m.Groups[2].Value);
            var rows = Where(table, m.Groups[4].Value, p);
            foreach (var assignment in SplitTopLevel(m.Groups[3].Value))
            {
                var pair = assignment.Split('=', 2);
                var o = table.Ordinal(pair[0].Trim());
                var value = Coerce(table.Columns[o], Value(pair[1].Trim(), p));
                foreach (var row in rows) row[o] = value;
            }
            Stamp(db, table, rows);
            return new Result { RowCount = rows.Count };
        }

        if ((m = Regex.Match(sql, @"^DELETE (?:FROM )?(?:\[?(\w+)\]?\.)?\[?(\w+)\]?(?: WHERE (.+))?$", Options)).Success)
        {
            var table = Get(db, m.Groups[1].Value, m.Groups[2].Value);
            var rows = Where(table, m.Groups[3].Value, p);
            table.Rows.RemoveAll(rows.Contains);
            return new Result { RowCount = rows.Count };
        }

        if ((m = Regex.Match(sql, @"^SELECT (@\w+|'(?:[^']|'')*'|-?\d+)(?: AS (\w+))?$", Options)).Success)
        {
            var value = Value(m.Groups[1].Value, p);
            // A decimal literal such as 1.5 is reported as float here, whereas SQL Server types it
            // as numeric.
            return Scalar(m.Groups[2].Value, TypeOf(value), value);
        }

        throw new SqlError("Stand-in SQL Server does not support this statement: " + sql);
    }

    private static readonly Dictionary<string, int> SystemTypes = new()
    {
        ["int"] = 56, ["smallint"] = 52, ["tinyint"] = 48, ["bigint"] = 127, ["bit"] = 104, ["nvarchar"] = 231, ["varchar"] = 167, ["decimal"] = 106, ["numeric"] = 108,
        ["money"] = 60, ["datetime"] = 61, ["uniqueidentifier"] = 36, ["varbinary"] = 165, ["timestamp"] = 189, ["float"] = 62, ["date"] = 40, ["nchar"] = 239, ["char"] = 175
    };

    /// <summary>
    /// The parameters of a statement with the type of the column each one is compared with,
    /// assigned to or inserted into.
    /// </summary>
    private static Result DescribeParameters(Database db, string sql)
    {
        var m = Regex.Match(sql, @"^(?:SELECT .+? FROM|UPDATE|DELETE (?:FROM )?|INSERT (?:INTO )?)\s*(?:\[?(\w+)\]?\.)?\[?(\w+)\]?", Options);
        var table = m.Success ? Find(db, m.Groups[1].Value, m.Groups[2].Value) : null;
        var insert = Regex.Match(sql, @"\((.*?)\) ?VALUES ?\((.*)\)$", Options);
        var result = new Result();
        result.Columns.AddRange([new Column("parameter_ordinal", "int"), new Column("name", "nvarchar"), new Column("suggested_system_type_id", "int"), new Column("suggested_system_type_name", "nvarchar"), new Column("suggested_max_length", "smallint")]);
        var names = Regex.Matches(sql, @"@\w+").Select(x => x.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        foreach (var name in names)
        {
            string column = Regex.Match(sql, $@"\[?(\w+)\]?\s*(?:=|<>|<=|>=|<|>)\s*{name}\b", Options) is { Success: true } c ? c.Groups[1].Value : null;
            if (column == null && insert.Success)
            {
                var values = SplitTopLevel(insert.Groups[2].Value).Select(v => v.Trim()).ToList();
                var i = values.FindIndex(v => v.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) column = insert.Groups[1].Value.Split(',')[i].Trim();
            }
            var definition = table == null || column == null ? null : table.Columns.FirstOrDefault(x => x.Name.Equals(column.Trim('[', ']'), StringComparison.OrdinalIgnoreCase));
            var type = definition?.Type ?? "nvarchar";
            result.Rows.Add([result.Rows.Count + 1, name, SystemTypes.GetValueOrDefault(type, 231), type, definition?.MaxLength ?? (short)8000]);
        }
        return result;
    }

    private static string TypeOf(object value) => value switch
    {
        int => "int", long => "bigint", short => "smallint", byte => "tinyint", bool => "bit", double or float or decimal => "float",
        DateTime => "datetime", Guid => "uniqueidentifier", byte[] => "binary", _ => "nvarchar"
    };

    internal static Table Find(Database db, string schema, string name) =>
        db.Tables.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && t.Schema.Equals(string.IsNullOrEmpty(schema) ? "dbo" : schema, StringComparison.OrdinalIgnoreCase));

    internal static Table Get(Database db, string schema, string name) =>
        Find(db, schema, name) ?? throw new SqlError($"Invalid object name '{name}'.");

    private static List<object[]> Where(Table table, string condition, Dictionary<string, object> p)
    {
        if (string.IsNullOrEmpty(condition)) return table.Rows.ToList();
        // Only AND can join conditions here; OR, parentheses, IN, LIKE and IS NULL fail the match
        // below and raise a SqlError, though SQL Server accepts them.
        var tests = Regex.Split(condition, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(c =>
        {
            var m = Regex.Match(c.Trim(), @"^\[?(\w+)\]?\s*(<=|>=|<>|=|<|>)\s*(.+)$");
            if (!m.Success) throw new SqlError("Stand-in SQL Server does not support this condition: " + c);
            return (ordinal: table.Ordinal(m.Groups[1].Value), op: m.Groups[2].Value, value: Value(m.Groups[3].Value.Trim(), p));
        }).ToList();
        return table.Rows.Where(r => tests.All(t => Compare(r[t.ordinal], t.op, t.value))).ToList();
    }

    private static bool Compare(object left, string op, object right)
    {
        if (left == null || right == null) return false;
        int c = left is byte[] lb && right is byte[] rb
            ? string.CompareOrdinal(Convert.ToHexString(lb).PadLeft(Math.Max(lb.Length, rb.Length) * 2, '0'), Convert.ToHexString(rb).PadLeft(Math.Max(lb.Length, rb.Length) * 2, '0'))
            : left is DateTime || right is DateTime
            ? Convert.ToDateTime(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(right, CultureInfo.InvariantCulture))
            : left is string || right is string
            ? string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            : Convert.ToDecimal(left).CompareTo(Convert.ToDecimal(right));
        return op switch { "=" => c == 0, "<>" => c != 0, ">" => c > 0, "<" => c < 0, ">=" => c >= 0, _ => c <= 0 };
    }

    internal static object Value(string text, Dictionary<string, object> p)
    {
        if (text.StartsWith('@')) return p.TryGetValue(text, out var v) ? v : throw new SqlError($"Must declare the scalar variable \"{text}\".");
        if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
        if (text.StartsWith("N'") || text.StartsWith('\'')) return text[(text.IndexOf('\'') + 1)..^1].Replace("''", "'");
        if (int.TryParse(text, out var i)) return i;
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d;
        throw new SqlError("Stand-in SQL Server does not support this value: " + text);
    }

    internal static List<string> SplitTopLevel(string text)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '\'') quoted = !quoted;
            else if (!quoted && text[i] == '(') depth++;
            else if (!quoted && text[i] == ')') depth--;
            else if (!quoted && depth == 0 && text[i] == ',') { parts.Add(text[start..i]); start = i + 1; }
        }
        parts.Add(text[start..]);
        return parts;
    }
}
