/*
 * Event data for a dragged map marker: its view model plus the coordinates before and after the
 * drag.
 */
using System;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public class MapViewModelMarkerDraggedCommandEventArgs : EventArgs
    {
        public IMapItemViewModel ViewModel { get; set; }

        public Coordinate OldCoordinate { get; set; }
        
        public Coordinate Coordinate { get; set; }
    }
}
