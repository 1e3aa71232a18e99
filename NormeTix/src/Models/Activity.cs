/*
 * SQLite row for an activity within the category given by ActivityCategoryID, keyed by _id. It
 * holds a code, name and description, plus marker text and foreground and background colours
 * stored as strings.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Activity : ITable
    {
        public const string TableNameConst = "Activity";
        public string TableName => TableNameConst;

        [PrimaryKey]
        public int _id { get; set; }
        public int ActivityCategoryID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string MarkerText { get; set; }
        public string MarkerForeColour { get; set; }
        public string MarkerBackColour { get; set; }
        /// <summary>
        /// Code "A1" and Name "Survey" give "A1 Survey". A null part is treated as empty, which
        /// leaves a leading or trailing space.
        /// </summary>
        public override string ToString()
        {
            return Code + " " + Name;
        }

    }
}
