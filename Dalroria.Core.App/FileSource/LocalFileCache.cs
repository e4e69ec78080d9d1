/*
 * Caches loaded bytes as ".tmp" files in a folder, which is created on construction. GetData
 * returns the cached file when it exists; otherwise it runs the loader and writes the result to
 * the cache before returning it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dalroria.Core.App.FileSource
{
    public class LocalFileCache
    {
        private readonly string cacheFolder;

        public LocalFileCache(string cacheFolder)
        {
            if (string.IsNullOrEmpty(cacheFolder)) { throw new ArgumentNullException(nameof(cacheFolder)); }

            this.cacheFolder = cacheFolder;

            if (!Directory.Exists(cacheFolder)) { Directory.CreateDirectory(cacheFolder); }
        }

        public async Task<byte[]> GetData(string uid, Func<Task<byte[]>> load)
        {
            // Only the text after the first '/' forms the cache name, so "abc/def" is stored as
            // "def.tmp".
            var i = uid.IndexOf('/');
            if (i >= 0) { uid = uid.Substring(i + 1); }

            var tmpFile = Path.Combine(cacheFolder, uid + ".tmp");

            // Rejects a uid whose combined path resolves outside the cache folder, such as one
            // containing "..\", by checking the path relative to the folder.
            var relative = Path.GetRelativePath(Path.GetFullPath(cacheFolder), Path.GetFullPath(tmpFile));
            if (Path.IsPathRooted(relative) || relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar))
            {
                throw new IOException($"Cache file {uid} is outside the cache folder.");
            }

            if (File.Exists(tmpFile)) { return await File.ReadAllBytesAsync(tmpFile); }

            var data = await load();
            await File.WriteAllBytesAsync(tmpFile, data);

            return data;
        }
    }
}
