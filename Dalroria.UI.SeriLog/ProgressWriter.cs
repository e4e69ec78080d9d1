/*
 * IProgressWriter over Serilog: every write, result update, new line and clear is a log event
 * carrying the progress properties, so the rich text sink can lay the console out while the other
 * sinks (the log file) get the same lines.
 */
using Dalroria.Core.Base.Types;
using Serilog;

namespace Dalroria.UI.SeriLog;

public class ProgressWriter : IProgressWriter
{
    public const string ProgressIdProperty = "ProgressId";
    public const string ActionProperty = "ProgressAction";
    public const string ColorProperty = "ProgressColor";

    private readonly ILogger logger;

    public ProgressWriter(ILogger logger)
    {
        this.logger = logger;
    }

    public IProgress Write(string text, Color? color = null)
    {
        var progress = new Progress(logger, Guid.NewGuid(), text);
        Log(logger, progress.Id, "Write", color).Information("{Text}", text);
        return progress;
    }

    public void NewLine() => Log(logger, null, "NewLine", null).Information(string.Empty);

    public void Clear() => Log(logger, null, "Clear", null).Information(string.Empty);

    private static ILogger Log(ILogger logger, Guid? id, string action, Color? color) =>
        logger.ForContext(ProgressIdProperty, id).ForContext(ActionProperty, action).ForContext(ColorProperty, color?.ToArgb());

    private class Progress(ILogger logger, Guid id, string text) : IProgress
    {
        public Guid Id => id;

        public void Update(string result) => Log(logger, id, "Update", null).Information("{Text} {Result}", text, result);

        public void Update(string result, Color color) => Log(logger, id, "Update", color).Information("{Text} {Result}", text, result);

        public void Dispose()
        {
        }
    }
}
