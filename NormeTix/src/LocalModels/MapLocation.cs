/*
 * Describes one geometry to show on a map, with an optional colour, highlight and marker flags, a
 * unique id and an optional chainage range.
 */
using System.Drawing;
using NetTopologySuite.Geometries;

namespace NormeTix.LocalModels
{
    public class MapLocation
    {
        public Geometry Geometry { get; set; }
        public bool ShowMarkerOnMap { get; set; }
        public Color? Colour { get; set; }
        public bool IsHighlighted { get; set; }
        public string UniqueID { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
    }
}
