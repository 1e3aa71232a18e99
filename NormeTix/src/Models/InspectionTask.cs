/*
 * Defines a task on an inspection form: its field type, its flags, and the expressions that decide
 * whether it is required, shown, read-only or calculated. It is exposed through ITask together
 * with a few derived values.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionTask : ITask, ITable
    {
        public const string TableNameConst = "InspectionTask";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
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
        /// Explicit interface member that treats a null Display as shown, so ITask.Display is false
        /// only when the column holds false.
        /// </summary>
        [Ignore] bool ITask.Display => Display ?? true;
        /// <summary>
        /// For ITask, a task's identity is its own primary key.
        /// </summary>
        [Ignore] public int TaskID => _id;
        /// <summary>
        /// Gives 1 when the task belongs to an inspection type and 0 otherwise, so an ascending
        /// sort on it puts tasks without a type first.
        /// </summary>
        [Ignore] public int FilterTypeSortOrder => InspectionTypeID != null ? 1 : 0;
    }
}
