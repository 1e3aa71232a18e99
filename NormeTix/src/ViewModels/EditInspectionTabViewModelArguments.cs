/*
 * Carries the settings one view model needs to open an inspection editing tab. Most identifiers
 * come in pairs: a nullable numeric ID and a string unique ID. Further groups hold asset, job,
 * surveillance, parent-source and container context, plus in-memory inspection objects and NextID
 * counters. Every member is a plain auto-property with no checks.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Provides having inspection arguments via a class for pass over to another viewmodel
    /// </summary>
    public class EditInspectionTabViewModelArguments
    {
        /// <summary>
        /// Nothing here keeps the string and numeric forms of an identifier in step, and either may
        /// be null.
        /// </summary>
        public string InspectionUniqueId
        {
            get;
            set;
        }

        public int? InspectionID
        {
            get;
            set;
        }

        public string InspectionGroupUniqueId
        {
            get;
            set;
        }

        public int? InspectionGroupID
        {
            get;
            set;
        }

        /// <summary>
        /// This list is not initialised, so it stays null until a caller assigns one.
        /// </summary>
        public List<int> AssetTypeIDs
        {
            get;
            set;
        }

        public string AssetTypeName
        {
            get;
            set;
        }

        public int? RegionID
        {
            get;
            set;
        }

        public int? ContractID
        {
            get;
            set;
        }

        public int? JobID
        {
            get;
            set;
        }

        public string JobUniqueID { get; set; }
        public int? SurveillanceParentInspectionID { get; set; }
        public string SurveillanceParentInspectionUniqueID { get; set; }
        public int? CapitalWorkID { get; set; }

        public DatabaseValue.InspectionTypeCategory? InspectionTypeCategory
        {
            get;
            set;
        }

        public Models.InspectionType InspectionType
        {
            get;
            set;
        }

        public string AssetUniqueID { get; set; }
        public int? AssetID { get; set; }

        /// <summary>
        /// Both flags default to false when left unset.
        /// </summary>
        public bool FromAlert
        {
            get;
            set;
        }

        public bool PreCreatedSurveillance
        {
            get;
            set;
        }

        /// <summary>
        /// This property and the unique ID below are independent nullable values, so a reader must
        /// handle either being null.
        /// </summary>
        public int? InspectionGroupIdToCopy
        {
            get;
            set;
        }

        public string InspectionGroupUniqueIdToCopy
        {
            get;
            set;
        }

        public string ParentSourceTableName { get; set; }

        public string ParentSourceTableUniqueID { get; set; }

        public int? ParentSourceTableID { get; set; }

        /// <summary>
        /// These three objects and the task group list hold whatever references the caller assigns,
        /// and default to null.
        /// </summary>
        public Models.InspectionGroup TemporaryInspectionGroup { get; set; }
        public Models.Inspection TemporaryInspection { get; set; }
        public List<TaskGroupViewModel> TemporaryInspectionTaskGroups { get; set; }
        public NextID NextNewInspectionGroupID { get; set; }
        public NextID NextNewInspectionID { get; set; }
        public NextID NextNewInspectionActionID { get; set; }
        /// <summary>
        /// These container fields follow the same pattern as the parent source fields above: a
        /// table name, a numeric ID and a unique ID.
        /// </summary>
        public int? ContainerItemType { get; set; }
        public int? ContainerItemSourceTableID { get; set; }
        public string ContainerItemSourceTableUniqueID { get; set; }
        public string ContainerItemSourceTableName { get; set; }
        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }
    }
}
