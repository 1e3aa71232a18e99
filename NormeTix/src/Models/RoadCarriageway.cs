/*
 * Stores one carriageway of a road as an uploadable SQLite row, bounded by StartTDI and EndTDI,
 * with a DualCarriageway flag.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class RoadCarriageway : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "RoadCarriageway";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public RoadCarriageway()
        {

        }

        #endregion

        #region Properties

        public int RoadID { get; set; }        
        public int Carriageway { get; set; }        
        /// <summary>
        /// StartTDI and EndTDI are non-nullable ints, so each row has both bounds, and each reads 0
        /// when unset. Nothing here checks their order.
        /// </summary>
        public int StartTDI { get; set; }        
        public int EndTDI { get; set; }        
        public bool DualCarriageway { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public long? LastSync { get; set; }        
        public string UniqueID { get; set; }        
        #endregion

    }
}
