/*
 * Names a default workflow choice, pointing at a Workflow through WorkflowID; DefaultFor is a
 * plain int, and WorkflowItemDefaultMovement rows point back here through WorkFlowDefaultID.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class WorkflowDefault : ITable
    {
        public const String TableNameConst = "WorkflowDefault";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int WorkflowID { get; set; }
        public string Name { get; set; }
        public int DefaultFor { get; set; }
    }
}
