/*
 * Base for progress writers. It supplies the messages for the run and the restart and the text for
 * each file status. Subclasses render them through Title and Debug and handle file and exception
 * events themselves.
 */
using System;
using Dalroria.Core.Base.Types;

namespace Dalroria.Core.App.Updater
{
    public abstract class UpdateProgressBase : IUpdateProgressWriter
    {
        public abstract void File(File file, FileStatus fileStatus);
        public abstract void FileUpdate(FileStatus fileStatus);
        public abstract void Exception(Exception exception);

        public virtual void UpdateStarted(int totalFiles)
        {
            // totalFiles is passed along so a subclass can show the count; the console writer
            // ignores it.
            Title("Kontrola nových verzí.", totalFiles);
        }

        public virtual void UpdateCompleted(int updatedFiles, int totalFiles)
        {
            Debug($"Aktualizováno {updatedFiles}/{totalFiles} souborů.");
        }

        public virtual void Restarting()
        {
            Debug("Restart");
        }

        public virtual void RestartCompleted()
        {
            Debug("Spuštění po restartu.");
        }

        protected virtual string GetFileStatusText(FileStatus fileStatus)
        {
            // Download and Update share one text because Updater downloads in both cases. Unknown
            // statuses give an empty string.
            switch (fileStatus)
            {
                case FileStatus.Local: return "OK";
                case FileStatus.New: return "NOVÝ";
                case FileStatus.Download:
                case FileStatus.Update: return "stahuji";
                case FileStatus.Updated: return "AKTUALIZOVÁNO";
                case FileStatus.Deleted: return "ODSTRANĚNO";
                case FileStatus.Kept: return "ZACHOVÁNO";
                default: return string.Empty;
            }
        }

        protected abstract void Title(string text, int totalFiles);
        protected abstract void Debug(string text);
    }
}
