/*
 * Attaches a reference item to a capital work task action, both by numeric ID and by the action's
 * UniqueID. ActionID and ActionUniqueID are unstored aliases that read and write those two
 * columns.
 */
using SQLite;

namespace NormeTix.Models
{
	public class CapitalWorkTaskActionReferenceItem : IActionReferenceItem
	{
        public const string TableNameConst = "CapitalWorkTaskActionReferenceItem";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
		public int _id { get; set; }
		public int CapitalWorkTaskActionID { get; set; }
		public int ReferenceItemID { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public long ActualModified { get; set; }
		public string UniqueID { get; set; }
		public long? LastSync { get; set; }
		public string CapitalWorkTaskActionUniqueID { get; set; }

		#region IActionReferenceItem properties
		/// <summary>
		/// TaskID is an auto-property marked Ignore and has no column behind it, so a row loaded
		/// from the database starts with TaskID 0.
		/// </summary>
		[Ignore]
		public int TaskID { get; set; }

		[Ignore]
		public int ActionID
		{
			get { return CapitalWorkTaskActionID; }
			set { CapitalWorkTaskActionID = value; }
		}
		[Ignore]
		public string ActionUniqueID
		{
			get { return CapitalWorkTaskActionUniqueID; }
			set { CapitalWorkTaskActionUniqueID = value; }
		}
		#endregion
	}
}
