/*
 * Event data carrying one NetTopologySuite Coordinate.
 */
using System;
using NetTopologySuite.Geometries;

namespace NormeTix
{
    public class NavigateEventArgs: EventArgs
    {
        public Coordinate Coordinates { get; set; }
    }
}
