/*
 * A sqlite-net row with the same columns as CustomModuleLink, tying an inspection to a source row
 * in a named table with a SortOrder.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CustomModuleParent : ITableUploadable
    {
        public const string TableNameConst = "CustomModuleParent";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        /// <summary>
        /// Inspection and source are each kept both as an int id and as a UniqueID string.
        /// </summary>
        public int InspectionID { get; set; }
        public string InspectionUniqueID { get; set; }
        public string SourceTableName { get; set; }
        public int SourceTableID { get; set; }
        public string SourceTableUniqueID { get; set; }
        public int SortOrder { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }

    }
}
