using SQLite;
namespace NormeTix.Models
{
    /// <summary>
    /// SQLite row tying an ACL item action to a company, with a CanModifyPermission flag. It also
    /// carries the shared status and modification fields, keyed by _id.
    /// </summary>
    public class ACLItemActionCompany : ITable
    {
        public const string TableNameConst = "ACLItemActionCompany";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public int AclItemActionID { get; set; }
        public int CompanyID { get; set; }
        public bool CanModifyPermission { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
