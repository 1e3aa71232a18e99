/*
 * A sqlite-net row giving, for a hazard code and road class, a response expressed as a value and a
 * unit, optionally scoped to a company.
 */
using SQLite;

namespace NormeTix.Models
{
    public class HazardResponse : ITable
    {
        public const string TableNameConst = "HazardResponse";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public string HazardCode { get; set; }
        public string Description { get; set; }
        public int RoadClass { get; set; }
        /// <summary>
        /// ResponseValue counts in the unit held by ResponseUnit, so both must be read together.
        /// </summary>
        public int ResponseValue { get; set; }
        public int ResponseUnit { get; set; }   // 1003 = days, 1004 = months etc.
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int? CompanyID { get; set; }

    }
}
