/*
 * Reads an AssetLocation row with RoadID and the location as bytes added, exposing them through
 * ILocationWithWkb.
 */
using SQLite;
using System.Data.SqlTypes;
using NormeTix.Extensions;

namespace NormeTix.Models.Composite
{
    [Table("AssetLocation")]
    public class AssetLocationWithWkb : AssetLocation, ILocationWithWkb
    {
        public int? RoadID { get; set; }

        public byte[] LocationWkb { get; set; }
    }
}
