/*
 * Attaches an asset to an asset hierarchy item. The asset is held both as the numeric AssetID and
 * as the AssetUniqueID string, with a nullable LastSync beside Status and Modified.
 */
namespace NormeTix.Models
{
	public class AssetHierarchyItemAsset : ITableUploadable
	{
        public const string TableNameConst = "AssetHierarchyItemAsset";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public long? LastSync { get; set; }
		public string UniqueID { get; set; }
		public int AssetHierarchyItemID { get; set; }
		public int AssetID { get; set; }
        public string AssetUniqueID { get; set; }
    }
}
