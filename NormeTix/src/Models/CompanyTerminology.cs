/*
 * A sqlite-net row giving a company its own DisplayValue text for one terminology entry, keyed by
 * TerminologyID and CompanyID.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CompanyTerminology : ITable
    {
        public const string TableNameConst = "CompanyTerminology";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int TerminologyID { get; set; }
        public int CompanyID { get; set; }
        /// <summary>
        /// Can be null, as with any string column in sqlite-net.
        /// </summary>
        public string DisplayValue { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
