/*
 * Links one asset to one document for SQLite storage and JSON exchange, and implements
 * ITableUploadable as well as ITable.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
    public class AssetDocument : ITableUploadable, ITable
    {
		public const string TableNameConst = "AssetDocument";
		public string TableName => TableNameConst;
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
		[JsonProperty("ModifiedUserID")]
		public int ModifiedUserID { get; set; }
		[JsonProperty("UniqueID")]
		public string UniqueID { get; set; }
		[JsonProperty("AssetID")]
		public int AssetID { get; set; }
		[JsonProperty("DocumentID")]
		public int DocumentID { get; set; }
		[JsonProperty("Group")]
		public int? Group { get; set; }
		/// <summary>
		/// Nullable, so a row can exist without a recorded LastSync value.
		/// </summary>
		[JsonProperty("LastSync")]
		public long? LastSync { get; set; }

		/// <summary>
		/// These hold the unique-ID form of the two links next to AssetID and DocumentID; nothing
		/// in this class keeps the two forms in agreement.
		/// </summary>
		[JsonProperty("AssetUniqueID")]
		public string AssetUniqueID { get; set; }
		[JsonProperty("DocumentUniqueID")]
		public string DocumentUniqueID { get; set; }
	}
}
