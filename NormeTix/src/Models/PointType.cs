/*
 * Stores one point type row, with a name, a string Code, an optional asset type and a Visible
 * flag. CompanyID is nullable here, so a point type need not belong to a company.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class PointType : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "PointType";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public PointType()
        {

        }

        #endregion

        #region Properties

        public string Name { get; set; }        
        public string Code { get; set; }        
        public int? AssetTypeID { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        /// <summary>
        /// Visible is a plain bool, so it defaults to false when not set.
        /// </summary>
        public bool Visible { get; set; }        
        public int? CompanyID { get; set; }        
        #endregion


    }
}
