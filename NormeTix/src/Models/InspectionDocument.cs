/*
 * Joins an inspection to a document as a stored row, keeping both the integer id and the unique id
 * of each side, plus an optional group number.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionDocument : ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionDocument";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }

        public int InspectionID { get; set; }
        public int DocumentID { get; set; }
        /// <summary>
        /// Nullable, so a document can be attached without any group.
        /// </summary>
        public int? Group { get; set; }

        public long? LastSync { get; set; }
        public string InspectionUniqueID { get; set; }
        public string DocumentUniqueID { get; set; }
    }
}
