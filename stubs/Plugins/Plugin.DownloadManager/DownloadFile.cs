// Stand-in for Plugin.DownloadManager: one download.
using System.ComponentModel;
using System.Threading;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public class DownloadFile : IDownloadFile
    {
        private DownloadFileStatus _status;
        private float _totalBytesExpected;
        private float _totalBytesWritten;

        /// <summary>
        /// Keeps only the url, whereas the library's download file also carries the request headers
        /// given when it is created.
        /// </summary>
        public DownloadFile(string url)
        {
            Url = url;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        internal CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        public DownloadFileStatus Status
        {
            get => _status;
            internal set { _status = value; Changed(nameof(Status)); }
        }

        public float TotalBytesExpected
        {
            get => _totalBytesExpected;
            internal set { _totalBytesExpected = value; Changed(nameof(TotalBytesExpected)); }
        }

        public float TotalBytesWritten
        {
            get => _totalBytesWritten;
            internal set { _totalBytesWritten = value; Changed(nameof(TotalBytesWritten)); }
        }

        private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
