using SQLite;

namespace NormeTix.Models
{
    /// <summary>
    /// SQLite row for a named action under the ACL item given by AclItemID, with a nullable integer
    /// Value. It also carries the shared status and modification fields.
    /// </summary>
    public class ACLItemAction : ITable
    {
        public const string TableNameConst = "ACLItemAction";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int AclItemID { get; set; }
        public int? Value { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
