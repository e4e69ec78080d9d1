/*
 * Writes update progress to an IConsoleWriter in colour: titles in bold, debug lines in dim grey,
 * and each file as an indented path followed by its status text. The position where a file's
 * status was written is saved, so the next FileUpdate overwrites that status in place. All output
 * is skipped when the console writer is null.
 */
using System;
using System.Drawing;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;

namespace Dalroria.Core.App.Updater
{
    public class ConsoleUpdateProgressWriter : UpdateProgressBase
    {
        private readonly IConsoleWriter consoleWriter;
        private readonly Color titleColor;
        private readonly Color okColor;
        private readonly Color errColor;
        private readonly string indent;

        /// <summary>
        /// Position of the last file status written. FileUpdate writes here, so it targets the line
        /// of the latest File call.
        /// </summary>
        private TextPosition lastPosition;

        public ConsoleUpdateProgressWriter(IConsoleWriter consoleWriter, Color? titleColor = null, Color? okColor = null, Color? errColor = null, string indent = "    ")
        {
            this.consoleWriter = consoleWriter;
            // The colours default to blue, green and red when not given.
            this.titleColor = titleColor ?? Color.Blue;
            this.okColor = okColor ?? Color.Green;
            this.errColor = errColor ?? Color.Red;
            this.indent = indent;
        }

        protected override void Title(string text, int totalFiles)
        {
            consoleWriter?.Write(text, titleColor, FontStyle.Bold);
            consoleWriter?.NewLine();
        }

        /// <summary>
        /// Empty override, so the base class's completion summary is not printed.
        /// </summary>
        public override void UpdateCompleted(int updatedFiles, int totalFiles)
        {
        }

        protected override void Debug(string text)
        {
            consoleWriter?.Write(text, Color.DimGray);
            consoleWriter?.NewLine();
        }

        public override void File(File file, FileStatus fileStatus)
        {
            File(file, fileStatus, GetFileStatusFormat(fileStatus));
        }

        public virtual void File(File file, FileStatus fileStatus, TextFormat format)
        {
            // A tab separates the path from the status text.
            consoleWriter?.Write(indent + file.FullPath + "\t ", format);
            lastPosition = consoleWriter?.Write(GetFileStatusText(fileStatus) ?? "");
            consoleWriter?.NewLine();
        }

        public override void FileUpdate(FileStatus fileStatus)
        {
            // Overwrites the saved status text without starting a new line.
            consoleWriter?.Write(GetFileStatusText(fileStatus) ?? "", position: lastPosition);
        }

        public override void Exception(Exception exception)
        {
            var format = GetExceptionFormat();

            // Writes the message of each exception returned by GetAllExceptions, one per line, in
            // the error colour.
            foreach (var e in exception.GetAllExceptions())
            {
                consoleWriter?.Write(e.Message, format);
                consoleWriter?.NewLine();
            }
        }

        public virtual TextFormat GetFileStatusFormat(FileStatus fileStatus)
        {
            // New and Deleted use the error colour, Download and Update the OK colour, and other
            // statuses the default format.
            switch (fileStatus)
            {
                case FileStatus.Local: return default;
                case FileStatus.New:
                case FileStatus.Deleted: return TextFormat.Get(errColor);
                case FileStatus.Download:
                case FileStatus.Update: return TextFormat.Get(okColor);
                default: return default;
            }
        }

        public virtual TextFormat GetExceptionFormat()
        {
            return TextFormat.Get(errColor);
        }
    }
}
