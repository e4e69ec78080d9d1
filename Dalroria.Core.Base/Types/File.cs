/*
 * A file given by its name, folder and date, with a delegate that loads its bytes when called.
 */
namespace Dalroria.Core.Base.Types
{
    public class File
    {
        public File()
        {
        }

        public File(string fullPath)
        {
            Name = System.IO.Path.GetFileName(fullPath);
            // A bare file name gives a null directory, which is stored as empty so that FullPath
            // returns just the name.
            Path = System.IO.Path.GetDirectoryName(fullPath) ?? string.Empty;
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public DateTime Date { get; set; }

        public Func<Task<byte[]>> GetData { get; set; }

        public string Extension => System.IO.Path.GetExtension(Name) ?? string.Empty;

        public string FullPath => string.IsNullOrEmpty(Path) ? Name : System.IO.Path.Combine(Path, Name);

        public override string ToString() => FullPath;
    }
}
