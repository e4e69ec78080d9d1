// Dalroria.Core.App example: updates a folder from a local source folder, then from a zip,
// and shows what happened through the library's progress writers.
using System.Drawing;
using System.IO.Compression;
using Dalroria.Core.App.FileSource;
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;
using File = System.IO.File;

// CreateTempSubdirectory makes a fresh, uniquely named folder, so repeated runs do not collide.
// Target is only a path here and is not created in this code.
var root = Directory.CreateTempSubdirectory("CoreAppExample").FullName;
var source = Directory.CreateDirectory(Path.Combine(root, "Source")).FullName;
var target = Path.Combine(root, "Target");

File.WriteAllText(Path.Combine(source, "readme.txt"), "version 1");
Directory.CreateDirectory(Path.Combine(source, "Bin"));
File.WriteAllText(Path.Combine(source, "Bin", "App.dll"), "binary 1");
// This file is matched by the "*.log" mask that is added to IgnoreMasks below.
File.WriteAllText(Path.Combine(source, "debug.log"), "not copied");

// All three updaters share this writer, so their progress appears in one stream.
var writer = new AggregateUpdateProgressWriter(new ConsoleUpdateProgressWriter(new StdoutWriter()));

var fromFolder = new Updater(new FileSystemFileSource(source), writer) { Root = target };
fromFolder.IgnoreMasks.Add("*.log");
await fromFolder.Update();

using (var zip = ZipFile.Open(Path.Combine(root, "update.zip"), ZipArchiveMode.Create))
{
    var entry = zip.CreateEntry("Bin/App.dll");
    // The date is set a day ahead, so this entry is newer than the App.dll copied from the folder
    // a moment earlier.
    entry.LastWriteTime = DateTime.Now.AddDays(1);
    // The using declaration disposes the StreamWriter first, which flushes "binary 2" into the
    // entry before the archive itself is disposed and written.
    using var stream = new StreamWriter(entry.Open());
    stream.Write("binary 2");
}

// ZipFileSource takes the archive as bytes, so the whole file is read into memory.
var fromZip = new Updater(new ZipFileSource(File.ReadAllBytes(Path.Combine(root, "update.zip"))), writer) { Root = target };
await fromZip.Update();
Console.WriteLine($"Bin/App.dll: {File.ReadAllText(Path.Combine(target, "Bin", "App.dll"))}, restart needed: {fromZip.RestartNeeded}");

// A third run from the folder, this time over a target that already holds App.dll from the zip.
await new Updater(new FileSystemFileSource(source), writer) { Root = target }.Update();

Directory.Delete(root, true);

// Writes the progress text to the terminal; colours and fonts are left out.
class StdoutWriter : IConsoleWriter
{
    public bool IsLocked { get; set; }

    /// <summary>
    /// The format argument is dropped; only the text and the position are forwarded.
    /// </summary>
    public TextPosition Write(string text, TextFormat format, TextPosition position = null) => Write(text, position: position);

    public TextPosition Write(string text, Color? color = null, FontStyle? fontStyle = null, float? size = null, TextPosition position = null)
    {
        // Text without a position is written as it is. Text with a position is put on its own
        // indented line after an arrow instead of being rewritten in place.
        Console.Write(position == null ? text : $"      -> {text}{Environment.NewLine}");
        // A position that was passed in comes back unchanged. Otherwise a new one is returned with
        // Len equal to the text length, for example 5 for "hello".
        return position ?? new TextPosition { Len = text.Length };
    }

    public void NewLine() => Console.WriteLine();

    public void Clear() { }

    public string Save() => string.Empty;

    public void Restore(string value) { }
}
