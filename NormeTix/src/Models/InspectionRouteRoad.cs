/*
 * Places one road or asset on an inspection route, with its position, coverage options and an
 * optional primary inspection type.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionRouteRoad : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionRouteRoad";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionRouteID { get; set; }
        public int? ContractRoadID { get; set; }
        /// <summary>
        /// Position of this entry within its route; nothing in this class keeps the values unique
        /// per route.
        /// </summary>
        public int SortOrder { get; set; }
        /// <summary>
        /// EntireRoad and BothDirections are nullable here, unlike on Inspection, so an unset value
        /// stays distinct from false.
        /// </summary>
        public bool? EntireRoad { get; set; }
        public bool? BothDirections { get; set; }
        public int? Carriageway { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public int AssetID { get; set; }
        public int? PrimaryInspectionTypeID { get; set; }
    }
}
