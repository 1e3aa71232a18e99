/*
 * Describes a kind of inspection, with its code, optional asset type, capital work, category and
 * company. It implements only ITable and not ITableUploadable.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionType : ITable
    {
        public const string TableNameConst = "InspectionType";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? CapitalWorkID { get; set; }
        public string Code { get; set; }
        public string TimeOfDay { get; set; }
        public int? Category { get; set; }
        public int? CompanyID { get; set; }

        /// <summary>
        /// Returns Name, so any display that relies on ToString shows the type name; a null Name
        /// gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
