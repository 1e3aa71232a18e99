/*
 * A sqlite-net row giving one conditional colour rule for a custom map layer, compared on a named
 * field with an operator and up to two values.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CustomMapLayerConditionalStyling : ITable
    {
        public const string TableNameConst = "CustomMapLayerConditionalStyling";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int CustomMapLayerID { get; set; }
        public string FieldName { get; set; }
        public int FieldType { get; set; }
        public int SortOrder { get; set; }
        public string Operator { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Colour { get; set; }
        /// <summary>
        /// Two independent flags, so a rule can colour the feature, the label, both or neither.
        /// </summary>
        public bool AppliesToFeature { get; set; }
        public bool AppliesToLabel { get; set; }
    }
}
