/*
 * Carries two outcome flags: overall success, and whether an upload was attempted or awaits
 * inspection.
 */
namespace NormeTix.Services
{
    public class UploadAndDeleteResult
    {
        public bool Success { get; set; }

        public bool UploadAttemptedOrWaitingForInspection { get; set; }
    }
}
