/*
 * Holds one asset group row for SQLite storage and JSON exchange, with a name and optional company
 * and asset type links.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetGroup : ITable
    {
		public const string TableNameConst = "AssetGroup";
		public string TableName => TableNameConst;
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
		[JsonProperty("ModifiedUserID")]
		public int ModifiedUserID { get; set; }
		[JsonProperty("Name")]
		public string Name { get; set; }
		/// <summary>
		/// Both links are nullable, so a group can have no company or no asset type.
		/// </summary>
		[JsonProperty("CompanyID")]
		public int? CompanyID { get; set; }
		[JsonProperty("AssetTypeID")]
		public int? AssetTypeID { get; set; }
        /// <summary>
        /// Shows just Name in lists and pickers, so the text is null when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
