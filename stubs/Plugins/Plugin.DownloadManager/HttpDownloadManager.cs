// Stand-in for Plugin.DownloadManager: the queue of downloads, each one fetched over HTTP to the
// path that PathNameForDownloadedFile gives (else the app's data folder), raising its status and
// bytes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;
using Plugins;

namespace Plugin.DownloadManager
{
    public class HttpDownloadManager : IDownloadManager
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly List<IDownloadFile> _queue = new List<IDownloadFile>();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IEnumerable<IDownloadFile> Queue
        {
            get { lock (_queue) return _queue.ToList(); }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        /// <summary>
        /// In this stub, mobileNetworksEnabled is ignored and the file is fetched over HttpClient,
        /// whereas the plugin's Android manager uses the platform download service and limits it to
        /// the allowed networks.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworksEnabled = true)
        {
            var download = (DownloadFile)file;
            lock (_queue) _queue.Add(file);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
            Task.Run(() => Fetch(download));
        }

        public void Abort(IDownloadFile file) => ((DownloadFile)file).Cancellation.Cancel();

        private async Task Fetch(DownloadFile file)
        {
            DownloadFileStatus status;
            try
            {
                var path = PathNameForDownloadedFile?.Invoke(file) ?? Path.Combine(Device.DataFolder, Path.GetFileName(new Uri(file.Url).LocalPath));
                file.Status = DownloadFileStatus.RUNNING;
                using (var response = await Client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, file.Cancellation.Token))
                {
                    response.EnsureSuccessStatusCode();
                    file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    using (var source = await response.Content.ReadAsStreamAsync(file.Cancellation.Token))
                    using (var target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, file.Cancellation.Token)) > 0)
                        {
                            await target.WriteAsync(buffer.AsMemory(0, read), file.Cancellation.Token);
                            file.TotalBytesWritten += read;
                        }
                    }
                }
                status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception)
            {
                status = file.Cancellation.IsCancellationRequested ? DownloadFileStatus.CANCELED : DownloadFileStatus.FAILED;
            }
            lock (_queue) _queue.Remove(file);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, file));
            file.Status = status;
        }
    }
}
