/*
 * Presents the non-empty entries of a zip archive as File objects. Each entry's bytes are read on
 * a background task only when GetData is called. A leading root folder can be removed from entry
 * paths. The archive must stay open for as long as the returned files' data may be read.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App.FileSource
{
    public class ZipFileSource : IFileSource
    {
        private readonly ZipArchive archive;
        private readonly string root = "";

        public ZipFileSource(ZipArchive archive, bool removeRootFolder = true)
        {
            this.archive = archive;

            if (removeRootFolder)
            {
                // The first entry counts as a root folder only when its length is zero, as
                // directory entries are. Its FullName, such as "app/", then becomes the prefix cut
                // from paths. With removeRootFolder set, an archive with no entries throws here.
                if (archive.Entries[0].Length == 0)
                {
                    root = archive.Entries[0].FullName;
                }
            }
        }

        public ZipFileSource(byte[] data, bool removeRootFolder = true) : this(new ZipArchive(new MemoryStream(data)), removeRootFolder)
        {
        }

        public IEnumerable<File> GetFiles(string fileMask = "")
        {
            foreach (var entry in archive.Entries)
            {
                // Zero-length entries, including directories, are skipped.
                if (entry.Length > 0)
                {
                    var file = new File(GetPath(entry.FullName));

                    if (fileMask.IsNullOrEmpty() || file.Name.IsMatch(fileMask))
                    {
                        file.Date = entry.LastWriteTime.DateTime;
                        file.GetData = () => System.Threading.Tasks.Task.Run(() => Extract(entry));

                        yield return file;
                    }
                }
            }
        }

        private string GetPath(string path)
        {
            // Example: root "app/" turns "app/bin/a.dll" into "bin/a.dll"; the match ignores case.
            if (path.StartsWith(root, System.StringComparison.OrdinalIgnoreCase))
            {
                return path.Substring(root.Length);
            }
            return path;
        }

        private byte[] Extract(ZipArchiveEntry entry)
        {
            var stream = new MemoryStream();
            using (var entryStream = entry.Open())
            {
                entryStream.CopyTo(stream);
            }

            return stream.ToArray();
        }
    }
}
