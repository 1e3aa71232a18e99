/*
 * Stores one named reference list for a company. ReferenceItem rows point back to it through
 * ReferenceID.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Reference : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Reference";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Reference()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public string Name { get; set; }        
        public int CompanyID { get; set; }        
        /// <summary>
        /// Nullable, so a reference with no parent leaves this null; when set, it points to another
        /// Reference.
        /// </summary>
        public int? ReferenceParentID { get; set; }        
        #endregion

    }
}
