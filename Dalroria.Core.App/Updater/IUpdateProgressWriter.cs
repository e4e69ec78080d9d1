/*
 * Receives Updater's progress events: the start and end of a run, each file's status, a later
 * status change for the last file, exceptions and restart steps.
 */
using System;
using Dalroria.Core.Base.Types;

namespace Dalroria.Core.App.Updater
{
    public interface IUpdateProgressWriter
    {
        void File(File file, FileStatus fileStatus);
        void FileUpdate(FileStatus fileStatus);
        void Exception(Exception exception);
        void UpdateStarted(int totalFiles);
        void UpdateCompleted(int updatedFiles, int totalFiles);
        void Restarting();
        void RestartCompleted();
    }
}
