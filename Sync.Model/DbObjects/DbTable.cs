using System;
using System.Collections.Generic;
using System.Linq;

namespace Sync.Model.DbObjects
{
    public class DbTable
    {
        private readonly string source;

        public DbTable(int id, string schema, string name, string source = "", bool isUpload = false)
        {
            Id = id;
            Schema = schema;
            Name = name;
            IsView = isUpload && !string.IsNullOrEmpty(source);
            this.source = source;

            ReferencedTables = new();
            Columns = new();
            Indexes = new();
        }

        public List<DbColumn> Columns { get; }
        public List<string> Indexes { get; }

        public DbColumn? FindColumn(string name) => Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The unique id of the table in the database.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The schema.
        /// </summary>
        public string Schema { get; }

        /// <summary>
        /// The name of the table. 
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Complete name with schema qualification
        /// </summary>
        public string FullName => GetName(Schema, Name);

        private static string GetName(string schema, string name) => string.IsNullOrEmpty(schema) || schema.ToLower() == "dbo" ? name : $"{schema}.{name}";

        /// <summary>
        /// Usually the same as FullName
        /// </summary>
        public string SourceName => IsView ? $"{GetName(Schema, source)} as {Name}" : FullName;

        /// <summary>
        /// The view name for syncing uploads back to the database
        /// </summary>
        public string ViewName => IsView ? GetName(Schema, source) : string.Empty;

        public override string ToString() => FullName;

        /// <summary>
        /// Level of table with respect to references, 1: no table references, etc.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Level of table with respect to references, 1: no table references, etc.
        /// </summary>
        public void SetLevel(int value) => Level = value;

        /// <summary>
        /// The identity column in the table
        /// </summary>
        public DbColumn? IdentityColumn { get; set; }

        /// <summary>
        /// Is this table a view or target for sync upload
        /// </summary>
        public bool IsView { get; }

        /// <summary>
        /// Foreign keys on table to reference tables
        /// </summary>
        public List<DbTable> ReferencedTables { get; }
    }
}
