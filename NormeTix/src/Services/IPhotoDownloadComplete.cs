/*
 * Download completion payload holding a photo id, a success flag, a message and an optional
 * destination PhotoType.
 */
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    public interface IPhotoDownloadComplete
    {
        int PhotoId { get; set; }
        bool Success { get; set; }
        string Message { get; set; }
        PhotoType? DestinationImageType { get; set; }
    }
}
