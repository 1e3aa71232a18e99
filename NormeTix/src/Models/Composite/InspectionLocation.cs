/*
 * Location row for an inspection, with its geometry held as WKB bytes and exposed through
 * ILocationWithWkb so shared location code can handle it. Explicit interface members map the
 * interface's _id and UniqueID onto InspectionID and InspectionUniqueID, and convert Carriageway
 * between the enum and int.
 */
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using NormeTix.Services;
using NetTopologySuite.IO;
using NormeTix.Extensions;
using SQLite;
using NetTopologySuite;
using static NormeTix.DatabaseValue;

namespace NormeTix.Models.Composite
{
    public class InspectionLocation : ILocationWithWkb
    {
        public int? RoadID { get; set; }
        public int AssetID { get; set; }
        public int AssetLocationID { get; set; }
        public int InspectionID { get; set; }
        /// <summary>
        /// Setting _id through the interface overwrites InspectionID, since both use the same
        /// storage.
        /// </summary>
        int ILocationWithWkb._id
        {
            get { return InspectionID; }
            set { InspectionID = value; }
        }
        public string InspectionUniqueID { get; set; }
        string ILocationWithWkb.UniqueID
        {
            get { return InspectionUniqueID; }
            set { InspectionUniqueID = value; }
        }
        public int InspectionGroupID { get; set; }
        public DatabaseValue.Carriageway? Carriageway { get; set; }
        int? ILocationWithWkb.Carriageway
        {
            // The casts accept any int, so a value with no enum name is kept as is, and null stays
            // null.
            get { return (int?)Carriageway; }
            set { Carriageway = (DatabaseValue.Carriageway?)value; }
        }
        public int? OtherDirectionInspectionID { get; set; }
        public DatabaseValue.InspectionStatus? CurrentInspectionStatus { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        /// <summary>
        /// Two chainage ranges are kept: the asset location's range and the inspection's own range.
        /// </summary>
        public int? InspectionChainageFrom { get; set; }
        public int? InspectionChainageTo { get; set; }
        public byte[] LocationWkb { get; set; }
    }
}
