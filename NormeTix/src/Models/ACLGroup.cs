/*
 * SQLite row model for an access-control group, keyed by _id, that exposes its fixed table name
 * through ITable. CompanyID is nullable, so a group row may carry no company.
 */
using SQLite;
namespace NormeTix.Models
{
    public class ACLGroup : ITable
    {
        public const string TableNameConst = "ACLGroup";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool CanModify { get; set; }
        public int? CompanyID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
