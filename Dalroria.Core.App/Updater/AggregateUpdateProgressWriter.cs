/*
 * Forwards every progress event to a list of writers, in the order they were added, so one Updater
 * can report to several outputs at once. With no writers it silently ignores all events. Updater
 * relies on this when it is given no writer.
 */
using System;
using System.Collections.Generic;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;

namespace Dalroria.Core.App.Updater
{
    public class AggregateUpdateProgressWriter : IUpdateProgressWriter
    {
        private readonly List<IUpdateProgressWriter> writers;

        public AggregateUpdateProgressWriter(params IUpdateProgressWriter[] writers)
        {
            // The params array is copied into a new list, so Add never changes the caller's array.
            this.writers = new List<IUpdateProgressWriter>(writers);
        }

        public void Add(IUpdateProgressWriter writer)
        {
            writers.Add(writer);
        }

        public void Exception(Exception exception)
        {
            // If a writer throws, the loop stops and the writers after it miss this event.
            foreach (var w in writers)
            {
                w.Exception(exception);
            }
        }

        public void File(File file, FileStatus fileStatus)
        {
            foreach (var w in writers)
            {
                w.File(file, fileStatus);
            }
        }

        public void FileUpdate(FileStatus fileStatus)
        {
            foreach (var w in writers)
            {
                w.FileUpdate(fileStatus);
            }
        }

        public void RestartCompleted()
        {
            foreach (var w in writers)
            {
                w.RestartCompleted();
            }
        }

        public void Restarting()
        {
            foreach (var w in writers)
            {
                w.Restarting();
            }
        }

        public void UpdateCompleted(int updatedFiles, int totalFiles)
        {
            foreach (var w in writers)
            {
                w.UpdateCompleted(updatedFiles, totalFiles);
            }
        }

        public void UpdateStarted(int totalFiles)
        {
            foreach (var w in writers)
            {
                w.UpdateStarted(totalFiles);
            }
        }
    }
}
