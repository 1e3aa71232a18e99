/*
 * Timesheet row for list display, tied to its source record by table ID, unique ID and table name,
 * with creator, company rate and inspection type details.
 */
using System.Collections.Generic;

namespace NormeTix.Models.Composite
{
    public class TimesheetListItem
    {
        public int SourceTableID { get; set; }
        public string SourceTableUniqueID { get; set; }
        public string SourceTableName { get; set; }
        public int TimesheetID { get; set; }
        public string TimesheetUniqueID { get; set; }
        public string RelatedTimesheetUniqueID { get; set; }
        public long TimesheetCreatedDate { get; set; }
        public string CreatedUserName { get; set; }
        public string CompanyRateName { get; set; }
        public int? CapitalWorkID { get; set; }
        public int? InspectionTypeCategory { get; set; }
        public string InspectionTypeName { get; set; }
        /// <summary>
        /// Per-type counts as name/count pairs; because this is a list rather than a dictionary,
        /// order and repeated names are kept.
        /// </summary>
        public List<KeyValuePair<string, int>> TimesheetTypeCounts { get; set; }
    }
}
