/*
 * Records that one asset type pairs with another as parent and child within a company. The AutoAdd
 * flags are stored per pairing, so the same child type can behave differently under different
 * parents.
 */
namespace NormeTix.Models
{
	public class AssetTypeParent : ITable
	{
        public const string TableNameConst = "AssetTypeParent";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int CompanyID { get; set; }
        public int ParentAssetTypeID { get; set; }
        public int ChildAssetTypeID { get; set; }
        public bool AutoAddParentToJob { get; set; }
        public bool AutoAddChildToJob { get; set; }
    }
}
