/*
 * Holds one asset class row, mapped to a SQLite table through sqlite-net attributes and to
 * same-named JSON keys through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetClass : ITable
    {
		public const string TableNameConst = "AssetClass";
		/// <summary>
		/// Returns the constant, so every instance reports the same table name.
		/// </summary>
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
    }
}
