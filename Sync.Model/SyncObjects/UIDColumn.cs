/*
 * Row-identity sync column: a uniqueidentifier added with a newid() default, so existing rows get
 * values; SyncTable matches and indexes rows on it.
 */
using Sync.Model.DbObjects;

namespace Sync.Model.SyncObjects
{
    public class UIDColumn: SyncColumn
    {
        public const string DEFAULT_COLUMN_NAME = "SyncUID";

        public UIDColumn(DbTable table)
            :base(table, "UID", DEFAULT_COLUMN_NAME, "uniqueidentifier", "not null default newid()")
        {
        }

        public UIDColumn(DbTable table, string columnName)
            : base(table, "UID", columnName, "uniqueidentifier", "not null default newid()")
        {
        }
    }
}
