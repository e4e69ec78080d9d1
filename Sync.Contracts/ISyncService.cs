/*
 * Declares the code-first gRPC contract of the sync service, which lists subscriptions and
 * publications and runs download and upload sessions. StartDownloadWithVersionAsync and
 * StartUploadAsync hand out a SessionUID, which later requests of that session and
 * LogSessionErrorAsync carry back. DownloadAsync streams its buffers.
 */
using ProtoBuf.Grpc.Configuration;

namespace Sync.Contracts
{
    /// <summary>
    /// The central sync service, code-first over gRPC (protobuf-net.Grpc).
    /// </summary>
    [Service("Sync.SyncService")]
    public interface ISyncService
    {
        ValueTask<List<Subscription>> GetSubscriptionsAsync();

        ValueTask<DownloadSession> StartDownloadWithVersionAsync(StartDownloadRequest request);

        IAsyncEnumerable<DownloadData> DownloadAsync(DownloadRequest request);

        ValueTask EndDownloadAsync(EndDownloadRequest request);

        ValueTask<List<Publication>> GetPublicationsAsync();

        ValueTask<UploadSession> StartUploadAsync(StartUploadRequest request);

        ValueTask UploadAsync(UploadRequest request);

        ValueTask EndUploadAsync(EndUploadRequest request);

        ValueTask LogSessionErrorAsync(LogSessionErrorRequest request);
    }
}
