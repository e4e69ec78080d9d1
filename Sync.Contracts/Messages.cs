/*
 * Declares the protobuf-net messages that ISyncService sends and receives. The reports,
 * Subscription and Publication, nest Site and SessionState. The session replies hand out a
 * SessionUID Guid, which the download, upload, end and error requests carry back. On the wire,
 * each property is known by its ProtoMember number, not by its name.
 */
using ProtoBuf;

namespace Sync.Contracts
{
    [ProtoContract]
    public class Site
    {
        /// <summary>
        /// ProtoMember numbers are the field tags on the wire. Renumbering or reusing one breaks
        /// exchange with any peer built from the older numbers, while renaming a property does not.
        /// </summary>
        [ProtoMember(1)] public int Id { get; set; }
        [ProtoMember(2)] public string Name { get; set; }
    }

    /// <summary>
    /// A download or upload as the service recorded it; ErrorMessage is empty when it succeeded.
    /// </summary>
    [ProtoContract]
    public class SessionState
    {
        [ProtoMember(1)] public DateTime OperationTime { get; set; }
        [ProtoMember(2)] public string ErrorMessage { get; set; }
    }

    [ProtoContract]
    public class Subscription
    {
        [ProtoMember(1)] public int Id { get; set; }
        [ProtoMember(2)] public string App { get; set; }
        [ProtoMember(3)] public string Model { get; set; }
        [ProtoMember(4)] public Site SourceSite { get; set; }
        [ProtoMember(5)] public Site TargetSite { get; set; }
        /// <summary>
        /// Each SessionState slot is its own nested message. A slot that is never set is not
        /// written, and it reads back as null, so check it before reading OperationTime.
        /// </summary>
        [ProtoMember(6)] public SessionState LastDownload { get; set; }
        [ProtoMember(7)] public SessionState LastCompletedDownload { get; set; }
        [ProtoMember(8)] public SessionState LastDataUpload { get; set; }
        [ProtoMember(9)] public SessionState LastCompletedDataUpload { get; set; }
    }

    [ProtoContract]
    public class Publication
    {
        [ProtoMember(1)] public string App { get; set; }
        [ProtoMember(2)] public Site SourceSite { get; set; }
        [ProtoMember(3)] public SessionState LastUpload { get; set; }
        [ProtoMember(4)] public SessionState LastCompletedUpload { get; set; }
    }

    [ProtoContract]
    public class StartDownloadRequest
    {
        [ProtoMember(1)] public string appCode { get; set; }
        [ProtoMember(2)] public int sourceSite { get; set; }
        [ProtoMember(3)] public DateTime clientVersion { get; set; }
    }

    [ProtoContract]
    public class DownloadSession
    {
        [ProtoMember(1)] public Guid SessionUID { get; set; }
        [ProtoMember(2)] public string Model { get; set; }
    }

    [ProtoContract]
    public class DownloadRequest
    {
        [ProtoMember(1)] public Guid sessionUID { get; set; }
        [ProtoMember(2)] public string tableName { get; set; }
        [ProtoMember(3)] public byte[] timeStamp { get; set; }
        /// <summary>
        /// A request names one table of the session by tableName. DownloadAsync answers it with a
        /// stream of DownloadData buffers, not with a single reply.
        /// </summary>
        [ProtoMember(4)] public int bufferSize { get; set; }
    }

    /// <summary>
    /// One buffer of rows as &lt;Root&gt;&lt;table .../&gt;&lt;/Root&gt; and the last timestamp it holds.
    /// </summary>
    [ProtoContract]
    public class DownloadData
    {
        [ProtoMember(1)] public string Xml { get; set; }
        [ProtoMember(2)] public byte[] LastTimeStamp { get; set; }
    }

    [ProtoContract]
    public class EndDownloadRequest
    {
        [ProtoMember(1)] public Guid sessionUID { get; set; }
    }

    [ProtoContract]
    public class StartUploadRequest
    {
        [ProtoMember(1)] public string app { get; set; }
    }

    [ProtoContract]
    public class UploadSession
    {
        [ProtoMember(1)] public Guid SessionUID { get; set; }
        [ProtoMember(2)] public string Model { get; set; }
        /// <summary>
        /// Unlike DownloadSession, the upload session also brings a timestamp from the service, and
        /// EndUploadRequest sends a timestamp back when the session closes.
        /// </summary>
        [ProtoMember(3)] public byte[] LastTimeStamp { get; set; }
    }

    [ProtoContract]
    public class UploadRequest
    {
        [ProtoMember(1)] public Guid sessionUID { get; set; }
        [ProtoMember(2)] public string tableName { get; set; }
        /// <summary>
        /// An upload carries a table's rows as a single string per UploadAsync call, whereas a
        /// download arrives as many streamed buffers.
        /// </summary>
        [ProtoMember(3)] public string data { get; set; }
    }

    [ProtoContract]
    public class EndUploadRequest
    {
        [ProtoMember(1)] public Guid sessionUID { get; set; }
        [ProtoMember(2)] public byte[] timeStamp { get; set; }
    }

    [ProtoContract]
    public class LogSessionErrorRequest
    {
        [ProtoMember(1)] public Guid sessionUID { get; set; }
        /// <summary>
        /// Both session types use a Guid SessionUID, so an error can be logged against either kind
        /// of session.
        /// </summary>
        [ProtoMember(2)] public string ErrorMessage { get; set; }
    }
}
