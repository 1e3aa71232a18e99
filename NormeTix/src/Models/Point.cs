/*
 * Stores one named point on a road as a SQLite row, with a point type, optional Forward and
 * Reverse values, GPS coordinates and a structure number. It is uploadable, keeping UniqueID and
 * LastSync alongside the integer _id.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Point : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Point";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Point()
        {

        }

        #endregion

        #region Properties

        public int RoadID { get; set; }        
        public string Name { get; set; }        
        public int PointTypeID { get; set; }   
        public int? Forward { get; set; }        
        public int? Reverse { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public decimal? GPSLat { get; set; }        
        public decimal? GPSLong { get; set; }        
        public string StructureNumber { get; set; }
        public int? Code { get; set; }        
        public bool Generated { get; set; }
        /// <summary>
        /// The Sin and Cos columns are separate nullable decimals and are not computed from GPSLat
        /// and GPSLong in this class, so they change only when assigned directly.
        /// </summary>
        public decimal? SinLat { get; set; }
        public decimal? SinLong { get; set; }
        public decimal? CosLat { get; set; }
        public decimal? CosLong { get; set; }
        public long? LastSync { get; set; }
        public string UniqueID { get; set; }

        #endregion

        /// <summary>
        /// Returns Name, so a Point with no name gives null when turned into text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
