// Stand-in for Plugin.DownloadManager: the queue of downloads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Plugin.DownloadManager.Abstractions
{
    public interface IDownloadManager
    {
        /// <summary>Gives the path each download is written to.</summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IEnumerable<IDownloadFile> Queue { get; }
        event NotifyCollectionChangedEventHandler CollectionChanged;
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworksEnabled = true);
        void Abort(IDownloadFile file);
    }
}
