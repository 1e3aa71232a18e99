/*
 * SQLite row linking a system user to an ACL group by their IDs, keyed by _id. It also holds the
 * status and last-modified fields shared by the other ACL models.
 */
using SQLite;
namespace NormeTix.Models
{
    public class ACLGroupMembership : ITable
    {
        public const string TableNameConst = "ACLGroupMembership";
        public string TableName => TableNameConst;

        [PrimaryKey]
        public int _id { get; set; }
        public int SystemUserID { get; set; }
        public int ACLGroupID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
