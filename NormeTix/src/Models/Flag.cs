/*
 * A sqlite-net row flagging a job for a system user, with comments, an optional notification id
 * and the LastSync column.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Flag : ITableUploadable
    {
        public const string TableNameConst = "Flag";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int JobID { get; set; }
        public int SystemUserID { get; set; }
        public int ModifiedUserID { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        /// <summary>
        /// Null leaves the flag with no notification attached.
        /// </summary>
        public int? NotificationID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
    }
}
