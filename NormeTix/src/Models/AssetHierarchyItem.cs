/*
 * Maps one item of an asset hierarchy, keyed by _id. Items nest through the nullable parent item
 * ID, and each item sits on a hierarchy level.
 */
namespace NormeTix.Models
{
	public class AssetHierarchyItem : ITable
	{
        public const string TableNameConst = "AssetHierarchyItem";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public int AssetHierarchyLevelID { get; set; }
		public int? ParentAssetHierarchyItemID { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public string Description { get; set; }
		public string Reference1 { get; set; }
		public string Reference2 { get; set; }

		public override string ToString()
		{
			// Code is prefixed only when it has visible text: Code "P1" with Name "Pump" gives "P1
			// - Pump", while a blank or whitespace Code gives just "Pump".
			return (string.IsNullOrWhiteSpace(Code) ? string.Empty : Code + " - ") + Name;
		}
	}
}
