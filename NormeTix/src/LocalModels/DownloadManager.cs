/*
 * Static holder for the download manager. It defaults lazily to CrossDownloadManager.Current, and
 * the setter can swap in another implementation, such as a test double.
 */
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix.LocalModels
{
    public static class DownloadManager
    {
        private static IDownloadManager _manager;
        public static IDownloadManager Instance
        {
            get
            {
                return _manager ?? (_manager = CrossDownloadManager.Current);
            }
            set
            {
                _manager = value;
            }
        }
    }
}
