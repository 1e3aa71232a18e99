/*
 * A sqlite-net row for a contract: name, specification, email, region and an ETSEnabled flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Contract : ITable
    {
        public const string TableNameConst = "Contract";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int SpecificationID { get; set; }
        public string Email { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int RegionID { get; set; }
        public bool ETSEnabled { get; set; }

        /// <summary>
        /// String conversion of a contract yields its Name, or null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
