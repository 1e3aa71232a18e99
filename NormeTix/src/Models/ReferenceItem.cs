/*
 * Stores one entry of a reference list, tied to its list by ReferenceID, with a display Value, a
 * Code, an optional parent item and an optional sort position.
 */
using AutoMapper;
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class ReferenceItem : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "ReferenceItem";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public ReferenceItem()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public int ReferenceID { get; set; }       
        public string Value { get; set; }       
        public string Code { get; set; }       
        public bool UserDefined { get; set; }        
        public int? ReferenceItemParentID { get; set; }
        /// <summary>
        /// SortOrder is nullable, so items need not have a position.
        /// </summary>
        public int? SortOrder { get; set; }

        #endregion

        /// <summary>
        /// Returns Value rather than Code, so an item turned into text shows Value, or null when
        /// Value is unset.
        /// </summary>
        public override string ToString()
        {
            return this.Value;
        }               
    }
}
