/*
 * Stores one planner entry as a SQLite row: a time window from FromDatetime to ToDatetime,
 * optionally for one user, pointing at a record in another table by SourceTableName and
 * SourceTableID.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Planner : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Planner";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Planner()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int? UserID { get; set; }
        public string SourceTableName { get; set; }
        public int SourceTableID { get; set; }
        /// <summary>
        /// Both ends of the window are non-nullable longs, and nothing here checks that
        /// FromDatetime comes before ToDatetime.
        /// </summary>
        public long FromDatetime { get; set; }
        public long ToDatetime { get; set; }       
        #endregion

    }
}
