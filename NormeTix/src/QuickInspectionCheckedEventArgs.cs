/*
 * Event data carrying one flag, DisableLocationLoadingOverlay, which is false by default.
 */
using System;

namespace NormeTix
{
    public class QuickInspectionCheckedEventArgs : EventArgs
    {
        public bool DisableLocationLoadingOverlay { get; set; } = false;
    }
}
