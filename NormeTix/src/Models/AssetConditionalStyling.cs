/*
 * Holds one conditional styling rule for SQLite storage and JSON exchange: an operator with two
 * string operands and a pair of colours, tied to an asset type, a contract and an asset
 * definition. SortOrder sets each rule's position among the other rules.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetConditionalStyling : ITable
    {
		public const string TableNameConst = "AssetConditionalStyling";
		public string TableName => TableNameConst;
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
		[JsonProperty("ModifiedUserID")]
		public int ModifiedUserID { get; set; }
		[JsonProperty("AssetTypeID")]
		public int AssetTypeID { get; set; }
		[JsonProperty("ContractID")]
		public int ContractID { get; set; }
		[JsonProperty("AssetDefinitionID")]
		public int AssetDefinitionID { get; set; }
		[JsonProperty("SortOrder")]
		public int SortOrder { get; set; }
		/// <summary>
		/// The operator, both operands and both colours are plain strings; nothing in this class
		/// parses or checks them.
		/// </summary>
		[JsonProperty("Operator")]
		public string Operator { get; set; }
		[JsonProperty("Value1")]
		public string Value1 { get; set; }
		[JsonProperty("Value2")]
		public string Value2 { get; set; }
		[JsonProperty("ForegroundColour")]
		public string ForegroundColour { get; set; }
		[JsonProperty("BackgroundColour")]
		public string BackgroundColour { get; set; }
    }
}
