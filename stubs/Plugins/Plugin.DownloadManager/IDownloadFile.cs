// Stand-in for Plugin.DownloadManager: one download, telling of its status and bytes as they
// change.
using System.ComponentModel;

namespace Plugin.DownloadManager.Abstractions
{
    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }
}
