/*
 * Stores a named route for a contract and a company as a sqlite-net row.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionRoute : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionRoute";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public string Name { get; set; }
        public int ContractID { get; set; }
        public int CompanyID { get; set; }
        public int CreatedUserID { get; set; }
        public long? CreatedDate { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }

        /// <summary>
        /// Returns Name unchanged, so any display that relies on ToString shows the route name; a
        /// null Name gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
