/*
 * Holds one located result: an asset together with its road, stored location, carriageway,
 * optional chainage, coordinate and optional distance, with no behaviour of its own.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;

namespace NormeTix.Data.DataServices.Location
{
    public class LocationDetail
    {
        public IAssetCore Asset { get; set; }
        public Road Road { get; set; }
        public AssetLocationWithWkb AssetLocation { get; set; }
        public Carriageway Carriageway { get; set; }
        public int? Chainage { get; set; }
        public Coordinate Coordinate { get; set; }
        public double? Distance { get; set; }
    }
}
