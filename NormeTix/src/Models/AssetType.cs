/*
 * Describes one kind of asset: its name and prefixes, foreground and background colour strings,
 * spatial type, and a set of boolean Allow and MustHaveParent flags. ToString returns the bare
 * Name.
 */
namespace NormeTix.Models
{
	public class AssetType : ITable
	{
        public const string TableNameConst = "AssetType";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public string Name { get; set; }
		public int SpatialType { get; set; }
		public string Prefix { get; set; }
		public string ForegroundColour { get; set; }
		public string BackgroundColour { get; set; }
		public int? AssetClassID { get; set; }

		public bool MustHaveParent { get; set; }
		public bool AllowJobs { get; set; }
		public bool AllowInspections { get; set; }
		public bool AllowCapitalWorks { get; set; }
		public bool AllowInspectionJobs { get; set; }
		public bool AllowInCrew { get; set; }
		public string AreaDescription { get; set; }
		public bool UseCarriageway { get; set; }
		/// <summary>
		/// CompanyID is nullable here, unlike in AssetRisk and Classification, so a type row can
		/// exist with no company set.
		/// </summary>
		public int? CompanyID { get; set; }
		public int? Category { get; set; }
		public int? AutoPilotPhoto { get; set; }
		/// <summary>
		/// As a nullable bool this column has three states: true, false and unset (null).
		/// </summary>
		public bool? AutoPilotDefectDetection { get; set; }
		public string NamePrefix { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
