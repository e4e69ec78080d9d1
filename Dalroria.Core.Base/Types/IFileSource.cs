/*
 * Lists files, optionally filtered by a file mask.
 */
namespace Dalroria.Core.Base.Types
{
    public interface IFileSource
    {
        IEnumerable<File> GetFiles(string fileMask = "");
    }
}
