/*
 * Stores one named region row, optionally tied to a company through the nullable CompanyID.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Region : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Region";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Region()
        {

        }

        #endregion

        #region Properties

        public string Name { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public int? CompanyID { get; set; }        
        #endregion

        /// <summary>
        /// Returns Name, so converting a Region to text gives its name, or null when the name is
        /// unset.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
