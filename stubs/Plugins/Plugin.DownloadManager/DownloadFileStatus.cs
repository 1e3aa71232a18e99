// Stand-in for Plugin.DownloadManager: where a download stands.
namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        RUNNING,
        COMPLETED,
        CANCELED,
        FAILED
    }
}
