/*
 * Event data pairing an inspection with an optional InspectionStatus and a PauseTracking flag.
 */
using System;

namespace NormeTix
{
    public class StatusChangedEventArgs : EventArgs
    {
        public Models.Inspection Inspection { get; set; }
        public DatabaseValue.InspectionStatus? InspectionStatus { get; set; }
        public bool PauseTracking { get; set; }
    }
}
