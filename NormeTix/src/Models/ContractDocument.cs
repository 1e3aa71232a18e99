/*
 * A sqlite-net row attaching a document to a contract, with an optional Group number and the
 * LastSync column of the uploadable rows.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractDocument : ITableUploadable
    {
        public const string TableNameConst = "ContractDocument";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int ContractID { get; set; }
        public int DocumentID { get; set; }
        /// <summary>
        /// Null leaves the document in no group.
        /// </summary>
        public int? Group { get; set; }
        public long? LastSync { get; set; }
    }
}
