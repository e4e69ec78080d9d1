/*
 * Base for the three sync columns. Each holds a name, an expected SQL type and the tail of its ADD
 * clause, and checks them against a DbTable to set Status. The error text and the ALTER TABLE
 * fragment both follow from Status.
 */
using Sync.Model.DbObjects;

namespace Sync.Model.SyncObjects
{
    public abstract class SyncColumn
    {
        readonly string code;

        protected SyncColumn(DbTable table, string code, string name, string type, string sql)
        {
            this.code = code;
            Name = name;
            Type = type;
            SqlStatement = sql;
            // Status is computed against the given table at construction, so a new instance is
            // already checked.
            RefreshStatus(table);
        }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public string SqlStatement { get; private set; }
        public ColumnStatus Status { get; private set; }

        public string GetError()
        {
            switch (Status)
            {
                case ColumnStatus.Missing:
                    return $"Missing {code} column {Name}";
                case ColumnStatus.TypeConflict:
                    return $"TypeConflict in {code} column {Name}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A column that exists but whose type differs, by exact case-sensitive comparison, is a
        /// TypeConflict rather than Missing.
        /// </summary>
        public void RefreshStatus(DbTable dbTable)
        {
            var col = dbTable.FindColumn(Name);
            if (col == null)
            {
                Status = ColumnStatus.Missing;
                return;
            }

            if (col.Type == Type)
            {
                Status = ColumnStatus.Ok;
                return;
            }

            Status = ColumnStatus.TypeConflict;
        }

        public override string ToString()
        {
            return Status.ToString();
        }

        /// <summary>
        /// Only a missing column produces a fragment, such as "SyncUID uniqueidentifier not null
        /// default newid()"; a type conflict is reported by GetError alone.
        /// </summary>
        public string GetAlterTablePart()
        {
            if (Status == ColumnStatus.Missing)
            {
                return $"{Name} {Type} {SqlStatement}";
            }

            return string.Empty;
        }
    }
}
