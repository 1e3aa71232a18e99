/*
 * Table row for a named move from one workflow item to another, with a SortOrder and an optional
 * MovementType and ReferenceID; as on the default movements, the from item is nullable and the to
 * item required.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class WorkflowItemMovement : ITable
    {
        public const String TableNameConst = "WorkflowItemMovement";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Comment is an int here, unlike the string Comment on WorkflowItemHistory.
        /// </summary>
        public int Comment { get; set; }
        public int? ReferenceID { get; set; }
        public int? WorkflowItemFromID { get; set; }
        public int WorkflowItemToID { get; set; }
        public int SortOrder { get; set; }
        public int? MovementType { get; set; }
    }
}
