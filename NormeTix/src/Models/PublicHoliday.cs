/*
 * Stores one named public holiday for a company, with its day held as a long in Date.
 * PublicHolidayContract rows tie holidays to contracts.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class PublicHoliday : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "PublicHoliday";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public PublicHoliday()
        {

        }

        #endregion

        #region Properties

        public string Name { get; set; }        
        public long Date { get; set; }        
        public int CompanyID { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }        
        #endregion

        /// <summary>
        /// Returns Name, giving null when no name is set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
