/*
 * Holds one job row as plain settable properties, plus three read-only properties that build
 * display text from them. JobIDString turns the id into a label. FullInterventionCode combines the
 * hazard, activity and intervention codes. FullInterventionDescription appends the intervention
 * name to that combined code. The getters compute their result on every read and store nothing, so
 * they always reflect the current property values.
 */
using System;
using NormeTix.Extensions;
using MvvmCross.Plugin.Location;

namespace NormeTix.Models.Composite
{
    /// <summary>
    /// Flat row for the job list and map markers, filled from a joined query.
    /// </summary>
    public class JobListItem
    {
        public int? JobID { get; set; }
        public int? CapitalWorkID { get; set; }
        public string UniqueID { get; set; }
        public int? InspectionID { get; set; }
        public int? AssetID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? RegionID { get; set; }
        public string RegionName { get; set; }
        public int? ContractID { get; set; }
        public string ContractName { get; set; }
        public int? InspectionGroupId { get; set; }
        public string Name { get; set; }
        public string AssetName { get; set; }
        public string AssetCode { get; set; }
        public string AssetSectionName { get; set; }
        /// <summary>
        /// These int, long and bool properties are not nullable, so an unset value reads as 0 or
        /// false rather than null, unlike the nullable ids and dates around them.
        /// </summary>
        public int AssetSpatialType { get; set; }
        public int JobPriority { get; set; }
        public string WorkTypeName { get; set; }
        /// <summary>
        /// The nullable long dates are null when absent, while ModifiedDate always holds a number,
        /// which is 0 if never set.
        /// </summary>
        public long? CreatedDate { get; set; }
        public long? PlannedStart { get; set; }
        public long? DueDate { get; set; }
        public long? ApprovedDate { get; set; }
        public long? ActualStart { get; set; }
        public long? CompletedDate { get; set; }
        public long ModifiedDate { get; set; }
        public int AssignedUserID { get; set; }
        public string AssignedUserName { get; set; }
        public int AssignedCompanyID { get; set; }
        public string AssignedCompanyName { get; set; }
        public string AssignedCompanyAbbreviation { get; set; }
        public string ActivityCategoryCode { get; set; }
        public string ActivityCategoryName { get; set; }
        public string ActivityCode { get; set; }
        public int? InterventionID { get; set; }
        public string InterventionCode { get; set; }
        public string InterventionName { get; set; }
        public int? InterventionUsage { get; set; }
        public string HazardCode { get; set; }
        public int ActivityID { get; set; }
        public int? JobTypeActivityType { get; set; }
        public string JobTypeColour { get; set; }
        public string JobTypeName { get; set; }

        public bool FutureWorks { get; set; }
        public decimal? Quantity { get; set; }
        public string UnitName { get; set; }

        public int? Carriageway { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public string PointName { get; set; }
        public string PointTypeCode { get; set; }
        public int? PointForward { get; set; }
        public int? PointReverse { get; set; }
        public string JobEtsId { get; set; }
        public double? JobGpsLat { get; set; }
        public double? JobGpsLong { get; set; }
        public string WorkArea { get; set; }

        public int MarkerID { get; set; }

        public string ActivityMarkerText { get; set; }
        public string ActivityMarkerForeColour { get; set; }
        public string ActivityMarkerBackColour { get; set; }
        public string CapitalWorkBackColour { get; set; }
        public string LatestPhotoFileName { get; set; }
        public string ThumbnailURL { get; set; }
        public byte[] LocationWkb { get; set; }
        public bool ContractRoadHasForward { get; set; }
        public bool ContractRoadHasReverse { get; set; }
        public decimal? CompletedQuantity { get; set; }
        public bool TimesheetHasQuantity { get; set; }
        public int Completed { get; set; }
        public int? ContainerSortOrder { get; set; }
        public string Comment { get; set; }
        public long? CommentDate { get; set; }
        public string CommentCompany { get; set; }

        /// <summary>
        /// A null or non-positive JobID counts as not yet saved on the server and shows "New Job".
        /// </summary>
        public string JobIDString
        {
            get
            {
                // The comparison is lifted over int?, so a null JobID compares false and falls to
                // the else branch, while 42 gives "42".
                if (JobID > 0)
                    return JobID.ToString();
                else
                    return "New Job";
            }
        }

        /// <summary>
        /// A hazard code, when present, takes priority over the activity and intervention codes.
        /// Otherwise the activity code is left out if the intervention code already starts with it:
        /// "R1" with "R1.2" gives "R1.2", and "R1" with "X3" gives "R1 X3".
        /// </summary>
        public string FullInterventionCode
        {
            // The order matters: the combined code is built first, then discarded if a hazard code
            // exists, so a hazard always wins regardless of the other two codes.
            get
            {
                // Interpolation turns null parts into empty text, so a null InterventionCode with
                // ActivityCode "R1" leaves "R1 " with a trailing space.
                var code = $"{ActivityCode} {InterventionCode}";
                // An empty ActivityCode counts as a prefix of any intervention code, so "" with
                // "X3" yields "X3" rather than " X3".
                if (InterventionCode != null && InterventionCode.StartsWith(ActivityCode))
                    code = InterventionCode;
                // Whitespace-only hazard codes are treated as absent, so "  " falls through to the
                // activity and intervention code.
                if (!string.IsNullOrWhiteSpace(HazardCode))
                    return HazardCode;
                else
                    return code;
            }
        }

        /// <summary>
        /// Example: "R1.2 - Patch"; this uses the hazard code instead when there is one.
        /// </summary>
        public string FullInterventionDescription
        {
            get
            {
                // String concatenation treats a null InterventionName as empty, so "R1.2" with no
                // name gives "R1.2 - ".
                return FullInterventionCode + " - " + InterventionName;
            }
        }

    }
}
