/*
 * Bundles the data and settings passed to an inspection editing view model into one mutable object
 * with no logic of its own, so each member holds whatever the caller assigned and unassigned
 * members keep their language defaults.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class EditInspectionViewModelArguments
    {
        public bool AllowAddJobs { get; set; }
        /// <summary>
        /// Reference-type members, the lists included, start as null rather than empty, so code
        /// reading them must handle null.
        /// </summary>
        public List<ReferenceItem> AllReferenceItems { get; set; }
        /// <summary>
        /// The int? members stay null when unset, which keeps "no value" distinct from an ID of 0.
        /// </summary>
        public int? AssetId { get; set; }
        public AssetType AssetType { get; set; }
        public string AssetUniqueId { get; set; }
        public int? AssignedUserId { get; set; }
        public bool CanEditInspection { get; set; }
        public bool CanEditPhotos { get; set; }
        /// <summary>
        /// Unlike the other Can* flags this one is nullable, so an unset value (null) can be told
        /// apart from an explicit false.
        /// </summary>
        public bool? CanViewAssetDetails { get; set; }
        public List<Inspection> ChildInspections { get; set; }
        /// <summary>
        /// This is the only member with an initializer, so it is true unless the caller sets false,
        /// while every other bool starts false.
        /// </summary>
        public bool Collapsible { get; set; } = true;
        public bool CloseOnSave { get; set; }
        public Contract Contract { get; set; }
        public bool EnableTimesheets { get; set; }
        public Inspection Inspection { get; set; }
        public bool InspectionDisabled { get; set; }
        public InspectionGroup InspectionGroup { get; set; }
        public InspectionType InspectionType { get; set; }
        public List<AssetTypeGroupedByName> JobAssetTypes { get; set; }
        public NextID NextNewInspectionGroupID { get; set; }
        public NextID NextNewInspectionID { get; set; }
        public bool NewInspection { get; set; }
        public string JobUniqueId { get; set; }
        public bool LoadChildInspections { get; set; }
        public int? RouteContractRoadId { get; set; }
        public InspectionRouteRoad InspectionRouteRoad { get; set; }
        public Inspection OtherDirectionInspection { get; set; }
        public string ParentSourceTableName { get; set; }
        public string ParentSourceTableUniqueID { get; set; }
        public int? ParentSourceTableID { get; set; }
        public InspectionGroup TemporaryInspectionGroup { get; set; }
        public Inspection TemporaryInspection { get; set; }
        public List<TaskGroupViewModel> TemporaryInspectionTaskGroups { get; set; }
        public List<InspectionType> IndependentInspectionTypes { get; set; }
        public int? ContainerItemSourceTableID { get; set; }
        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }
    }
}
