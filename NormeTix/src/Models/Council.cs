/*
 * A sqlite-net row for a council with a name, a code and an optional CompanyID.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Council : ITable
    {
        public const string TableNameConst = "Council";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string Code { get; set; }
        public int? CompanyID { get; set; }

        /// <summary>
        /// String conversion of a council yields its Name, or null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
