/*
 * Attaches one inspection type to a route entry identified by InspectionRouteRoadID. A single
 * entry can carry several types by using several rows.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionRouteRoadInspectionType : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionRouteRoadInspectionType";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionRouteRoadID { get; set; }
        public int InspectionTypeID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
    }
}
