// Stand-in for MvvmCross's location fix: coordinates and when they were taken.
using System;

namespace MvvmCross.Plugin.Location
{
    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
