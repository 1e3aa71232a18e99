/*
 * Flat row for inspection lists that joins inspection, group, asset, type, status, creator,
 * assignee, location and parent job values into one object. Most identities come in pairs: a
 * numeric ID and a unique string ID. Nullable types let joined values that are absent load as
 * null.
 */
using MvvmCross.Plugin.Location;
using NormeTix.ViewModels;
using NormeTix.LocalModels;
using NormeTix.Extensions;

namespace NormeTix.Models.Composite
{
    public class InspectionListItem
    {
        public int? InspectionGroupID { get; set; }
        public string InspectionGroupUniqueID { get; set; }
        public int? InspectionID { get; set; }
        public string InspectionUniqueID { get; set; }
        /// <summary>
        /// The other-direction inspection is also referenced by both a numeric and a unique ID.
        /// </summary>
        public int? OtherDirectionInspectionID { get; set; }
        public string OtherDirectionInspectionUniqueID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? AssetID { get; set; }
        public string AssetUniqueID { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public string Name { get; set; }
        public string AssetCode { get; set; }
        public string AssetName { get; set; }
        public string AssetSectionName { get; set; }
        /// <summary>
        /// InspectionCount and CompletedInspections are separate totals, for example 5 and 3 for
        /// three of five done.
        /// </summary>
        public int InspectionCount { get; set; }
        public int CompletedInspections { get; set; }
        /// <summary>
        /// The status is a raw int here, whereas InspectionLocation uses the
        /// DatabaseValue.InspectionStatus enum, so callers must cast when comparing.
        /// </summary>
        public int? CurrentInspectionStatus { get; set; }
        public string InspectionTypeName { get; set; }
        public int? InspectionTypeID { get; set; }
        public int InspectionTypeCompanyID { get; set; }
        public int? InspectionTypeCategory { get; set; }
        public int JobCount { get; set; }
        public int ContainerContentCount { get; set; }
        public int? RoadID { get; set; }
        /// <summary>
        /// Dates are stored as long values rather than DateTime, so readers must convert them
        /// before display.
        /// </summary>
        public long? PlannedDate { get; set; }
        public long? PlannedDateFrom { get; set; }
        public long? PlannedDateTo { get; set; }
        public long? StatusModifiedDate { get; set; }
        public int? StatusModifiedUserID { get; set; }
        public string StatusModifiedUserName { get; set; }
        public int? StatusModifiedCompanyID { get; set; }
        public string StatusModifiedCompanyName { get; set; }
        public string StatusModifiedCompanyAbbreviation { get; set; }
        public long CreatedDate { get; set; }
        public string CreatedUserName { get; set; }
        public string CreatedCompanyAbbreviation { get; set; }
        public string AssignedUserName { get; set; }
        public string AssignedCompanyAbbreviation { get; set; }
        /// <summary>
        /// Latitude and longitude are separate nullable doubles rather than a geometry.
        /// </summary>
        public double? InspectionGpsLat { get; set; }
        public double? InspectionGpsLong { get; set; }
        public int? ContractID { get; set; }
        public int? RegionID { get; set; }
        public string AssetBackgroundColour { get; set; }
        public string AssetForegroundColour { get; set; }
        public string AssetTypePrefix { get; set; }
        /// <summary>
        /// The spatial type is a raw int, like the other type codes in this row.
        /// </summary>
        public int? AssetTypeSpatialType { get; set; }
        public bool MixedAssetTypes { get; set; }
        public string LatestPhotoFileName { get; set; }
        public string ThumbnailURL { get; set; }
        /// <summary>
        /// Carriageway is a raw int here, while the location classes use the
        /// DatabaseValue.Carriageway enum.
        /// </summary>
        public int? Carriageway { get; set; }
        public int? ParentCapitalWorkID { get; set; }
        public int? ParentJobTypeActivityType { get; set; }
        public string ParentJobTypeColour { get; set; }
        public string ParentJobTypeName { get; set; }
        public int? QuickInspectionParentID { get; set; }
        public string Comments { get; set; }
        public int? ContainerSortOrder { get; set; }
    }
}
