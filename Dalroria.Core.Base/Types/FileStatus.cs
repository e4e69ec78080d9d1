/*
 * States of a file as it is compared and processed during an update.
 */
namespace Dalroria.Core.Base.Types
{
    public enum FileStatus
    {
        Local,
        New,
        Download,
        Update,
        Updated,
        Deleted,
        Kept
    }
}
