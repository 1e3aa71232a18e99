/*
 * Maps one level of an asset hierarchy. Each level belongs to a hierarchy by AssetHierarchyID, and
 * levels stack through the nullable parent level ID, where null marks a level with no parent.
 */
namespace NormeTix.Models
{
	public class AssetHierarchyLevel : ITable
	{
        public const string TableNameConst = "AssetHierarchyLevel";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public string Name { get; set; }
		public int AssetHierarchyID { get; set; }
		public int? ParentAssetHierarchyLevelID { get; set; }
	}
}
