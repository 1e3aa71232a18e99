/*
 * One workflow history entry joined with its item's name, code and behaviour. The source record is
 * given by table name and ID, and the status date is a long.
 */
namespace NormeTix.Models.Composite
{
    public class WorkflowItemHistoryWithItem
    {
        public int WorkflowItemHistoryID { get; set; }
        public int WorkflowItemID { get; set; }
        public string WorkflowItemHistorySourceTableName { get; set; }
        public int WorkflowItemHistorySourceTableID { get; set; }
        public long WorkflowItemHistoryStatusDate { get; set; }
        public string WorkflowItemName { get; set; }
        public string WorkflowItemCode { get; set; }
        public int? WorkflowItemBehaviour { get; set; }
    }
}
