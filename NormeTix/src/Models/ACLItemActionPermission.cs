using SQLite;
namespace NormeTix.Models
{
    /// <summary>
    /// SQLite row recording whether an ACL item action is Allowed for an ACL group, keyed by _id.
    /// SystemUserID is nullable, so a row need not name a system user.
    /// </summary>
    public class ACLItemActionPermission : ITable
    {
        public const string TableNameConst = "ACLItemActionPermission";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public int ACLItemActionID { get; set; }
        public int ACLGroupID { get; set; }
        public bool Allowed { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int? SystemUserID { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
