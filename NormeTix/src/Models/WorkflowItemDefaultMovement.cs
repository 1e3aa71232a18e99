/*
 * Links a WorkflowDefault to a move from one workflow item to another. The from item is nullable
 * while the to item is required, so a row can give a target with no starting item.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class WorkflowItemDefaultMovement : ITable
    {
        public const String TableNameConst = "WorkflowItemDefaultMovement";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int WorkFlowDefaultID { get; set; }
        public int? WorkflowItemFromID { get; set; }
        public int WorkflowItemToID { get; set; }
    }
}
