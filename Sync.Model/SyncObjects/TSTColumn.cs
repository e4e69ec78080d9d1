/*
 * Timestamp sync column, added as not null with no default; the one-argument constructor uses the
 * name SyncTST.
 */
using Sync.Model.DbObjects;

namespace Sync.Model.SyncObjects
{
    public class TSTColumn : SyncColumn
    {
        public const string DEFAULT_COLUMN_NAME = "SyncTST";

        public TSTColumn(DbTable table)
            : base(table, "TST", DEFAULT_COLUMN_NAME, "timestamp", "not null")
        {
        }

        public TSTColumn(DbTable table, string columnName)
            : base(table, "TST", columnName, "timestamp", "not null")
        {
        }
    }
}
