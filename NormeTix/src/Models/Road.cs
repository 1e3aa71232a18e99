/*
 * Stores one road as an uploadable SQLite row, with a name, a code, an LRS flag and an optional
 * asset link. RoadCarriageway, RoadClass, Point and Ramp rows refer to a road through their
 * integer road ID columns.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Road : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Road";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Road()
        {

        }

        #endregion

        #region Properties

        public string Name { get; set; }        
        public string Code { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public bool LRS { get; set; }        
        public int? AssetID { get; set; }        
        public long? LastSync { get; set; }        
        public string UniqueID { get; set; }        
        #endregion

    }
}
