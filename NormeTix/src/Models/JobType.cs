/*
 * Stores one job type row for a company, with a display colour and optional links to a hazard job
 * type and a parent job type.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class JobType : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobType";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        #endregion

        #region Properties

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public int ActivityType { get; set; }
        public string Colour { get; set; }
        public int? HazardJobTypeID { get; set; }
        public int? ParentJobTypeID { get; set; }
        #endregion

        /// <summary>
        /// Returns Name directly, so converting a JobType to text shows its name. An unset Name
        /// yields null rather than an empty string.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
