/*
 * A sqlite-net row linking an inspection to a row in another table, named by SourceTableName, with
 * a SortOrder for placing it among others.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CustomModuleLink : ITableUploadable
    {
        public const string TableNameConst = "CustomModuleLink";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        /// <summary>
        /// Each end is recorded twice, as an int id and as a UniqueID string.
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
