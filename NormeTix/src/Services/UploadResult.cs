/*
 * Carries an upload's success flag, whether to show an error message, and uploaded items as
 * strings.
 */
using System.Collections.Generic;

namespace NormeTix.Services
{
    public class UploadResult
    {
        public bool Success { get; set; }
        public bool ShowErrorMessage { get; set; }
        public List<string> Uploaded { get; set; }
    }
}
