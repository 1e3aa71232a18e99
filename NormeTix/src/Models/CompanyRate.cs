/*
 * A sqlite-net row for a named rate belonging to a company, with an approval flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CompanyRate : ITable
    {
        public const string TableNameConst = "CompanyRate";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public bool Approval { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }

        /// <summary>
        /// Any string conversion of a rate yields its Name, and null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
