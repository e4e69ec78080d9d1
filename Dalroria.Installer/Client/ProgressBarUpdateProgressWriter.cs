/*
 * The updater's progress on a progress bar: the bar counts the files and its text names the file
 * being checked and its status.
 */
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App.Client.Updater;

public class ProgressBarUpdateProgressWriter : UpdateProgressBase
{
    private readonly ProgressBarWithText progressBar;
    /// <summary>
    /// Name of the file last passed to File, which FileUpdate reuses.
    /// </summary>
    private string current = string.Empty;

    public ProgressBarUpdateProgressWriter(ProgressBarWithText progressBar)
    {
        this.progressBar = progressBar;
    }

    public override void UpdateStarted(int totalFiles)
    {
        // At least 1, so that a run with no files still has a valid maximum.
        progressBar.Maximum = Math.Max(totalFiles, 1);
        progressBar.Value = 0;
        base.UpdateStarted(totalFiles);
    }

    public override void File(File file, FileStatus fileStatus)
    {
        current = file.FullPath;
        // Clamped, so more File calls than announced files leave the bar full and do not
        // overshoot.
        progressBar.Value = Math.Min(progressBar.Value + 1, progressBar.Maximum);
        progressBar.Text = $"{current} {GetFileStatusText(fileStatus)}";
    }

    /// <summary>
    /// Only the status changes; the name stays the one from the last File call.
    /// </summary>
    public override void FileUpdate(FileStatus fileStatus) => progressBar.Text = $"{current} {GetFileStatusText(fileStatus)}";

    /// <summary>
    /// An exception shows only its message, which replaces the current file text.
    /// </summary>
    public override void Exception(Exception exception) => progressBar.Text = exception.Message;

    protected override void Title(string text, int totalFiles) => progressBar.Text = text;

    protected override void Debug(string text) => progressBar.Text = text;
}
