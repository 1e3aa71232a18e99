/*
 * A sqlite-net row for a named, described job filter of a company, with its Filter text and an
 * optional SystemUserID.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CustomJobFilter : ITable
    {
        public const string TableNameConst = "CustomJobFilter";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string ModifiedDeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Null leaves the filter tied to no single user.
        /// </summary>
        public int? SystemUserID { get; set; }
        public int CompanyID { get; set; }
        public string Filter { get; set; }
    }
}
