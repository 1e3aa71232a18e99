/*
 * Uploadable record tying a workflow item to a row of another table, named by SourceTableName with
 * both SourceTableID and SourceTableUniqueID. It keeps a StatusDate, a comment, an optional
 * reference item and optional GPS latitude and longitude held as decimals.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class WorkflowItemHistory : ITableUploadable
    {
        public const String TableNameConst = "WorkflowItemHistory";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public long? LastSync { get; set; }
        public string UniqueID { get; set; }
        public int WorkflowItemID { get; set; }
        public string SourceTableName { get; set; }
        public int SourceTableID { get; set; }
        public long StatusDate { get; set; }
        public string Comment { get; set; }
        public int? ReferenceItemID { get; set; }
        public decimal? GPSLat { get; set; }
        public decimal? GPSLong { get; set; }
        public string SourceTableUniqueID { get; set; }
    }
}
