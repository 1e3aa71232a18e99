/*
 * Links an inspection action to one reference item and exposes the link through
 * IActionReferenceItem under generic names. ActionID and ActionUniqueID forward to the stored
 * InspectionAction columns, while TaskID is only an in-memory value.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InspectionActionReferenceItem : IActionReferenceItem, ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionActionReferenceItem";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionActionID { get; set; }
        public int ReferenceItemID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public long ActualModified { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public string InspectionActionUniqueID { get; set; }

        #region Interface Properties
        /// <summary>
        /// Ignore keeps TaskID out of the table, so it is zero after a row is loaded until a caller
        /// sets it.
        /// </summary>
        [Ignore] public int TaskID { get; set; }
        [Ignore] public int ActionID
        {
            get { return InspectionActionID; }
            set { InspectionActionID = value; }
        }
        [Ignore] public string ActionUniqueID
        {
            get { return InspectionActionUniqueID; }
            set { InspectionActionUniqueID = value; }
        }
        #endregion
    }
}
