/*
 * Messenger message about cloud file transfers. CloudMessageType names the event, and the other
 * properties carry the download item, uploaded or thumbnail document, decimal progress and a
 * success flag.
 */
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class CloudServiceMessage : MvxMessage
    {
        public CloudServiceMessage(object sender) : base(sender) { }
        public enum MessageType
        {
            FileDownloading,
            FileDownloaded,
            FileUploading,
            FileUploaded,
            ThumbnailDownloaded,
        }
        public MessageType CloudMessageType { get; set; }
        public ICloudServiceDownloadItem DownloadItem { get; set; }
        public Document UploadedDocument { get; set; }
        public Document ThumbnailDocument { get; set; }
        public decimal Progress { get; set; }
        public bool Success { get; set; }
    }
}
