/*
 * Site-id sync column: a smallint whose default is the {1} placeholder, which
 * SyncTable.GetUpdateCommand fills with the site id.
 */
using Sync.Model.DbObjects;

namespace Sync.Model.SyncObjects
{
    public class SIDColumn : SyncColumn
    {
        public const string DEFAULT_COLUMN_NAME = "SyncSID";

        public SIDColumn(DbTable table) 
            : base(table, "SID", DEFAULT_COLUMN_NAME, "smallint", "not null default {1}")
        {
        }

        public SIDColumn(DbTable table, string columnName)
            : base(table, "SID", columnName, "smallint", "not null default {1}")
        {
        }
    }
}
