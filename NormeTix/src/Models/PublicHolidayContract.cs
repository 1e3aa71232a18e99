/*
 * Links one public holiday to one contract as a SQLite row through the non-nullable
 * PublicHolidayID and ContractID columns. A holiday shared by several contracts needs one row per
 * contract.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class PublicHolidayContract : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "PublicHolidayContract";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public PublicHolidayContract()
        {

        }

        #endregion

        #region Properties

        public int PublicHolidayID { get; set; }        
        public int ContractID { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        #endregion

    }
}
