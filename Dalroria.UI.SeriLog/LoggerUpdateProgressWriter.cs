/*
 * The updater's progress written to a Serilog logger, one line per file and status.
 */
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;
using Serilog;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.UI.SeriLog;

public class LoggerUpdateProgressWriter : UpdateProgressBase
{
    private readonly ILogger logger;

    public LoggerUpdateProgressWriter(ILogger logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// The file path and status go in as named properties, with the status turned into text by
    /// GetFileStatusText.
    /// </summary>
    public override void File(File file, FileStatus fileStatus) => logger.Information("{File} {Status}", file.FullPath, GetFileStatusText(fileStatus));

    public override void FileUpdate(FileStatus fileStatus) => logger.Information("{Status}", GetFileStatusText(fileStatus));

    /// <summary>
    /// Logged at Error with the exception attached and its message as the event text.
    /// </summary>
    public override void Exception(Exception exception) => logger.Error(exception, exception.Message);

    /// <summary>
    /// Title drops totalFiles, and both titles and debug text are logged at Information level.
    /// </summary>
    protected override void Title(string text, int totalFiles) => logger.Information(text);

    protected override void Debug(string text) => logger.Information(text);
}
