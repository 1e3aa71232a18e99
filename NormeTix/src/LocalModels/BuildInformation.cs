/*
 * Plain mutable fields for one build: name, device, status, progress counters, start and finish
 * times, current message and download URL.
 */
using System;

namespace NormeTix.LocalModels
{
    public class BuildInformation
    {
        public bool Found;
        public string Name;
        public string DeviceID;
        public int CurrentProgress;
        public int TotalProgress;
        public DateTime? StartDate;
        public DateTime? FinishDate;
        public string CurrentMessage;
        public string DownloadURL;
        public BuildStatus? BuildStatus;
    }
}
