/*
 * Maps one task within a capital work, linked by CapitalWorkID and ordered by SortOrder. It holds
 * planned and actual dates, estimated and actual quantity and cost, a hold point with its passing
 * details, an optional road position and a Location blob. CopyInstance returns a separate object
 * that carries the same property values, built through an AutoMapper self-map.
 */
using AutoMapper;

namespace NormeTix.Models
{
    public class CapitalWorkTask : ITableUploadable
    {
        public const string TableNameConst = "CapitalWorkTask";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int CapitalWorkID { get; set; }
        public int SortOrder { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long? PlannedStart { get; set; }
        public long? PlannedFinish { get; set; }
        public decimal? EstimatedQuantity { get; set; }
        public int? AssetID { get; set; }
        public decimal? ActualQuantity { get; set; }
        public int? AssignedUserID { get; set; }
        /// <summary>
        /// HoldPoint is a required bool, while the passed time, user, comments and status beside it
        /// are all nullable. A hold point can therefore be set with none of its passing details
        /// filled.
        /// </summary>
        public bool HoldPoint { get; set; }
        public long? HoldPointPassed { get; set; }
        public string HoldPointPassedComments { get; set; }
        public int? HoldPointPassedUserID { get; set; }
        public long? ActualStart { get; set; }
        public long? ActualFinish { get; set; }
        public string Comments { get; set; }
        public string HoldPointDescription { get; set; }
        public int? HoldPointStatus { get; set; }
        public string Reference1 { get; set; }
        public string Reference2 { get; set; }
        public int? RoadID { get; set; }
        public int? ContractRoadID { get; set; }
        public int? FromTDI { get; set; }
        public int? ToTDI { get; set; }
        public int? Carriageway { get; set; }
        public byte[] Location { get; set; }
        public string BackgroundColour { get; set; }
        public int? JobID { get; set; }
        public bool? BothDirections { get; set; }
        public long? LastSync { get; set; }
        public int? UnitID { get; set; }
        public decimal? EstimatedCost { get; set; }
        public decimal? ActualCost { get; set; }

		/// <summary>
		/// Assigning properties on the returned copy leaves this instance unchanged.
		/// </summary>
		public CapitalWorkTask CopyInstance()
		{
			// The self-map is configured inside each call, so any property added to the class is
			// copied by AutoMapper's name matching without extra setup.
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<CapitalWorkTask, CapitalWorkTask>();
			});
			IMapper iMapper = config.CreateMapper();
			CapitalWorkTask newCapitalWorkTask = new CapitalWorkTask();
			iMapper.Map(this, newCapitalWorkTask);
			return newCapitalWorkTask;
		}
	}
}
