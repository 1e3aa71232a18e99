/*
 * Holds one asset condition row for SQLite storage and JSON exchange, with an optional sort order
 * and an optional integer value.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetCondition : ITable
    {
		public const string TableNameConst = "AssetCondition";
		public string TableName => TableNameConst;
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
		[JsonProperty("ModifiedUserID")]
		public int ModifiedUserID { get; set; }
		[JsonProperty("CompanyID")]
		public int CompanyID { get; set; }
		[JsonProperty("Name")]
		public string Name { get; set; }
		[JsonProperty("SortOrder")]
		public int? SortOrder { get; set; }
		[JsonProperty("Value")]
		public int? Value { get; set; }
        /// <summary>
        /// Shows just Name in lists and pickers, so the text is null when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
