/*
 * Records where one asset, tied by AssetID, lies: an optional carriageway, an optional chainage
 * range from ChainageFrom to ChainageTo, and a Location blob.
 */
namespace NormeTix.Models
{
    public class AssetLocation : ITableUploadable
    {
        public const string TableNameConst = "AssetLocation";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public int AssetID { get; set; }
        public int? Carriageway { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public long? LastSync { get; set; }
        /// <summary>
        /// Stored as a raw byte array column; nothing in this class reads or builds its contents.
        /// </summary>
        public byte[] Location { get; set; }
    }
}
