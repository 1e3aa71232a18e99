/*
 * Manages pending auto-pilot images: adding them from bytes, optionally linked to an inspection,
 * then uploading and deleting, with a pending count and an uploading flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface IAutoPilotService
    {
        Task ConfirmStorageExists();
        Task AddImagesFromBytes(List<ImageBytesAndMetadata> photos, bool upload, int? inspectionId, string inspectionUniqueId);
        Task<UploadAndDeleteResult> UploadAndDelete(bool uploadIfMinimumPendingNotMet = false);
        Task CheckForPendingAutoPilotImages();
        bool AreTherePendingUploads();
        int GetPendingCount();
        bool Uploading { get; }
    }
}
