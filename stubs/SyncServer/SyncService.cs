// The sync service stand-in: the code-first ISyncService over its own data (Data/SyncData.xml).
// Downloads stream the rows of a table changed after the client's timestamp in buffers; uploads are
// stored per session and table (also written to <uploads>/<session>/<table>.xml); the end of a
// session or its error updates the states that GetSubscriptions and GetPublications return.
using System.Xml.Linq;
using Sync.Contracts;

namespace SyncServerStandIn;

public class SyncData
{
    private readonly XElement data;
    public readonly List<Subscription> Subscriptions = new();
    public readonly List<Publication> Publications = new();
    public readonly Dictionary<Guid, Session> Sessions = new();
    public readonly Dictionary<string, byte[]> UploadStamps = new();
    public readonly string UploadFolder;

    public class Session
    {
        public Subscription Subscription;
        public Publication Publication;
        public Dictionary<string, List<XElement>> Uploaded = new(StringComparer.OrdinalIgnoreCase);
    }

    public SyncData(string file, string uploadFolder)
    {
        data = XElement.Load(file);
        UploadFolder = uploadFolder;
        Site SiteOf(string id) => data.Elements("Site").Where(s => (string)s.Attribute("Id") == id).Select(s => new Site { Id = (int)s.Attribute("Id"), Name = (string)s.Attribute("Name") }).Single();
        foreach (var s in data.Elements("Subscription"))
            Subscriptions.Add(new Subscription { Id = (int)s.Attribute("Id"), App = (string)s.Attribute("App"), Model = (string)s.Attribute("Model"), SourceSite = SiteOf((string)s.Attribute("Source")), TargetSite = SiteOf((string)s.Attribute("Target")),
                LastDataUpload = LoadedState, LastCompletedDataUpload = LoadedState });
        foreach (var p in data.Elements("Publication"))
            Publications.Add(new Publication { App = (string)p.Attribute("App"), SourceSite = SiteOf((string)p.Attribute("Source")) });
    }

    // The source sites' rows in the data file count as uploaded when the stand-in starts.
    private static readonly SessionState LoadedState = new() { OperationTime = DateTime.Now, ErrorMessage = "" };

    public string ModelXml(string name) => data.Elements("Model").Single(m => (string)m.Attribute("Name") == name).ToString();

    public string PublicationModel(Publication publication) => ModelXml((string)data.Elements("Publication").Single(p => (string)p.Attribute("App") == publication.App).Attribute("Model"));

    public IEnumerable<XElement> Rows(int source, string table) =>
        data.Elements("Rows").Where(r => (int)r.Attribute("Source") == source && string.Equals((string)r.Attribute("Table"), table, StringComparison.OrdinalIgnoreCase)).SelectMany(r => r.Elements());
}

public class SyncService(SyncData data, IHttpContextAccessor http) : ISyncService
{
    private static byte[] Stamp(long value) => BitConverter.GetBytes(value).Reverse().ToArray();

    private static long Stamp(byte[] value) => value == null || value.Length == 0 ? 0 : BitConverter.ToInt64(value.Reverse().ToArray());

    // A call without a bearer token, or with an empty one, is refused.
    private void Authorize()
    {
        var header = http.HttpContext?.Request.Headers.Authorization.ToString() ?? "";
        if (!header.StartsWith("Bearer ") || string.IsNullOrWhiteSpace(header[7..]))
            throw new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.Unauthenticated, "Chybí přístupový token."));
    }

    private SyncData.Session SessionOf(Guid uid)
    {
        lock (data) return data.Sessions.TryGetValue(uid, out var session) ? session : throw new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.NotFound, "Neznámá relace " + uid));
    }

    public ValueTask<List<Subscription>> GetSubscriptionsAsync()
    {
        Authorize();
        lock (data) return ValueTask.FromResult(data.Subscriptions.ToList());
    }

    public ValueTask<DownloadSession> StartDownloadWithVersionAsync(StartDownloadRequest request)
    {
        Authorize();
        lock (data)
        {
            var subscription = data.Subscriptions.FirstOrDefault(s => s.App == request.appCode && s.SourceSite.Id == request.sourceSite)
                ?? throw new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.NotFound, $"Zdroj {request.sourceSite} aplikace {request.appCode} neexistuje."));
            var uid = Guid.NewGuid();
            data.Sessions[uid] = new SyncData.Session { Subscription = subscription };
            return ValueTask.FromResult(new DownloadSession { SessionUID = uid, Model = data.ModelXml(subscription.Model) });
        }
    }

    public async IAsyncEnumerable<DownloadData> DownloadAsync(DownloadRequest request)
    {
        Authorize();
        var session = SessionOf(request.sessionUID);
        var table = request.tableName.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? request.tableName[4..] : request.tableName;
        var after = Stamp(request.timeStamp);
        var rows = data.Rows(session.Subscription.SourceSite.Id, table).Where(r => (long)r.Attribute("SyncTST") > after).OrderBy(r => (long)r.Attribute("SyncTST")).ToList();
        foreach (var buffer in rows.Chunk(Math.Max(1, request.bufferSize)))
        {
            var xml = new XElement("Root", buffer.Select(r => new XElement(request.tableName, r.Attributes().Where(a => a.Name != "SyncTST"))));
            yield return new DownloadData { Xml = xml.ToString(SaveOptions.DisableFormatting), LastTimeStamp = Stamp((long)buffer.Last().Attribute("SyncTST")) };
            await Task.Yield();
        }
    }

    public ValueTask EndDownloadAsync(EndDownloadRequest request)
    {
        Authorize();
        var session = SessionOf(request.sessionUID);
        lock (data) session.Subscription.LastDownload = session.Subscription.LastCompletedDownload = new SessionState { OperationTime = DateTime.Now, ErrorMessage = "" };
        return ValueTask.CompletedTask;
    }

    public ValueTask<List<Publication>> GetPublicationsAsync()
    {
        Authorize();
        lock (data) return ValueTask.FromResult(data.Publications.ToList());
    }

    public ValueTask<UploadSession> StartUploadAsync(StartUploadRequest request)
    {
        Authorize();
        lock (data)
        {
            var publication = data.Publications.FirstOrDefault(p => p.App == request.app)
                ?? throw new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.NotFound, $"Publikace aplikace {request.app} neexistuje."));
            var uid = Guid.NewGuid();
            data.Sessions[uid] = new SyncData.Session { Publication = publication };
            return ValueTask.FromResult(new UploadSession { SessionUID = uid, Model = data.PublicationModel(publication), LastTimeStamp = data.UploadStamps.GetValueOrDefault(publication.App, new byte[8]) });
        }
    }

    public ValueTask UploadAsync(UploadRequest request)
    {
        Authorize();
        var session = SessionOf(request.sessionUID);
        var rows = XElement.Parse("<Root>" + request.data + "</Root>").Elements().ToList();
        lock (data)
        {
            if (!session.Uploaded.TryGetValue(request.tableName, out var list)) session.Uploaded[request.tableName] = list = new();
            list.AddRange(rows);
            var folder = Directory.CreateDirectory(Path.Combine(data.UploadFolder, request.sessionUID.ToString()));
            new XElement("Root", list).Save(Path.Combine(folder.FullName, request.tableName + ".xml"));
        }
        return ValueTask.CompletedTask;
    }

    public ValueTask EndUploadAsync(EndUploadRequest request)
    {
        Authorize();
        var session = SessionOf(request.sessionUID);
        lock (data)
        {
            data.UploadStamps[session.Publication.App] = request.timeStamp;
            session.Publication.LastUpload = session.Publication.LastCompletedUpload = new SessionState { OperationTime = DateTime.Now, ErrorMessage = "" };
        }
        return ValueTask.CompletedTask;
    }

    public ValueTask LogSessionErrorAsync(LogSessionErrorRequest request)
    {
        Authorize();
        var session = SessionOf(request.sessionUID);
        var state = new SessionState { OperationTime = DateTime.Now, ErrorMessage = request.ErrorMessage };
        lock (data)
        {
            if (session.Subscription != null) session.Subscription.LastDownload = state;
            else session.Publication.LastUpload = state;
        }
        return ValueTask.CompletedTask;
    }
}
