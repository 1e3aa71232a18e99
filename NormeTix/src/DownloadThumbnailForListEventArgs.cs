/*
 * Event data holding one integer Index for thumbnail-for-list download events.
 */
using System;

namespace NormeTix
{
    public class DownloadThumbnailForListEventArgs : EventArgs
    {
        public int Index { get; set; }
    }
}
