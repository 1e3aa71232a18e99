/*
 * SQLite row for an activity category tied to a specification through SpecificationID, keyed by
 * _id.
 */
using SQLite;
namespace NormeTix.Models
{
    public class ActivityCategory : ITable
    {        
        public const string TableNameConst = "ActivityCategory";
        public string TableName => TableNameConst;
        [PrimaryKey]
        public int _id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int SpecificationID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// Builds the same Code-space-Name text as Activity. A null Code yields " Name" with a
        /// leading space.
        /// </summary>
        public override string ToString()
        {
            return Code + " " + Name;
        }
    }
}
