// Stand-in for Plugin.DownloadManager: its shared instance, which downloads over HTTP to the path
// the app names.
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new HttpDownloadManager();
    }
}
