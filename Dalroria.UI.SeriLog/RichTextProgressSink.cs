/*
 * Shows log events in the console RichTextBox: plain events as lines (errors red, warnings orange),
 * ProgressWriter's lines with their result written after the text, padded to UpdatePadding
 * characters, and rewritten in place by each update.
 */
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls.RichTextBox;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Dalroria.UI.SeriLog;

public class RichTextProgressOptions
{
    /// <summary>
    /// The width that a progress line's text is padded to before its result; longer text gets a
    /// single space.
    /// </summary>
    public int UpdatePadding { get; set; } = 20;
}

public class RichTextProgressSink : ILogEventSink
{
    private readonly System.Windows.Forms.RichTextBox richTextBox;
    private readonly ConsoleWriter writer;
    private readonly RichTextProgressOptions options;
    /// <summary>
    /// Where each progress line's result goes, keyed by progress id. Write fills it, Update reads
    /// it and Clear empties it.
    /// </summary>
    private readonly Dictionary<Guid, TextPosition> results = new();

    public RichTextProgressSink(System.Windows.Forms.RichTextBox richTextBox, RichTextProgressOptions options)
    {
        this.richTextBox = richTextBox;
        this.options = options;
        writer = new ConsoleWriter(richTextBox);
    }

    public void Emit(LogEvent logEvent)
    {
        // Events that arrive after the box is disposed are dropped.
        if (richTextBox.IsDisposed) return;
        // Events may come from any thread. BeginInvoke moves the work to the UI thread without
        // blocking the logger, keeping the order in which events were queued.
        if (richTextBox.InvokeRequired)
        {
            richTextBox.BeginInvoke(new Action(() => Show(logEvent)));
        }
        else
        {
            Show(logEvent);
        }
    }

    /// <summary>
    /// A missing property, or one holding another type, gives null. ProgressWriter stores the id as
    /// a Guid and the colour as an ARGB int.
    /// </summary>
    private static T? Get<T>(LogEvent logEvent, string name) where T : struct =>
        logEvent.Properties.TryGetValue(name, out var value) && value is ScalarValue { Value: T result } ? result : null;

    private static string GetString(LogEvent logEvent, string name) =>
        logEvent.Properties.TryGetValue(name, out var value) && value is ScalarValue { Value: string result } ? result : null;

    private void Show(LogEvent logEvent)
    {
        var action = GetString(logEvent, ProgressWriter.ActionProperty);
        var id = Get<Guid>(logEvent, ProgressWriter.ProgressIdProperty);
        var argb = Get<int>(logEvent, ProgressWriter.ColorProperty);
        Color? color = argb.HasValue ? Color.FromArgb(argb.Value) : null;

        // Plain events have no action and go past the switch to line rendering, as do Update and
        // Write events that fail their when test.
        switch (action)
        {
            case "Clear":
                results.Clear();
                writer.Clear();
                return;
            case "NewLine":
                writer.NewLine();
                return;
            // An Update whose id is unknown, for example after a Clear, is rendered as a plain
            // line instead.
            case "Update" when id.HasValue && results.TryGetValue(id.Value, out var position):
                writer.Write(GetString(logEvent, "Result") ?? string.Empty, color, null, null, position);
                return;
            case "Write" when id.HasValue:
                StartLine();
                var text = GetString(logEvent, "Text") ?? string.Empty;
                writer.Write(text, color);
                // Only the last line counts when the text has line breaks. With UpdatePadding 20,
                // an 8 character text gets 12 spaces and a 25 character text gets 1.
                var lastLineLength = text.Split('\n').Last().Length;
                writer.Write(new string(' ', Math.Max(1, options.UpdatePadding - lastLineLength)));
                // The position returned for this trailing space is where each later Update writes
                // the result.
                results[id.Value] = writer.Write(" ");
                return;
        }

        StartLine();
        // Error and Fatal are red and Warning is dark orange; other levels use the writer's
        // default colour.
        writer.Write(logEvent.RenderMessage(), logEvent.Level >= LogEventLevel.Error ? Color.Red : logEvent.Level == LogEventLevel.Warning ? Color.DarkOrange : null);
        // The exception message gets its own red line only when it differs from the rendered text.
        // An exception logged with its own message as text, as LoggerUpdateProgressWriter does,
        // therefore appears once.
        if (logEvent.Exception != null && logEvent.Exception.Message != logEvent.RenderMessage())
        {
            writer.NewLine();
            writer.Write(logEvent.Exception.Message, Color.Red);
        }
    }

    private void StartLine()
    {
        // A new line is started only when the box has text that does not already end in a line
        // break, so entries never share a line and no blank lines are added.
        if (richTextBox.TextLength > 0 && !richTextBox.Text.EndsWith("\n"))
        {
            writer.NewLine();
        }
    }
}

public static class RichTextProgressSinkExtensions
{
    public static LoggerConfiguration AddRichTextProgressLogger(this LoggerConfiguration configuration, System.Windows.Forms.RichTextBox richTextBox, Action<RichTextProgressOptions> configure = null)
    {
        var options = new RichTextProgressOptions();
        // The options are configured before the sink is built; a null configure keeps the
        // defaults.
        configure?.Invoke(options);
        return configuration.WriteTo.Sink(new RichTextProgressSink(richTextBox, options));
    }
}
