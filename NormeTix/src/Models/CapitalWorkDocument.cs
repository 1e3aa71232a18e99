/*
 * Attaches a document to a capital work, both by numeric DocumentID and by DocumentUniqueID. It
 * also holds an optional Group number and a nullable LastSync next to Modified.
 */
namespace NormeTix.Models
{
	public class CapitalWorkDocument : ITableUploadable
	{
        public const string TableNameConst = "CapitalWorkDocument";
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
        public int CapitalWorkID { get; set; }
        public int DocumentID { get; set; }
        public int? Group { get; set; }
        public long? LastSync { get; set; }
        public string DocumentUniqueID { get; set; }
    }
}
