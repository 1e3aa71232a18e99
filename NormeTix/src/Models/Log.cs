/*
 * Stores one logged event as a SQLite row: a name, when it was logged, the action taken, and the
 * user and device involved. It is a plain ITable, with no UniqueID or LastSync columns.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Log : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Log";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Log()
        {

        }

        #endregion

        #region Properties

        public string Name { get; set; }
        /// <summary>
        /// DateLogged is a non-nullable long, so an unset value reads as 0.
        /// </summary>
        public long DateLogged { get; set; }
        public string ActionTaken { get; set; }
        public int ModifiedUserID { get; set; }
        public string DeviceID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        #endregion

    }
}
