/*
 * Holds the loaded tables keyed by an int id; FindTable returns the first table whose schema and
 * name both match exactly and case-sensitively, or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sync.Model.DbObjects
{
    public class Database
    {
        public Database(Dictionary<int, DbTable> tables)
        {
            Tables = tables;
        }
        public Dictionary<int, DbTable> Tables { get; private set; }

        public DbTable FindTable(string schema, string name)
        {
            return Tables.Values.FirstOrDefault(t => t.Schema == schema && t.Name == name);
        }
    }
}
