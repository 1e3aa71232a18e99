using SQLite;
namespace NormeTix.Models
{
    /// <summary>
    /// SQLite row recording whether an ACL item action is Allowed for a company, keyed by _id. It
    /// also carries the shared status and last-modified fields used by the other ACL models.
    /// </summary>
    public class ACLItemActionPermissionCompany : ITable
    {
        public const string TableNameConst = "ACLItemActionPermissionCompany";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ACLItemActionID { get; set; }
        public int CompanyID { get; set; }
        public bool Allowed { get; set; }
    }
}
