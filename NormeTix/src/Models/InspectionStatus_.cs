/*
 * Records one status change of an inspection, with the date of the change and an optional GPS
 * position.
 */
namespace NormeTix.Models
{
    using SQLite;

    /// <summary>
    /// Maps the class to the InspectionStatus table, matching TableNameConst. Without this,
    /// sqlite-net would use the class name, trailing underscore included.
    /// </summary>
    [Table("InspectionStatus")]
    public class InspectionStatus_ : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionStatus";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionID { get; set; }
        /// <summary>
        /// Holds the inspection's status value, separate from the row's own Status column below.
        /// </summary>
        public int InspectionStatus { get; set; }
        public long StatusDate { get; set; }
        public decimal? GPSLat { get; set; }
        public decimal? GPSLong { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public string InspectionUniqueID { get; set; }
    }
}
