/*
 * Maps a named risk entry of one company, tying an asset type to an asset criticality and an asset
 * condition by ID. ToString returns only Name.
 */
namespace NormeTix.Models
{
	public class AssetRisk : ITable
	{
        public const string TableNameConst = "AssetRisk";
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
		public int AssetTypeID { get; set; }
		public string Name { get; set; }
		public int AssetCriticalityID { get; set; }
		public int AssetConditionID { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
