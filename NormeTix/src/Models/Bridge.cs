/*
 * Holds one bridge or culvert structure of a company, with identifying text, an optional GPS
 * position and nullable decimal measurements. Unlike the uploadable rows, it has no UniqueID or
 * LastSync columns.
 */
namespace NormeTix.Models
{
	public class Bridge : ITable
	{
		public const string TableNameConst = "Bridge";
		public string TableName
		{
			get { return TableNameConst; }
		}
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		public string StructureNumber { get; set; }
		public string RoadName { get; set; }
		public string FeatureCrossed { get; set; }
		/// <summary>
		/// Latitude and longitude are separate nullable decimals, so either one can be missing on
		/// its own.
		/// </summary>
		public decimal? GPSLat { get; set; }
		public decimal? GPSLong { get; set; }
		public string StructureForm { get; set; }
		public decimal? BridgeCulvertRating { get; set; }
		public string AssetOwner { get; set; }
		public string Material { get; set; }
		public decimal? MinClearance { get; set; }
		public decimal? OverallLength { get; set; }
		public decimal? OverallWidth { get; set; }
		public decimal? ClearWidth { get; set; }
		public decimal? TrafficWidth { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public int CompanyID { get; set; }
	}
}
