/*
 * Table row naming a workflow, with a nullable CompanyID; WorkflowItem and WorkflowDefault point
 * to it through WorkflowID.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Workflow : ITable
    {
        public const String TableNameConst = "Workflow";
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
        public int? CompanyID { get; set; }
    }
}
