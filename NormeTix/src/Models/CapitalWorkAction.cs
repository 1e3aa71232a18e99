/*
 * Holds one value recorded against a capital work field, in typed custom slots for text, bit,
 * number, date and reference item. Aliases marked SQLite.Ignore present the row through IAction:
 * OwnerID is CapitalWorkID, TaskID is CapitalWorkFieldID and CreatedDate is CapitalWorkDate. Reads
 * and writes through these aliases change the stored columns. CopyInstance returns a separate copy
 * made by AutoMapper.
 */
using AutoMapper;

namespace NormeTix.Models
{
	public class CapitalWorkAction : IAction
	{
        public const string TableNameConst = "CapitalWorkAction";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
		public int _id { get; set; }
		public int CapitalWorkID { get; set; }
		public int CapitalWorkFieldID { get; set; }
		public string Name { get; set; }
		public long CapitalWorkDate { get; set; }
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
			// This reads the same column that CapitalWorkFieldLog returns as its TaskID, so an
			// action matches its field definition on equal TaskID values.
			get { return CapitalWorkFieldID; }
			set { CapitalWorkFieldID = value; }
		}
		[SQLite.Ignore]
		public int OwnerID
		{
			get { return CapitalWorkID; }
			set { CapitalWorkID = value; }
		}
		[SQLite.Ignore]
		public long CreatedDate
		{
			get { return CapitalWorkDate; }
			set { CapitalWorkDate = value; }
		}
		[SQLite.Ignore]
		public int? ActionJobID
		{
			get { return null; }
			set { }
		}
		#endregion

		#region IAction members
		public IAction CopyInstance()
		{
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<CapitalWorkAction, CapitalWorkAction>();
			});
			IMapper iMapper = config.CreateMapper();
			// The copy is returned as IAction, so a caller needs a cast to reach CapitalWorkAction
			// members.
			var newAction = new CapitalWorkAction();
			iMapper.Map(this, newAction);
			return newAction;
		}
		#endregion
	}
}
