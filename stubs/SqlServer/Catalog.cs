// The SQL Server stand-in's schema: CREATE/ALTER TABLE, views, indexes, rowversion stamps and the
// catalog queries (sys.tables, sys.columns, sys.indexes, sys.foreign_keys, sys.views) of DbLoader.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public partial class Engine
{
    private const string Name = @"(?:\[?(\w+)\]?\.)?\[?(\w+)\]?";

    /// <summary>
    /// A new row with identity, defaults and the rowversion stamp filled in.
    /// </summary>
    private static object[] NewRow(Database db, Table table)
    {
        var row = new object[table.Columns.Count];
        for (var i = 0; i < row.Length; i++)
        {
            var c = table.Columns[i];
            if (c.Identity) db.LastIdentity = (int)(row[i] = table.NextIdentity++);
            else if (c.Default != null) row[i] = Coerce(c, Default(c.Default));
        }
        Stamp(db, table, [row]);
        return row;
    }

    private static object Default(string text) => Regex.IsMatch(text, @"^\(?newid\(\)\)?$", RegexOptions.IgnoreCase) ? Guid.NewGuid() : Value(text.Trim('(', ')'), null);

    private static void Stamp(Database db, Table table, IEnumerable<object[]> rows)
    {
        var i = table.Columns.FindIndex(c => c.Type is "timestamp" or "rowversion");
        if (i < 0) return;
        foreach (var row in rows) row[i] = db.NextRowVersion();
    }

    private static TableColumn ParseColumn(string definition)
    {
        var m = Regex.Match(definition.Trim(), @"^\[?(@?\w+)\]?\s+(?:AS\s+(\(.*\))|(\w+)(?:\s*\(\s*(max|\d+)\s*(?:,\s*(\d+))?\s*\))?(.*))$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!m.Success) throw new SqlError("Stand-in SQL Server does not support this column definition: " + definition);
        // This stub always types a computed column as int, whatever its expression. SQL Server
        // derives the column type from the expression.
        if (m.Groups[2].Success) return new TableColumn { Name = m.Groups[1].Value, Type = "int", Computed = true, Source = m.Groups[2].Value };
        var type = m.Groups[3].Value.ToLowerInvariant();
        var size = m.Groups[4].Value;
        var rest = m.Groups[6].Value;
        var column = new TableColumn
        {
            Name = m.Groups[1].Value,
            Type = type == "rowversion" ? "timestamp" : type,
            Identity = Regex.IsMatch(rest, @"\bidentity\b", RegexOptions.IgnoreCase),
            Length = size.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : size.Length > 0 ? int.Parse(size) : type is "nvarchar" or "varchar" or "varbinary" or "char" or "nchar" or "binary" ? 1 : 0,
            Precision = type is "decimal" or "numeric" ? (size.Length > 0 ? int.Parse(size) : 18) : 0,
            Scale = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0
        };
        // This stub recognizes only newid(), integer and quoted-string defaults and drops any
        // other default, such as a function call. SQL Server accepts any constant expression here.
        var d = Regex.Match(rest, @"\bdefault\s+(\(?newid\(\)\)?|\(?-?\d+\)?|'[^']*')", RegexOptions.IgnoreCase);
        if (d.Success) column.Default = d.Groups[1].Value;
        return column;
    }

    private static Result Catalog(Database db, string sql, Dictionary<string, object> p)
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        Match m;

        if ((m = Regex.Match(sql, $@"^CREATE TABLE {Name} ?\((.*)\)$", options)).Success)
        {
            var table = new Table { Id = db.NextId++, Schema = m.Groups[1].Success ? m.Groups[1].Value : "dbo", Name = m.Groups[2].Value };
            if (Find(db, table.Schema, table.Name) != null) throw new SqlError($"There is already an object named '{table.Name}' in the database.");
            foreach (var definition in SplitTopLevel(m.Groups[3].Value).Select(d => d.Trim()))
            {
                Match c;
                if ((c = Regex.Match(definition, @"PRIMARY KEY(?: \w+)? ?\((.*?)\)", options)).Success && Regex.IsMatch(definition, "^(CONSTRAINT|PRIMARY)", options))
                {
                    table.PrimaryKey.AddRange(c.Groups[1].Value.Split(',').Select(x => Regex.Replace(x.Trim(), @"\s+(ASC|DESC)$", "", options).Trim('[', ']')));
                    table.Indexes.Add(Regex.Match(definition, @"^CONSTRAINT \[?(\w+)", options) is { Success: true } n ? n.Groups[1].Value : "PK_" + table.Name);
                    continue;
                }
                if ((c = Regex.Match(definition, $@"FOREIGN KEY ?\(.*?\) ?REFERENCES {Name}", options)).Success)
                {
                    table.References.Add(Get(db, c.Groups[1].Value, c.Groups[2].Value).Id);
                    continue;
                }
                var column = ParseColumn(definition);
                table.Columns.Add(column);
                // An inline PRIMARY KEY gets the index name PK_ plus the table name. SQL Server
                // generates the name with a hashed suffix instead.
                if (Regex.IsMatch(definition, @"\bPRIMARY KEY\b", options)) { table.PrimaryKey.Add(column.Name); table.Indexes.Add("PK_" + table.Name); }
                if ((c = Regex.Match(definition, $@"\bREFERENCES {Name}", options)).Success) table.References.Add(Get(db, c.Groups[1].Value, c.Groups[2].Value).Id);
            }
            db.Tables.Add(table);
            return new Result();
        }

        if ((m = Regex.Match(sql, $@"^CREATE PROC(?:EDURE)? {Name} ?(.*?) AS (.+)$", options)).Success)
        {
            var procedure = new StoredProcedure { Schema = m.Groups[1].Success ? m.Groups[1].Value : "dbo", Name = m.Groups[2].Value, Body = m.Groups[4].Value };
            foreach (var definition in SplitTopLevel(m.Groups[3].Value.Trim().Trim('(', ')')).Where(d => d.Trim().Length > 0))
            {
                var parameter = ParseColumn(Regex.Replace(definition, @"\s+(OUTPUT|OUT)\b", "", options).Replace("=", " default "));
                procedure.Parameters.Add(parameter);
                if (Regex.IsMatch(definition, @"\b(OUTPUT|OUT)\b", options)) procedure.Outputs.Add(parameter.Name);
            }
            db.Procedures.Add(procedure);
            return new Result();
        }

        // This stub accepts only a view of the form SELECT list FROM one table. Joins, WHERE and
        // other clauses do not match, whereas SQL Server accepts them.
        if ((m = Regex.Match(sql, $@"^CREATE VIEW {Name} AS SELECT (.+) FROM {Name}$", options)).Success)
        {
            var source = Get(db, m.Groups[4].Value, m.Groups[5].Value);
            var view = new Table { Id = db.NextId++, Schema = m.Groups[1].Success ? m.Groups[1].Value : "dbo", Name = m.Groups[2].Value, ViewOf = source, SelectList = m.Groups[3].Value };
            RefreshView(view);
            db.Views.Add(view);
            return new Result();
        }

        if ((m = Regex.Match(sql, $@"^(?:EXEC )?sp_refreshview '?{Name}'?$", options)).Success)
        {
            // The view is found by its name alone, and the schema in the statement is ignored,
            // unlike SQL Server.
            RefreshView(db.Views.FirstOrDefault(v => v.Name.Equals(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) ?? throw new SqlError($"Invalid object name '{m.Groups[2].Value}'."));
            return new Result();
        }

        if ((m = Regex.Match(sql, $@"^ALTER TABLE {Name} ADD (.+)$", options)).Success)
        {
            var table = Get(db, m.Groups[1].Value, m.Groups[2].Value);
            foreach (var definition in SplitTopLevel(m.Groups[3].Value))
            {
                var column = ParseColumn(definition);
                if (table.Columns.Any(c => c.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase))) throw new SqlError($"Column names in each table must be unique. Column name '{column.Name}' is specified more than once.");
                table.Columns.Add(column);
                for (var i = 0; i < table.Rows.Count; i++)
                {
                    // In this stub, existing rows get the new column's default. SQL Server leaves
                    // a nullable column NULL in existing rows unless WITH VALUES is given.
                    table.Rows[i] = [.. table.Rows[i], column.Default != null ? Default(column.Default) : null];
                }
            }
            Stamp(db, table, table.Rows);
            return new Result();
        }

        if ((m = Regex.Match(sql, $@"^CREATE (?:UNIQUE )?(?:NONCLUSTERED |CLUSTERED )?INDEX \[?(\w+)\]? ON {Name} ?\((.+)\)$", options)).Success)
        {
            var table = Get(db, m.Groups[2].Value, m.Groups[3].Value);
            if (table.Indexes.Contains(m.Groups[1].Value, StringComparer.OrdinalIgnoreCase)) throw new SqlError($"The index '{m.Groups[1].Value}' already exists.");
            // Only the index name is kept. The stub records none of its columns, uniqueness or
            // clustering.
            table.Indexes.Add(m.Groups[1].Value);
            return new Result();
        }

        // This stub answers the catalog queries only when the text matches exactly, and any other
        // wording falls through to null. SQL Server runs any valid query against these views.
        if (Regex.IsMatch(sql, @"^SELECT T\.object_id Id,S\.name \[Schema\], T\.name \[Table\] FROM sys\.tables T INNER JOIN sys\.schemas S ON T\.schema_id = S\.schema_id WHERE t\.type='U'$", options))
        {
            var result = new Result();
            result.Columns.AddRange([new Column("Id", "int"), new Column("Schema", "nvarchar"), new Column("Table", "nvarchar")]);
            foreach (var t in db.Tables) result.Rows.Add([t.Id, t.Schema, t.Name]);
            return result;
        }

        if (Regex.IsMatch(sql, @"^select parent_object_id,referenced_object_id from sys\.foreign_keys where type='F'$", options))
        {
            var result = new Result();
            result.Columns.AddRange([new Column("parent_object_id", "int"), new Column("referenced_object_id", "int")]);
            foreach (var t in db.Tables)
                foreach (var r in t.References) result.Rows.Add([t.Id, r]);
            return result;
        }

        if ((m = Regex.Match(sql, @"^select name from sys\.indexes where object_id=(\d+)$", options)).Success)
        {
            var result = new Result();
            result.Columns.Add(new Column("name", "nvarchar"));
            var table = db.Tables.Concat(db.Views).FirstOrDefault(t => t.Id == int.Parse(m.Groups[1].Value));
            if (table != null)
            {
                if (table.PrimaryKey.Count == 0 && table.ViewOf == null) result.Rows.Add([null]);
                foreach (var index in table.Indexes) result.Rows.Add([index]);
            }
            return result;
        }

        if (Regex.IsMatch(sql, @"^SELECT Tab\.object_id, Col\.name, TP\.name, Col\.is_identity, Col\.is_computed, Col\.max_length, Col\.precision, Col\.scale, (Pk\.key_ordinal|NULL as key_ordinal) FROM ", options))
        {
            var view = Regex.IsMatch(sql, @"FROM sys\.views Tab", options);
            IEnumerable<Table> tables = view ? db.Views : db.Tables;
            if ((m = Regex.Match(sql, @"WHERE Tab\.Name=@Name and Sch\.name=@Schema", options)).Success)
                tables = tables.Where(t => t.Name.Equals((string)p["@Name"], StringComparison.OrdinalIgnoreCase) && t.Schema.Equals((string)p["@Schema"], StringComparison.OrdinalIgnoreCase));
            if ((m = Regex.Match(sql, @"where Tab\.object_id=(\d+)", options)).Success)
                tables = tables.Where(t => t.Id == int.Parse(m.Groups[1].Value));
            if (Regex.IsMatch(sql, @"order by Tab\.Name,", options))
                tables = tables.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase);

            var result = new Result();
            result.Columns.AddRange([new Column("object_id", "int"), new Column("name", "nvarchar"), new Column("type", "nvarchar"), new Column("is_identity", "bit"), new Column("is_computed", "bit"),
                new Column("max_length", "smallint"), new Column("precision", "tinyint"), new Column("scale", "tinyint"), new Column("key_ordinal", "tinyint")]);
            foreach (var t in tables)
                foreach (var c in t.Columns)
                {
                    var key = t.PrimaryKey.FindIndex(k => k.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
                    result.Rows.Add([t.Id, c.Name, c.Type, c.Identity, c.Computed, c.MaxLength, c.TypePrecision, c.TypeScale, key >= 0 ? key + 1 : null]);
                }
            return result;
        }

        return null;
    }

    private static readonly Dictionary<string, short> ManagedTypes = new()
    {
        ["bigint"] = 0, ["binary"] = 1, ["bit"] = 2, ["char"] = 3, ["datetime"] = 4, ["decimal"] = 5, ["numeric"] = 5, ["float"] = 6, ["int"] = 8, ["money"] = 9,
        ["nchar"] = 10, ["nvarchar"] = 12, ["real"] = 13, ["uniqueidentifier"] = 14, ["smallint"] = 16, ["timestamp"] = 19, ["tinyint"] = 20, ["varbinary"] = 21,
        ["varchar"] = 22, ["xml"] = 25, ["date"] = 31, ["datetime2"] = 33
    };

    /// <summary>
    /// The rows of sys.sp_procedure_params_100_managed, which SqlCommandBuilder.DeriveParameters reads:
    /// the return value first, then the parameters in order.
    /// </summary>
    private static Result ProcedureParameters(Database db, string name, string schema)
    {
        var procedure = db.Procedures.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && (schema == null || x.Schema.Equals(schema, StringComparison.OrdinalIgnoreCase)))
            ?? throw new SqlError($"Could not find stored procedure '{name}'.");
        var result = new Result();
        foreach (var (column, type) in new[] { ("PARAMETER_NAME", "nvarchar"), ("PARAMETER_TYPE", "smallint"), ("MANAGED_DATA_TYPE", "smallint"), ("CHARACTER_MAXIMUM_LENGTH", "int"), ("NUMERIC_PRECISION", "smallint"),
            ("NUMERIC_SCALE", "smallint"), ("TYPE_NAME", "nvarchar"), ("XML_CATALOGNAME", "nvarchar"), ("XML_SCHEMANAME", "nvarchar"), ("XML_SCHEMACOLLECTIONNAME", "nvarchar"), ("SS_DATETIME_PRECISION", "smallint") })
        {
            result.Columns.Add(new Column(column, type));
        }
        result.Rows.Add(["@RETURN_VALUE", (short)4, (short)8, null, (short)10, (short)0, "int", null, null, null, null]);
        foreach (var p in procedure.Parameters)
        {
            int? length = p.Type is "nvarchar" or "nchar" or "varchar" or "char" or "varbinary" or "binary" ? (p.Length < 0 ? 0 : p.Length) : null;
            result.Rows.Add([p.Name, (short)(procedure.Outputs.Contains(p.Name) ? 2 : 1), ManagedTypes.GetValueOrDefault(p.Type, (short)23), length, (short)p.TypePrecision, (short)p.TypeScale, p.Type, null, null, null, null]);
        }
        return result;
    }

    /// <summary>
    /// A view's columns follow its source table: the listed ones, renamed by "as", or all of them.
    /// </summary>
    private static void RefreshView(Table view)
    {
        var list = view.SelectList.Trim();
        view.Columns = list == "*"
            ? view.ViewOf.Columns.Select(c => Copy(c, c.Name)).ToList()
            : SplitTopLevel(list).Select(item =>
            {
                var parts = Regex.Split(item.Trim(), @"\s+as\s+", RegexOptions.IgnoreCase);
                return Copy(view.ViewOf.Columns[view.ViewOf.Ordinal(parts[0])], parts.Length > 1 ? parts[1].Trim('[', ']') : parts[0].Trim('[', ']'));
            }).ToList();
    }

    private static TableColumn Copy(TableColumn c, string name) =>
        new() { Name = name, Type = c.Type, Identity = c.Identity, Computed = c.Computed, Length = c.Length, Precision = c.Precision, Scale = c.Scale, Source = c.Name };
}
