/*
 * Mirrors the InspectionTask columns in a table of its own and adds InspectionTaskID, which points
 * back to the task a row copies. It implements ITask the same way, so callers can treat a log row
 * and a live task alike.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionTaskLog : ITask, ITable
    {
        public const string TableNameConst = "InspectionTaskLog";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionTaskID { get; set; }
        public int? InspectionTypeID { get; set; }
        public int? ActivityID { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int SortOrder { get; set; }
        public int ContractID { get; set; }
        public int FieldType { get; set; }
        public bool Required { get; set; }
        public int? ReferenceID { get; set; }
        public int? ParentID { get; set; }
        public bool Job { get; set; }
        public bool Expert { get; set; }
        public bool Photo { get; set; }
        public int? AssetDefinitionID { get; set; }
        public bool? Display { get; set; }
        public int? ReadOnly { get; set; }
        public string RequiredExpression { get; set; }
        public string DisplayExpression { get; set; }
        public string ReadOnlyExpression { get; set; }
        public string CalculationExpression { get; set; }
        public int? DecimalPlaces { get; set; }

        /// <summary>
        /// As on InspectionTask, a null Display is reported as true.
        /// </summary>
        [Ignore] bool ITask.Display => Display ?? true;
        /// <summary>
        /// Unlike InspectionTask, TaskID returns InspectionTaskID rather than _id, so a log row and
        /// its task report the same TaskID. For example, log row 15 that copies task 4 reports 4.
        /// </summary>
        [Ignore] public int TaskID => InspectionTaskID;
        /// <summary>
        /// Gives 1 when an inspection type is set and 0 otherwise, the same rule as on
        /// InspectionTask.
        /// </summary>
        [Ignore] public int FilterTypeSortOrder => InspectionTypeID != null ? 1 : 0;
    }
}
