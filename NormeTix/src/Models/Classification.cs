/*
 * Maps a company's road classification entry, with a required RoadClass number and an optional
 * SortOrder. ToString returns only Name.
 */
namespace NormeTix.Models
{
	public class Classification : ITable
	{
        public const string TableNameConst = "Classification";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
		public int Status { get; set; }
		public long? Modified { get; set; }
		public int ModifiedUserID { get; set; }
		public int CompanyID { get; set; }
		public int RoadClass { get; set; }
		public int? SortOrder { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
