/*
 * Stores a road category for a road as an uploadable SQLite row, optionally for one contract. The
 * span is held separately for the forward and reverse directions as nullable chainage from and to
 * values.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class RoadClass : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "RoadClass";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public RoadClass()
        {

        }

        #endregion

        #region Properties

        public int RoadID { get; set; }        
        /// <summary>
        /// Each of the four chainage columns is nullable, so a row can give a span in one direction
        /// only.
        /// </summary>
        public int? ChainageFromForward { get; set; }        
        public int? ChainageToForward { get; set; }        
        public int? ChainageFromReverse { get; set; }        
        public int? ChainageToReverse { get; set; }        
        public int Category { get; set; }        
        public int? ContractID { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public long? LastSync { get; set; }        
        public string UniqueID { get; set; }        
        #endregion

    }
}
