using System;
using SQLite;

namespace NormeTix.Models
{
    /// <summary>
    /// A sqlite-net row for a download from a Url tied to a row in another table, with an attempt
    /// count and a progress value.
    /// </summary>
    public class DownloadQueue : ITable
    {
        public const string TableNameConst = "DownloadQueue";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string SourceTableName { get; set; }
        /// <summary>
        /// Non-nullable, so an unset id stores 0.
        /// </summary>
        public int SourceTableID { get; set; }
        public int DownloadAttempts { get; set; }
        public string Url { get; set; }
        public decimal Progress { get; set; }
    }
}
