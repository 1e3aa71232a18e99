/*
 * Stores one named value belonging to a setting, linked by SettingID, and tied to some record
 * through RecordID. The table that RecordID refers to is not recorded in the row.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class SettingList : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "SettingList";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public SettingList()
        {

        }

        #endregion

        #region Properties

        public int SettingID { get; set; }        
        public string Name { get; set; }        
        /// <summary>
        /// RecordID is a non-nullable int, so it reads 0 when not set.
        /// </summary>
        public int RecordID { get; set; }        
        public string Value { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public string UniqueID { get; set; }        
        public long? LastSync { get; set; }        
        #endregion

    }
}
