/*
 * Maps a capital work record with planned and actual start and finish times, its contract, an
 * optional asset, road position and Location blob, and a background colour. CopyInstance hands
 * back a separate object that carries the same property values, filled in by AutoMapper. Assigning
 * properties on that copy leaves the original instance as it was.
 */
using AutoMapper;

namespace NormeTix.Models
{
    public class CapitalWork : ITableUploadable
    {
        public const string TableNameConst = "CapitalWork";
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
        public string Name { get; set; }
        public string Description { get; set; }
        public int CreatedUserID { get; set; }
        public long? PlannedStart { get; set; }
        public long? PlannedFinish { get; set; }
        public long? ActualStart { get; set; }
        public long? ActualFinish { get; set; }
        public int SupervisorUserID { get; set; }
        public int? ClientID { get; set; }
        public string ClientReference { get; set; }
        public string OtherReference { get; set; }
        public string OtherReference2 { get; set; }
        public int CapitalWorkTypeID { get; set; }
        public int ContractID { get; set; }
        public int? AssetID { get; set; }
        public int? RoadID { get; set; }
        public int? ContractRoadID { get; set; }
        public int? FromTDI { get; set; }
        public int? ToTDI { get; set; }
        public int? Carriageway { get; set; }
        public decimal? Area { get; set; }
        public int? MarkerID { get; set; }
        public decimal? LocationLat { get; set; }
        public decimal? LocationLong { get; set; }
        public long? LastSync { get; set; }
        public byte[] Location { get; set; }
        public string BackgroundColour { get; set; }
        public bool? BothDirections { get; set; }

		public CapitalWork CopyInstance()
		{
			// The configuration is built inside each call and holds only the self-map. Any
			// property later added to the class is therefore copied by AutoMapper's name matching,
			// with no further setup.
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<CapitalWork, CapitalWork>();
			});
			IMapper iMapper = config.CreateMapper();
			CapitalWork newCapitalWork = new CapitalWork();
			// Map fills the fresh object in place, and the method then returns that object.
			iMapper.Map(this, newCapitalWork);
			return newCapitalWork;
		}
	}
}
