/*
 * Describes one field defined for an asset type: its internal and display names, a numeric field
 * type, a format string, and whether it is required, displayed or usable as a map filter.
 * SortOrder sets its position among the fields of the same type. The nullable ReferenceID and
 * ParentID and the SourceTable string are stored as received.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetDefinition : ITable
    {
		public const string TableNameConst = "AssetDefinition";
		public string TableName => TableNameConst;
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
		[JsonProperty("ModifiedUserID")]
		public int ModifiedUserID { get; set; }
		/// <summary>
		/// Nullable, so a definition need not carry a company.
		/// </summary>
		[JsonProperty("FieldCompanyID")]
		public int? FieldCompanyID { get; set; }
		[JsonProperty("FieldName")]
		public string FieldName { get; set; }
		[JsonProperty("DisplayName")]
		public string DisplayName { get; set; }
		[JsonProperty("Description")]
		public string Description { get; set; }
		/// <summary>
		/// Kept as a raw integer; the meaning of each value is not defined in this class.
		/// </summary>
		[JsonProperty("FieldType")]
		public int FieldType { get; set; }
		[JsonProperty("AssetTypeID")]
		public int AssetTypeID { get; set; }
		[JsonProperty("Required")]
		public bool Required { get; set; }
		[JsonProperty("SortOrder")]
		public int SortOrder { get; set; }
		[JsonProperty("Format")]
		public string Format { get; set; }
		[JsonProperty("AllowFilteringOnMap")]
		public bool AllowFilteringOnMap { get; set; }
		[JsonProperty("ReferenceID")]
		public int? ReferenceID { get; set; }
		[JsonProperty("Display")]
		public bool Display { get; set; }
		[JsonProperty("SourceTable")]
		public string SourceTable { get; set; }
		[JsonProperty("ParentID")]
		public int? ParentID { get; set; }
    }
}
