/*
 * Relates two inspection types as parent and child; several rows can give one type several parents
 * or several children.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionTypeLink : ITable
    {
        public const string TableNameConst = "InspectionTypeLink";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int ChildInspectionTypeID { get; set; }
        public int ParentInspectionTypeID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
