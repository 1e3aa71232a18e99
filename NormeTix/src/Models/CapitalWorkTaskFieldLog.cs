/*
 * Defines one capital work task field for a contract, which may be limited to one capital work
 * type. The row holds the field type, sort order, required, display and photo flags, and
 * expression strings for the required, display, read-only and calculated values. Through ITask it
 * exposes CapitalWorkTaskFieldID as a read-only TaskID.
 */
namespace NormeTix.Models
{
	public class CapitalWorkTaskFieldLog : ITask
	{
        public const string TableNameConst = "CapitalWorkTaskFieldLog";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public int CapitalWorkTaskFieldID { get; set; }
		public int ContractID { get; set; }
		public int? CapitalWorkTypeID { get; set; }
		public int SortOrder { get; set; }
		public string Name { get; set; }
		public int FieldType { get; set; }
		public bool Required { get; set; }
		public bool Display { get; set; }
		public int? ReferenceID { get; set; }
		public int? ParentID { get; set; }
		public bool Photo { get; set; }
		public int? AssetDefinitionID { get; set; }
		public int? ReadOnly { get; set; }
		public string RequiredExpression { get; set; }
		public string DisplayExpression { get; set; }
		public string ReadOnlyExpression { get; set; }
		public string CalculationExpression { get; set; }
		public int? DecimalPlaces { get; set; }

		#region ITask properties
		[SQLite.Ignore]
		public int TaskID
		{
			get { return CapitalWorkTaskFieldID; }
		}

		[SQLite.Ignore]
		public int FilterTypeSortOrder
		{
			// A null CapitalWorkTypeID yields 0 and a set one, such as 3, yields 1, so sorting
			// ascending on this value lists untyped fields ahead of type-specific ones.
			get { return CapitalWorkTypeID == null ? 0 : 1; }
		}
		#endregion
	}
}
