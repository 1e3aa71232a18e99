/*
 * Table row for one item of a workflow, with a code, fore and back colours and an optional
 * Behaviour value.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class WorkflowItem : ITable
    {
        public const String TableNameConst = "WorkflowItem";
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
        public string Code { get; set; }
        public int WorkflowID { get; set; }
        public string ForeColour { get; set; }
        public string BackColour { get; set; }
        public int? Behaviour { get; set; }

        /// <summary>
        /// Formats as name then code, so "Open" with "OP" gives "Open (OP)", and a null Code gives
        /// "Open ()".
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + Code + ")";
        }
        
    }
}
