/*
 * Result of comparing a model column with a database column.
 */
namespace Sync.Model.SyncObjects
{
    public enum ColumnStatus
    {
        Ok,
        Missing,
        TypeConflict
    }
}
