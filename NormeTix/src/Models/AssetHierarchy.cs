/*
 * Holds one named hierarchy row with an id, a status and audit columns. Its only logic is
 * ToString, which returns Name.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    /// <summary>
    /// CompanyID is required here, while CreatedCompanyID is optional and is kept separately.
    /// </summary>
    public class AssetHierarchy : ITable
    {
		public const string TableNameConst = "AssetHierarchy";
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
		[JsonProperty("CompanyID")]
		public int CompanyID { get; set; }
		[JsonProperty("CreatedCompanyID")]
		public int? CreatedCompanyID { get; set; }
        public override string ToString()
        {
            // Gives null rather than an empty string when Name is unset, so callers that format
            // the result must allow for null.
            return Name;
        }
    }
}
