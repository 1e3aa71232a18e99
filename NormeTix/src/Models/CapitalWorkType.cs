/*
 * Maps a company's capital work type, with its name, description and a background colour string.
 * Like the other uploadable rows here, it also carries a UniqueID and a nullable LastSync.
 */
namespace NormeTix.Models
{
	public class CapitalWorkType : ITableUploadable
	{
        public const string TableNameConst = "CapitalWorkType";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int CompanyID { get; set; }
        public long? LastSync { get; set; }
        public string BackgroundColour { get; set; }
    }
}
