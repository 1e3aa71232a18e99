/*
 * Stores one task definition row for a contract as a SQLite table implementing ITask. Required,
 * display, read-only and calculated behaviour each has a rule held as a string expression. TaskID
 * is a read-only, unstored alias of JobTaskID, and FilterTypeSortOrder gives an unstored sort key
 * of 0 or 1.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class JobTaskLog : ITask
    {
        public const string TableNameConst = "JobTaskLog";

        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }

        #region Properties
        public int JobTaskID { get; set; }
        public int ContractID { get; set; }  
        public int? InterventionID { get; set; }        
        public int SortOrder { get; set; }  
        public string Name { get; set; }  
        public int FieldType { get; set; }        
        public bool Required { get; set; }                
        public bool Display { get; set; }        
        public int? ReferenceID { get; set; }        
        public int? ParentID { get; set; }        
        public bool Photo { get; set; }        
        public int? AssetDefinitionID { get; set; }        
        /// <summary>
        /// ReadOnly is a nullable int, while Required and Display are bools; each also has a string
        /// expression beside it.
        /// </summary>
        public int? ReadOnly { get; set; }        
        public string RequiredExpression { get; set; }        
        public string DisplayExpression { get; set; }        
        public string ReadOnlyExpression { get; set; }        
        public string CalculationExpression { get; set; }        
        public int? DecimalPlaces { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        #endregion

        [Ignore]
        public int TaskID
        {
            get
            {
                return this.JobTaskID;
            }
        }
        /// <summary>
        /// Yields 1 when InterventionID has a value and 0 when it is null. For example,
        /// InterventionID 7 gives 1. Sorting ascending on this key puts tasks without an
        /// intervention first.
        /// </summary>
        [Ignore]
        public int FilterTypeSortOrder
        {
            get
            {
                if (this.InterventionID != null)
                    return 1;

                return 0;
            }
        }
    }
}
