/*
 * Holds a map coordinate with a tolerance radius in meters and a selection-disabling flag.
 */
using MvvmCross.Plugin.Location;

namespace NormeTix.ViewModels
{
    public class PointAndRange
    {
        public MvxCoordinates Coordinates { get; set; }
        public int ToleranceRangeMeters { get; set; }

        public bool DisableSelection { get; set; }
    }
}
