/*
 * Tests the file updater, which copies a source tree (a folder or a zip) into a target folder and
 * reports a status for each file. It also covers the version date format and the local file cache.
 * Each test instance gets its own temporary folder, which Dispose deletes. The Writer appends
 * every status, debug text and exception message to one log that the asserts search. Create wires
 * an updater to that log for the x64 platform.
 */
using System.IO.Compression;
using Dalroria.Core.App;
using Dalroria.Core.App.FileSource;
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;
using Xunit;
using File = System.IO.File;

namespace Dalroria.Tests;

public class CoreAppTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder under the temp
    /// path.
    /// </summary>
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly List<string> log = new();

    public void Dispose() => Directory.Delete(dir, true);

    private class Writer(List<string> log) : UpdateProgressBase
    {
        /// <summary>
        /// Backslashes become slashes, so sub\added.txt is logged as sub/added.txt on every system.
        /// </summary>
        public override void File(Dalroria.Core.Base.Types.File file, FileStatus fileStatus) => log.Add($"{file.FullPath.Replace('\\', '/')}={fileStatus}");
        public override void FileUpdate(FileStatus fileStatus) => log.Add(fileStatus.ToString());
        public override void Exception(Exception exception) => log.Add("!" + exception.Message);
        protected override void Title(string text, int totalFiles) { }
        protected override void Debug(string text) => log.Add(text);
    }

    /// <summary>
    /// Writes a file with a chosen last write time and creates its folders first. The statuses
    /// asserted below depend on these dates.
    /// </summary>
    private string Write(string root, string name, string text, DateTime date)
    {
        var path = Path.Combine(root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        File.SetLastWriteTime(path, date);
        return path;
    }

    private global::Dalroria.Core.App.Updater.Updater Create(IFileSource source, string target) =>
        new(source, new AggregateUpdateProgressWriter(new Writer(log))) { Root = target, Platform = Dalroria.Core.App.FileExtensions.Platform.x64 };

    [Fact]
    public async Task UpdatesFolderFromFileSystemWithMasksAndStatuses()
    {
        var src = Path.Combine(dir, "src");
        var dst = Path.Combine(dir, "dst");
        // Each file sets up one case: same.txt has equal dates, and changed.txt has a newer
        // source. sub/added.txt and keep.xml are missing in the target, local.xml has a newer
        // target, and edited.xml an older one. skip.log falls under the ignore mask, and x86/a.txt
        // lies in another platform's folder.
        var old = new DateTime(2024, 1, 1);
        var now = new DateTime(2024, 6, 1);
        Write(src, "same.txt", "same", old);
        Write(dst, "same.txt", "same", old);
        Write(src, "changed.txt", "new", now);
        Write(dst, "changed.txt", "old", old);
        Write(src, "sub/added.txt", "added", now);
        Write(src, "skip.log", "x", now);
        Write(src, "keep.xml", "source", now);
        Write(dst, "local.xml", "local", now);
        Write(src, "local.xml", "source", old);
        Write(dst, "edited.xml", "user", old);
        Write(src, "edited.xml", "source", now);
        Write(src, "x86/a.txt", "x86", now);

        var updater = Create(new FileSystemFileSource(src), dst);
        updater.IgnoreMasks.Add("*.log");
        updater.KeepMasks.Add("*.xml");
        await updater.Update();

        // Going by these asserts, Local marks an unchanged file, Download a replaced one and
        // Update a missing one.
        Assert.Contains("same.txt=Local", log);
        Assert.Contains("changed.txt=Download", log);
        Assert.Contains("sub/added.txt=Update", log);
        // A file under a Keep mask is installed when missing and left alone when present.
        Assert.Contains("keep.xml=Update", log);
        Assert.Contains("local.xml=Kept", log);
        // edited.xml is kept although its source is newer, so once the file exists a Keep mask
        // wins over dates.
        Assert.Contains("edited.xml=Kept", log);
        Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "changed.txt")));
        Assert.Equal("added", File.ReadAllText(Path.Combine(dst, "sub", "added.txt")));
        // The copied file takes the source's last write time.
        Assert.Equal(now, File.GetLastWriteTime(Path.Combine(dst, "sub", "added.txt")));
        Assert.Equal("local", File.ReadAllText(Path.Combine(dst, "local.xml")));
        Assert.Equal("user", File.ReadAllText(Path.Combine(dst, "edited.xml")));
        Assert.False(File.Exists(Path.Combine(dst, "skip.log")));
        Assert.Equal("source", File.ReadAllText(Path.Combine(dst, "keep.xml")));
        Assert.False(Directory.Exists(Path.Combine(dst, "x86")));
        // The three written files are changed.txt, sub/added.txt and keep.xml.
        Assert.Contains("Aktualizováno 3/8 souborů.", log);
    }

    [Fact]
    public async Task ReplacedExecutableIsMovedToOldAndRemovedAfterRestart()
    {
        var dst = Path.Combine(dir, "dst");
        Write(dst, "App.exe", "v1", new DateTime(2024, 1, 1));
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            // Both entries lie under one root folder, yet App.exe lands directly in the target.
            archive.CreateEntry("root/");
            var entry = archive.CreateEntry("root/App.exe");
            entry.LastWriteTime = new DateTime(2024, 6, 1);
            using var w = new StreamWriter(entry.Open());
            w.Write("v2");
        }

        await Create(new ZipFileSource(zip.ToArray()), dst).Update();

        Assert.Contains("App.exe=Download", log);
        Assert.Equal("v2", File.ReadAllText(Path.Combine(dst, "App.exe")));
        // The replaced executable is renamed to App.exe.old rather than deleted, and restart.tmp
        // marks that a restart is pending.
        Assert.Equal("v1", File.ReadAllText(Path.Combine(dst, "App.exe.old")));
        Assert.True(File.Exists(Path.Combine(dst, "restart.tmp")));
        Assert.Contains("Restart", log);

        log.Clear();
        var updater = Create(new ZipFileSource(zip.ToArray()), dst);
        await updater.Update();

        // A run that finds restart.tmp only clears the leftovers. It logs the restart notice and
        // the deleted .old file, and no status for App.exe.
        Assert.Equal(new[] { "Spuštění po restartu.", "App.exe.old=Deleted" }, log);
        Assert.False(File.Exists(Path.Combine(dst, "App.exe.old")));
        Assert.False(File.Exists(Path.Combine(dst, "restart.tmp")));
        Assert.False(updater.RestartNeeded);
    }

    [Fact]
    public async Task UpdaterWithDefaultsCopiesZipsWholeAndNeedsNoWriterOrRoot()
    {
        var src = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
        var dst = Path.Combine(dir, "dst");
        using (var archive = new ZipArchive(File.Create(Path.Combine(src, "pack.zip")), ZipArchiveMode.Create))
        {
            using var w = new StreamWriter(archive.CreateEntry("inner.txt").Open());
            w.Write("inner");
        }

        await new global::Dalroria.Core.App.Updater.Updater(new FileSystemFileSource(src)) { Root = dst }.Update();
        // The zip is copied as one file, not unpacked, and the updater runs without a progress
        // writer.
        Assert.Equal(new[] { "pack.zip" }, Directory.GetFiles(dst).Select(Path.GetFileName));

        // Root left unset stands for the current folder.
        await new global::Dalroria.Core.App.Updater.Updater(new FileSystemFileSource(Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName)).Update();
    }

    [Fact]
    public void DateFormatShowsBuildDateOrPlainVersion()
    {
        // A four-part version shows its first three parts as a zero-padded date, while a
        // three-part version shows as it is.
        Assert.Equal("2024.05.17", new Version(2024, 5, 17, 3).DateFormat());
        Assert.Equal("1.13.3", new Version(1, 13, 3).DateFormat());
    }

    [Fact]
    public async Task LocalFileCacheKeepsDataInsideItsFolder()
    {
        var cache = new LocalFileCache(Path.Combine(dir, "cache"));
        var loads = 0;
        Func<Task<byte[]>> load = () => { loads++; return Task.FromResult(new byte[] { 1, 2 }); };

        // Files/abc and abc name the same entry, stored as abc.tmp, so the second call reads the
        // file and load runs only once.
        Assert.Equal(new byte[] { 1, 2 }, await cache.GetData("Files/abc", load));
        Assert.Equal(new byte[] { 1, 2 }, await cache.GetData("abc", load));
        Assert.Equal(1, loads);
        Assert.True(File.Exists(Path.Combine(dir, "cache", "abc.tmp")));
        // A key that climbs out of the cache folder throws IOException.
        await Assert.ThrowsAsync<IOException>(() => cache.GetData("Files/../../evil", load));
    }
}
