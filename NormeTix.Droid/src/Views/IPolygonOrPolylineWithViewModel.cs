using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using NetTopologySuite.Geometries;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// A polygon or polyline on the map; its mid-point can carry a marker of its own.
    /// </summary>
    interface IPolygonOrPolylineWithViewModel : IMarkerOrOverlayWithViewModel
    {
        int StrokeColour { get; set; }
        int UnselectedColour { get; set; }
        bool Clickable { get; set; }
        float ZIndex { get; set; }
        Coordinate MidPoint { get; }
        void AddMarkerToMap(GoogleMap map, MarkerOptions markerOptions, string uniqueID);
        void RemoveShapeOnly();
    }
}
