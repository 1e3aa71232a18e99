/*
 * SQLite row for a named access-control item belonging to a company, keyed by _id. SourceTableName
 * and SourceTableID are nullable and start as null, so rows need not set them.
 */
using SQLite;
namespace NormeTix.Models
{
    public class ACLItem : ITable
    {       
        public const string TableNameConst = "ACLItem";
        public string TableName => TableNameConst;

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string Name { get; set; }
        public int CompanyID { get; set; }
        public string SourceTableName { get; set; } = null;
        public int? SourceTableID { get; set; } = null;
    }
}
