/*
 * Assigns a reference item to an asset under a given asset definition. It also carries a UniqueID
 * and a nullable LastSync alongside the Status, Modified and ModifiedUserID columns.
 */
namespace NormeTix.Models
{
	public class AssetReferenceItem : ITableUploadable
	{
        public const string TableNameConst = "AssetReferenceItem";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public string UniqueID { get; set; }
		public int AssetID { get; set; }
		public int AssetDefinitionID { get; set; }
		public int ReferenceItemID { get; set; }
		public long? LastSync { get; set; }
	}
}
