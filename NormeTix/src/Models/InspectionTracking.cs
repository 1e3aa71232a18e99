/*
 * Records one chainage span covered during an inspection, linked to the inspection by both its
 * integer id and its unique id.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionTracking : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionTracking";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionID { get; set; }
        /// <summary>
        /// Both ends are required here, unlike the nullable chainage range on Inspection.
        /// </summary>
        public int ChainageFrom { get; set; }
        public int ChainageTo { get; set; }
        public string InspectionUniqueID { get; set; }
        public long? ActualModified { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
    }
}
