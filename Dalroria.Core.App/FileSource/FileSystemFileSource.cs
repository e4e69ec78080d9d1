/*
 * Lists every file under a root directory and its subdirectories as File objects. Name and Path
 * are relative to that root, and the bytes are read from disk only when GetData is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App.FileSource
{
    public class FileSystemFileSource : IFileSource
    {
        public FileSystemFileSource(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IEnumerable<File> GetFiles(string fileMask = "")
        {
            // An empty or whitespace mask becomes "*.*", so the default call returns all files.
            if (fileMask.IsNullOrWhiteSpace()) { fileMask = "*.*"; }

            return System.IO.Directory.GetFiles(Path, fileMask, SearchOption.AllDirectories).Select(GetFile);
        }

        private File GetFile(string path)
        {
            // Example: root "C:\app" and "C:\app\bin\a.dll" give "bin\a.dll", so Name is "a.dll"
            // and Path is "bin". A file directly in the root gets an empty Path.
            var relativePath = System.IO.Path.GetRelativePath(Path, path);

            return new File()
            {
                Name = System.IO.Path.GetFileName(relativePath),
                Path = System.IO.Path.GetDirectoryName(relativePath),
                Date = System.IO.File.GetLastWriteTime(path),
                GetData = () => System.IO.File.ReadAllBytesAsync(path)
            };
        }
    }
}
