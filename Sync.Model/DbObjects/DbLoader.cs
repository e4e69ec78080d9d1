/*
 * Reads SQL Server catalog views into DbTable and DbColumn objects for the sync model. A full load
 * lists all user tables keyed by object_id, links each table to the tables its foreign keys
 * reference, ranks tables by reference depth, and then attaches columns. LoadTable builds one
 * table, or an upload view, for a ModelTable, including its index names. ReloadTable refreshes
 * only the column list of a table that was already loaded. Each query opens its own connection
 * through the shared DbAdapter and reads with a forward-only reader.
 */
using Microsoft.Data.SqlClient;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Sql.Client;
using Sync.Model.MappingObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sync.Model.DbObjects
{
    public class DbLoader
    {
        /// <summary>
        /// Supplies every command; nothing else is held between calls, so one loader can run
        /// several loads.
        /// </summary>
        private readonly DbAdapter dbAdapter;

        public static Database LoadDatabase(DbAdapter dbAdapter)
        {
            DbLoader loader = new(dbAdapter);
            return new(loader.GetTables());
        }

        public static void ReloadTable(DbAdapter dbAdapter, DbTable table)
        {
            DbLoader loader = new(dbAdapter);
            loader.ReloadTable(table);
        }

        public DbLoader(DbAdapter dbAdapter)
        {
            this.dbAdapter = dbAdapter;
        }

        private Dictionary<int, DbTable> GetTables()
        {
            // The dictionary key is the object_id, which the foreign-key and column queries use to
            // find tables again.
            Dictionary<int, DbTable> tables = dbAdapter.CreateCommand("SELECT T.object_id Id,S.name [Schema], T.name [Table] FROM sys.tables T INNER JOIN sys.schemas S ON T.schema_id = S.schema_id WHERE t.type='U'")
                .ExecuteList<DbTable>((r) => new DbTable(r.GetInt32(0), r.GetString(1), r.GetString(2)))
                .ToDictionary(t => t.Id, t => t);

            // References must be loaded before CalculateLevels, because levels are derived from
            // them; columns do not depend on either step.
            LoadReferences(tables);
            CalculateLevels(tables);
            LoadColumns(tables);
            return tables;
        }

        private void LoadReferences(Dictionary<int, DbTable> tables)
        {
            DbCommand cmd = dbAdapter.CreateCommand("select parent_object_id,referenced_object_id from sys.foreign_keys where type='F'");
            using (cmd.OpenConnection())
            {
                using (SqlDataReader rdr = cmd.Command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        DbTable parent = tables[rdr.GetInt32(0)];
                        DbTable reference = tables[rdr.GetInt32(1)];
                        // Several foreign keys between the same pair of tables add the referenced
                        // table only once.
                        if (!parent.ReferencedTables.Contains(reference))
                        {
                            parent.ReferencedTables.Add(reference);
                        }
                    }
                    rdr.Close();
                }
            }
        }

        private void CalculateLevels(Dictionary<int, DbTable> tables)
        {
            // Each pass gives the current level to every unleveled table whose references all have
            // a lower level. For example, A has no references, B references A, and C references A
            // and B: pass 1 gives A level 1, pass 2 gives B level 2, and pass 3 gives C level 3.
            // Pass 4 assigns nothing and ends the loop.
            int level = 1;
            int maxLevel = tables.Count;
            int assigned;
            do
            {
                assigned = 0;
                foreach (DbTable table in tables.Values)
                {
                    if (IsOnLevel(level, table))
                    {
                        table.SetLevel(level);
                        assigned++;
                    }
                }
                level++;
            } while (assigned > 0 && level <= maxLevel);
        }

        private static bool IsOnLevel(int level, DbTable table)
        {
            // A table that already has a level is never moved.
            if (table.Level > 0)
            {
                return false;
            }
            if (level == 1)
            {
                return table.Level == 0 && table.ReferencedTables.Count == 0;
            }
            // The ">= level" check rejects references that were given the current level earlier in
            // the same pass, so such tables wait for the next level.
            return !table.ReferencedTables.Exists(t => t.Level == 0 || (t.Level >= level));
        }

        /// <summary>
        /// The column order must match the ordinals read by CreateColumn. The left join to
        /// primary-key index columns leaves key_ordinal NULL for columns outside the key.
        /// </summary>
        private const string SQL_SELECT = @"SELECT 
                    Tab.object_id, Col.name, TP.name, Col.is_identity, Col.is_computed, Col.max_length, Col.precision, Col.scale, Pk.key_ordinal
                FROM 
                    sys.tables Tab
                    INNER JOIN sys.columns Col on Tab.object_id=Col.object_id
                    INNER JOIN sys.types Tp ON Col.user_type_id = Tp.user_type_id
                    LEFT OUTER JOIN 
                        (
                        SELECT
                            c.column_id,c.object_id, c.key_ordinal
                        FROM
                            sys.indexes i
                            INNER JOIN sys.index_columns c ON c.index_id = i.index_id and c.object_id = i.object_id
                        WHERE
                            i.is_primary_key=1
                        ) Pk on Pk.object_id=Tab.object_id and Pk.column_id = Col.column_id";

        private void LoadColumns(Dictionary<int, DbTable> tables)
        {
            // Sorting by table name and column_id adds each table's columns in declaration order.
            DbCommand cmd = dbAdapter.CreateCommand(SQL_SELECT + " order by Tab.Name, Col.column_id");
            using (cmd.OpenConnection())
            {
                using (SqlDataReader rdr = cmd.Command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        int id = rdr.GetInt32(0);
                        // Rows for object ids that were not in the table list are skipped rather
                        // than throwing.
                        if (tables.ContainsKey(id))
                        {
                            DbColumn column = CreateColumn(rdr);
                            tables[id].Columns.Add(column);
                            // When several rows report an identity, the last one wins; SQL Server
                            // permits only one per table.
                            if (column.IsIdentity)
                            {
                                tables[id].IdentityColumn = column;
                            }
                        }
                    }
                    rdr.Close();
                }
            }
        }

        private void LoadIndexes(DbTable table)
        {
            DbCommand cmd = dbAdapter.CreateCommand($"select name from sys.indexes where object_id={table.Id}");
            using (cmd.OpenConnection())
            {
                using (SqlDataReader rdr = cmd.Command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Heaps appear in sys.indexes with a NULL name, so those rows are ignored.
                        if (!rdr.IsDBNull(0))
                        {
                            table.Indexes.Add(rdr.GetString(0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same columns as SQL_SELECT, but filtered by schema and name through parameters.
        /// </summary>
        private const string SQL_LOAD_TABLE = @"
            SELECT 
                Tab.object_id, Col.name, TP.name, Col.is_identity, Col.is_computed, Col.max_length, Col.precision, Col.scale, Pk.key_ordinal
            FROM 
                sys.tables Tab
                INNER JOIN sys.schemas Sch on Sch.schema_id = Tab.schema_id 
                INNER JOIN sys.columns Col on Tab.object_id=Col.object_id
                INNER JOIN sys.types Tp ON Col.user_type_id = Tp.user_type_id
                LEFT OUTER JOIN 
                    (
                    SELECT
                        c.column_id,c.object_id, c.key_ordinal
                    FROM
                        sys.indexes i
                        INNER JOIN sys.index_columns c ON c.index_id = i.index_id and c.object_id = i.object_id
                    WHERE
                        i.is_primary_key=1
                    ) Pk on Pk.object_id=Tab.object_id and Pk.column_id = Col.column_id
            WHERE
                Tab.Name=@Name and Sch.name=@Schema
            ORDER BY
                Col.column_id
            ";

        /// <summary>
        /// Views have no primary key, so key_ordinal is NULL and no column is marked as a primary
        /// key.
        /// </summary>
        private const string SQL_LOAD_VIEW = @"
            SELECT 
                Tab.object_id, Col.name, TP.name, Col.is_identity, Col.is_computed, Col.max_length, Col.precision, Col.scale, NULL as key_ordinal
            FROM 
                sys.views Tab
                INNER JOIN sys.schemas Sch on Sch.schema_id = Tab.schema_id 
                INNER JOIN sys.columns Col on Tab.object_id=Col.object_id
                INNER JOIN sys.types Tp ON Col.user_type_id = Tp.user_type_id
            WHERE
                Tab.Name=@Name and Sch.name=@Schema
            ORDER BY
                Col.column_id
            ";

        public DbTable LoadTable(ModelTable model, bool isUpload)
        {
            string viewName =  model.SourceView;
            // The view is used only for uploads, and only when the model names a source view.
            // Otherwise the table itself is queried.
            bool isView = isUpload && viewName.HasValue();

            DbCommand cmd = dbAdapter.CreateCommand(isView ? SQL_LOAD_VIEW : SQL_LOAD_TABLE)
                .AddParameter("@Schema", model.Schema)
                .AddParameter("@Name", isView ? viewName : model.Name);

            DbTable table;
            using (cmd.OpenConnection())
            {
                using (SqlDataReader rdr = cmd.Command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // The first row already supplies the object_id, so the do-while adds that
                        // row as a column before it reads further. The table keeps the model's
                        // name even when its columns come from the view.
                        table = new(rdr.GetInt32(0), model.Schema, model.Name, model.SourceView, isUpload);
                        do
                        {
                            DbColumn column = CreateColumn(rdr);
                            table.Columns.Add(column);
                            if (column.IsIdentity)
                            {
                                table.IdentityColumn = column;
                            }
                        } while (rdr.Read());
                    }
                    else
                    {
                        // Zero rows means the object does not exist under that schema and name, or
                        // has no columns, and the load fails.
                        throw new Exception((isView ? "View" : "Table") + " " + model.Schema + "." + (isView ? viewName : model.Name) + " not found.");
                    }
                    rdr.Close();
                }
            }
            // Indexes are loaded only here. A full LoadDatabase leaves Indexes empty.
            LoadIndexes(table);
            return table;
        }

        private void ReloadTable(DbTable? table)
        {
            // A null table is a no-op.
            if (table is null)
            {
                return;
            }
            // Old columns and identity are cleared before the re-read so that dropped columns do
            // not remain. Indexes, references and Level are left untouched.
            table.Columns.Clear();
            table.IdentityColumn = null;
            // The id is formatted with the invariant culture so the number written into the SQL
            // text does not depend on the current culture.
            DbCommand cmd = dbAdapter.CreateCommand(SQL_SELECT + $" where Tab.object_id={table.Id.ToString(CultureInfo.InvariantCulture)} order by Col.column_id");
            using (cmd.OpenConnection())
            {
                using (SqlDataReader rdr = cmd.Command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        DbColumn column = CreateColumn(rdr);
                        table.Columns.Add(column);
                        if (column.IsIdentity)
                        {
                            table.IdentityColumn = column;
                        }
                    }
                    rdr.Close();
                }
            }
        }

        /// <summary>
        /// Reads one row in the SQL_SELECT column layout. max_length is smallint and counts bytes,
        /// with -1 for max types. precision and scale are tinyint, and the flags are bit columns.
        /// IsPrimaryKey depends only on whether key_ordinal is NULL.
        /// </summary>
        private static DbColumn CreateColumn(System.Data.IDataReader rdr) => new()
        {
            Name = rdr.GetString(1),
            Type = rdr.GetString(2),
            IsIdentity = rdr.GetBoolean(3),
            IsComputed = rdr.GetBoolean(4),
            MaxLength = rdr.GetInt16(5),
            Precision = rdr.GetByte(6),
            Scale = rdr.GetByte(7),
            IsPrimaryKey = !rdr.IsDBNull(8)
        };
    }
}
