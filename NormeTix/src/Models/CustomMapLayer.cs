/*
 * A sqlite-net row describing a custom map layer: where its data is imported from, its name and
 * description, and how features, markers and labels are drawn.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CustomMapLayer : ITable
    {
        public const string TableNameConst = "CustomMapLayer";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id {  get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int CreatedUserID { get; set; }
        /// <summary>
        /// Non-nullable long, so every layer stores a creation value, unlike SourceLastModified.
        /// </summary>
        public long CreatedDate { get; set; }
        /// <summary>
        /// Null leaves the layer without a company.
        /// </summary>
        public int? CompanyID { get; set; }
        public int ImportFromType { get; set; }         // 0 = Import from Upload, 1 = Import from Shared Folder, 2 = Import from URL
        public string Source { get; set; }             // Path to shared folder or URL
        public string Name { get; set; }
        public string Description { get; set; }
        public string FeatureColour { get; set; }
        public string MarkerFilename { get; set; }
        public string LabelFieldName { get; set; }
        public long? SourceLastModified { get; set; }
    }
}
