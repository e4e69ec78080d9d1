// Stand-in for the vendor update service (http://manager.vendor.example). Clients reach it through
// http_proxy=http://127.0.0.1:PORT, so requests arrive in absolute form. It lists the files of a
// folder it serves, as the XML that ProjectServiceParameters reads, and serves each file zipped:
//   xml/update.aspx?App=A          files of <folder>/A            (//Files/File)
//   xml/getfiles.aspx?LicenceKey=K files of <folder>/K            (//Files/File)
//   xml/getfile.aspx?app=A&path=P&name=N  one file of <folder>/A  (//File)
//   Files/<location>/<uid>.zip     the file with that uid, zipped
// Usage: UpdateService [--port 8085] [--folder files]
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

var port = args.SkipWhile(a => a != "--port").Skip(1).FirstOrDefault() ?? "8085";
var root = Path.GetFullPath(args.SkipWhile(a => a != "--folder").Skip(1).FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "files"));

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

string Uid(string path) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Path.GetRelativePath(root, path)))).ToLowerInvariant();

IEnumerable<string> FilesOf(string folder)
{
    var dir = Path.GetFullPath(Path.Combine(root, folder ?? ""));
    return dir.StartsWith(root) && Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : [];
}

XElement FileElement(string name, string folder, string file, string nameAttr, string pathAttr, string dateAttr, string uidAttr)
{
    var dir = Path.GetDirectoryName(Path.GetRelativePath(Path.Combine(root, folder), file));
    return new XElement(name,
        new XAttribute(nameAttr, Path.GetFileName(file)),
        new XAttribute(pathAttr, dir.Replace('/', '\\')),
        new XAttribute(dateAttr, File.GetLastWriteTime(file).ToString("yyyy-MM-ddTHH:mm:ss")),
        new XAttribute(uidAttr, Uid(file)));
}

IResult List(string folder) => Results.Text(
    new XElement("Root", new XElement("Files", FilesOf(folder).Select(f => FileElement("File", folder, f, "FileName", "FilePath", "FileDate", "FileUID")))).ToString(),
    "text/xml");

app.MapGet("/xml/update.aspx", (string app) => List(app));
app.MapGet("/xml/getfiles.aspx", (string licenceKey) => List(licenceKey));
app.MapGet("/xml/getfile.aspx", (string app, string path, string name) =>
{
    var file = FilesOf(app).FirstOrDefault(f => Path.GetFileName(f) == name && Path.GetDirectoryName(Path.GetRelativePath(Path.Combine(root, app), f)).Replace('/', '\\') == (path ?? ""));
    return file == null ? Results.NotFound() : Results.Text(FileElement("File", app, file, "Name", "Path", "Date", "UID").ToString(), "text/xml");
});
app.MapGet("/Files/{**location}", (string location) =>
{
    var uid = Path.GetFileNameWithoutExtension(location);
    var file = Directory.GetFiles(root, "*", SearchOption.AllDirectories).FirstOrDefault(f => Uid(f) == uid);
    if (file == null) return Results.NotFound();
    var zip = new MemoryStream();
    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
    {
        archive.CreateEntryFromFile(file, Path.GetFileName(file));
    }
    return Results.Bytes(zip.ToArray(), "application/zip");
});

Console.WriteLine($"Update service stand-in on http://127.0.0.1:{port}, serving {root}");
app.Run();
