using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dalroria.Core.App.FileExtensions;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App
{
    /// <summary>
    /// Operations of the Updater on a source file and its copy under a root folder.
    /// </summary>
    public static class FileOperations
    {
        public static string AbsolutePath(this File file, string root)
        {
            var path = file.FullPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

            return Path.Combine(root ?? string.Empty, path);
        }

        public static bool Exists(this File file, string root) => System.IO.File.Exists(file.AbsolutePath(root));

        /// <summary>
        /// Update: missing under root, Download: the source is newer, New: the local copy is newer, Local: the same
        /// (the Updater keeps a file under a Keep mask unless its status is Update).
        /// </summary>
        public static FileStatus GetStatus(this File file, string root)
        {
            if (!file.Exists(root)) { return FileStatus.Update; }

            var seconds = (file.Date - System.IO.File.GetLastWriteTime(file.AbsolutePath(root))).TotalSeconds;

            if (Math.Abs(seconds) < 2) { return FileStatus.Local; }

            return seconds > 0 ? FileStatus.Download : FileStatus.New;
        }

        /// <summary>
        /// A file under a folder named x86 or x64 belongs to that platform only.
        /// </summary>
        public static bool IsSupportedPlatform(this File file, Platform platform)
        {
            if (platform == Platform.Any) { return true; }

            var parts = (file.Path ?? string.Empty).Split('\\', '/');

            if (parts.Contains("x86", StringComparer.OrdinalIgnoreCase)) { return platform == Platform.x86; }

            return !parts.Contains("x64", StringComparer.OrdinalIgnoreCase) || platform == Platform.x64;
        }

        /// <summary>
        /// The file's folder relative to relativeTo when it lies inside it, otherwise unchanged.
        /// </summary>
        public static string GetRelativePath(this File file, string relativeTo)
        {
            var path = file.Path ?? string.Empty;

            if (relativeTo.IsNullOrEmpty()) { return path; }

            var folder = relativeTo.Replace('/', '\\').TrimEnd('\\');
            var normalized = path.Replace('/', '\\');

            if (normalized.Equals(folder, StringComparison.OrdinalIgnoreCase)) { return string.Empty; }

            return normalized.StartsWith(folder + "\\", StringComparison.OrdinalIgnoreCase) ? path.Substring(folder.Length + 1) : path;
        }

        public static File RelativeTo(this File file, string root)
        {
            var relative = Path.GetRelativePath(root, file.FullPath);

            file.Name = Path.GetFileName(relative);
            file.Path = Path.GetDirectoryName(relative) ?? string.Empty;

            return file;
        }

        public static bool IsExecutableFile(this File file)
        {
            var extension = file.Extension.ToLowerInvariant();

            return extension == ".exe" || extension == ".dll";
        }

        public static void Move(this File file, string newFullPath, string root)
        {
            var target = new File(newFullPath).AbsolutePath(root);

            if (System.IO.File.Exists(target)) { System.IO.File.Delete(target); }

            System.IO.File.Move(file.AbsolutePath(root), target);
        }

        public static void CreateDirectory(this File file, string root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.AbsolutePath(root)));
        }

        public static async Task WriteDataAsync(this File file, string root)
        {
            await System.IO.File.WriteAllBytesAsync(file.AbsolutePath(root), await file.GetData());
        }

        public static void SetLastWriteTime(this File file, string root)
        {
            System.IO.File.SetLastWriteTime(file.AbsolutePath(root), file.Date);
        }
    }
}
