/*
 * Brings a local folder in line with a file source. Update lists the source's files and skips
 * those that match IgnoreMasks or fail IsSupportedPlatform. For each remaining file, GetStatus
 * decides the action: Download and Update write the file under Root, and zips can optionally be
 * unpacked one level deep. An existing file for which IsExecutableFile is true is renamed to
 * ".old" first, which sets RestartNeeded. A flag file then makes the next Update call only delete
 * the ".old" files and return. Progress goes to the IUpdateProgressWriter throughout.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Dalroria.Core.App.FileSource;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App.Updater
{
    public class Updater
    {
        /// <summary>
        /// Written to the root folder when a restart is needed. While it exists, the next Update
        /// only finishes the restart.
        /// </summary>
        private const string RESTART_FLAG_FILE = "restart.tmp";
        private const string OLD_FLAG_EXTENSION = "old";

        private readonly IFileSource fileSource;
        private readonly IUpdateProgressWriter progressWriter;
        /// <summary>
        /// Milliseconds to wait before each processed file; zero or less means no wait.
        /// </summary>
        private readonly int delay;

        public Updater(IFileSource fileSource, IUpdateProgressWriter progressWriter = null, int delay = 0, bool extractZips = false)
        {
            this.fileSource = fileSource;
            this.progressWriter = progressWriter ?? new AggregateUpdateProgressWriter();
            this.delay = delay;

            IgnoreMasks = new List<string>();
            KeepMasks = new List<string>();
            // The default is x64 on a 64-bit OS and Any otherwise.
            Platform = System.Environment.Is64BitOperatingSystem ? FileExtensions.Platform.x64 : FileExtensions.Platform.Any;
            AllowRestart = true;
            ExtractZips = extractZips;
        }

        public List<string> IgnoreMasks { get; }
        public List<string> KeepMasks { get; }

        public bool ExtractZips { get; }

        public string RelativeTo { get; set; }
        public string Root { get; set; }

        public FileExtensions.Platform Platform { get; set; }

        public bool AllowRestart { get; set; }

        public async Task Update()
        {
            // Right after a restart, the run ends here without contacting the source.
            if (AllowRestart && IsAfterRestart()) { return; }

            RestartNeeded = false;

            // The list is materialised once, so UpdateStarted and UpdateCompleted receive the full
            // count, including ignored files.
            var files = fileSource.GetFiles().ToList();

            progressWriter.UpdateStarted(files.Count);

            int updatedFiles = 0;

            foreach (var file in files)
            {
                if (!file.FullPath.IsMatch(IgnoreMasks) && file.IsSupportedPlatform(Platform))
                {
                    // The path is rewritten relative to RelativeTo before the status check, so
                    // that Root plus this path gives the local location.
                    file.Path = file.GetRelativePath(RelativeTo);

                    if (delay > 0) { await Task.Delay(delay); }

                    // An unpacked zip adds the number of its entries that were written, not one.
                    updatedFiles += await Update(file, ExtractZips);
                }
            }

            progressWriter.UpdateCompleted(updatedFiles, files.Count);

            if (AllowRestart && RestartNeeded)
            {
                // An empty or whitespace Root means the current directory, here and everywhere
                // else in this class.
                var restartFlagFile = Path.Combine(Root.IfNullOrWhiteSpace(Directory.GetCurrentDirectory()), RESTART_FLAG_FILE);
                await System.IO.File.WriteAllTextAsync(restartFlagFile, "");

                progressWriter.Restarting();
            }
        }

        private async Task<int> Update(File file, bool extractZips)
        {
            var fileStatus = file.GetStatus(Root);
            var updatedFiles = 0;

            // Matching KeepMasks turns every status except Update into Kept. A kept file is not
            // downloaded even when missing, but an Update still overwrites it.
            if (file.FullPath.IsMatch(KeepMasks) && fileStatus != FileStatus.Update)
            {
                fileStatus = FileStatus.Kept;
            }

            switch (fileStatus)
            {
                // These statuses are only reported; nothing on disk changes.
                case FileStatus.Local:
                case FileStatus.New:
                case FileStatus.Kept:
                    progressWriter.File(file, fileStatus);
                    break;

                case FileStatus.Download:
                case FileStatus.Update:
                    try
                    {
                        progressWriter.File(file, fileStatus);

                        // Rejects a file whose resolved location falls outside the root folder,
                        // for example through "..". The exception is reported like any other
                        // failure of this file.
                        if (!IsInsideFolder(Root.IfNullOrWhiteSpace(Directory.GetCurrentDirectory()), file.AbsolutePath(Root)))
                        {
                            throw new IOException($"File {file.FullPath} is outside the target folder.");
                        }

                        await Download(file);
                        progressWriter.FileUpdate(FileStatus.Updated);

                        // With extraction on, a downloaded ".zip" is expanded into its own folder
                        // and counted by its entries instead of by itself.
                        if (extractZips && file.Extension.Equals(".zip", System.StringComparison.OrdinalIgnoreCase))
                        {
                            updatedFiles += await UnZip(file);
                        }
                        else
                        {
                            updatedFiles++;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure is reported, the file is not counted, and the caller's loop
                        // continues with the next file.
                        progressWriter.Exception(ex);
                    }
                    break;
            }

            return updatedFiles;
        }

        private async Task Download(File file)
        {
            // Only when restarts are allowed is an existing executable renamed to "<path>.old" and
            // a restart requested. Otherwise no rename happens.
            if (AllowRestart && file.IsExecutableFile() && file.Exists(Root))
            {
                file.Move(file.FullPath + "." + OLD_FLAG_EXTENSION, Root);
                RestartNeeded = true;
            }

            // The folder must exist before writing. The timestamp is set last because writing the
            // data changes the last-write time.
            file.CreateDirectory(Root);
            await file.WriteDataAsync(Root);
            file.SetLastWriteTime(Root);
        }

        private async Task<int> UnZip(File zip)
        {
            using (var stream = System.IO.File.OpenRead(zip.AbsolutePath(Root)))
            {
                using (var archive = new ZipArchive(stream))
                {
                    // The archive's root folder is kept, and each entry's path is joined to the
                    // zip's own Path. For example, "lib/pkg.zip" holding "x/a.dll" yields
                    // "lib/x/a.dll". Entries go through Update with extraction off, so zips inside
                    // zips stay packed. The archive stays open until every entry has been written.
                    var zipFileSource = new ZipFileSource(archive, false);
                    var updatedFiles = 0;

                    foreach (var file in zipFileSource.GetFiles())
                    {
                        file.Path = Path.Combine(zip.Path, file.Path);
                        updatedFiles += await Update(file, false);
                    }
                    return updatedFiles;
                }
            }
        }

        public bool RestartNeeded { get; private set; }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Example: folder "C:\app" and path "C:\app\..\x" give "..\x", which is rejected. A
            // path on another drive gives a rooted result and is rejected too.
            var relative = Path.GetRelativePath(Path.GetFullPath(folder), Path.GetFullPath(path));

            return !Path.IsPathRooted(relative)
                && relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar);
        }

        private void DeleteOldFiles()
        {
            var rootFolder = Root.IfNullOrWhiteSpace(Directory.GetCurrentDirectory());
            var filter = $"*.{OLD_FLAG_EXTENSION}";

            foreach (var f in Directory.GetFiles(rootFolder, filter, SearchOption.AllDirectories))
            {
                // Each ".old" file is reported as Deleted, with its path relative to the root,
                // before it is removed.
                progressWriter.File(new File(f).RelativeTo(rootFolder), FileStatus.Deleted);

                System.IO.File.Delete(f);
            }
        }

        private bool IsAfterRestart()
        {
            var restartFlagFile = Path.Combine(Root.IfNullOrWhiteSpace(Directory.GetCurrentDirectory()), RESTART_FLAG_FILE);

            // Completion is reported, the leftover ".old" files are removed, and then the flag is
            // deleted so the following call runs a normal update.
            if (System.IO.File.Exists(restartFlagFile))
            {
                progressWriter.RestartCompleted();
                DeleteOldFiles();
                System.IO.File.Delete(restartFlagFile);
                return true;
            }

            return false;
        }
    }
}
