/*
 * Holds one value recorded against a capital work task field, in typed custom slots for text, bit,
 * number, date and reference item. Aliases marked SQLite.Ignore present it as an IAction: OwnerID
 * is CapitalWorkTaskID, TaskID is CapitalWorkTaskFieldID and CreatedDate is CapitalWorkTaskDate.
 * Writing through these aliases updates the stored columns. CopyInstance returns a separate copy
 * made by AutoMapper.
 */
using AutoMapper;

namespace NormeTix.Models
{
	public class CapitalWorkTaskAction : IAction
	{
        public const string TableNameConst = "CapitalWorkTaskAction";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
		public int _id { get; set; }
		public int CapitalWorkTaskID { get; set; }
		public int CapitalWorkTaskFieldID { get; set; }
		public string Name { get; set; }
		public long CapitalWorkTaskDate { get; set; }
		public int SortOrder { get; set; }
		public string CustomText { get; set; }
		public bool? CustomBit { get; set; }
		public decimal? CustomNumber { get; set; }
		public long? CustomDate { get; set; }
		public int? CustomReferenceItemID { get; set; }
		public long ActualModified { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public long? LastSync { get; set; }
		public string UniqueID { get; set; }

		#region IAction properties
		[SQLite.Ignore]
		public int TaskID
		{
			// This reads CapitalWorkTaskFieldID, the same column that CapitalWorkTaskFieldLog
			// returns as its TaskID, so actions and field definitions match on equal TaskID
			// values.
			get { return CapitalWorkTaskFieldID; }
			set { CapitalWorkTaskFieldID = value; }
		}
		[SQLite.Ignore]
		public int OwnerID
		{
			get { return CapitalWorkTaskID; }
			set { CapitalWorkTaskID = value; }
		}
		[SQLite.Ignore]
		public long CreatedDate
		{
			get { return CapitalWorkTaskDate; }
			set { CapitalWorkTaskDate = value; }
		}
		[SQLite.Ignore]
		public int? ActionJobID
		{
			get { return null; }
			set { }
		}
		#endregion

		#region IAction members
		/// <summary>
		/// The return type is IAction, so a caller that needs CapitalWorkTaskAction members must
		/// cast the result.
		/// </summary>
		public IAction CopyInstance()
		{
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<CapitalWorkTaskAction, CapitalWorkTaskAction>();
			});
			IMapper iMapper = config.CreateMapper();
			CapitalWorkTaskAction newAction = new CapitalWorkTaskAction();
			iMapper.Map(this, newAction);
			return newAction;
		}
		#endregion
	}
}
