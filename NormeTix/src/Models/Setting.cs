/*
 * Stores one named setting value as an uploadable SQLite row. The optional SystemUserID and
 * CompanyID let a setting be tied to a user, a company or neither.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Setting : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Setting";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Setting()
        {

        }

        #endregion

        #region Properties

        public int? SystemUserID { get; set; }        
        public string Name { get; set; }        
        /// <summary>
        /// Value is held as a string whatever kind of setting it belongs to.
        /// </summary>
        public string Value { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public int? CompanyID { get; set; }        
        public string UniqueID { get; set; }        
        public long? LastSync { get; set; }
        #endregion

    }
}
