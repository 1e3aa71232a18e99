/*
 * Location row for a job or capital work: road, asset location, carriageway and geometry as WKB
 * bytes. It keeps both the asset location's chainage range and the job's own range. Unlike
 * InspectionLocation, it implements no interface.
 */
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using NormeTix.Services;
using NetTopologySuite.IO;
using NormeTix.Extensions;
using static NormeTix.DatabaseValue;

namespace NormeTix.Models.Composite
{
    public class JobLocation
    {
        public int? RoadID { get; set; }
        public int AssetID { get; set; }
        public int AssetLocationID { get; set; }
        public int? JobID { get; set; }
        public int? CapitalWorkID { get; set; }
        public DatabaseValue.Carriageway? Carriageway { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public int? JobChainageFrom { get; set; }
        public int? JobChainageTo { get; set; }
        public byte[] LocationWkb { get; set; }
    }
}
