/*
 * Holds the inputs for editing an inspection group: entities identified by a string unique ID, a
 * nullable numeric ID or both, parent and container links, sources to copy from, temporary
 * in-memory objects, and NextID counters. NextID keeps a mutable integer that starts at zero or a
 * given value and can be set directly or decremented under a lock object the caller supplies.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class EditInspectionGroupViewArguments
    {
        public string InspectionUniqueId { get; set; }
        public int? InspectionID { get; set; }
        public string InspectionGroupUniqueId { get; set; }
        public int? InspectionGroupID { get; set; }

        public List<int> AssetTypeIDs { get; set; }
        public string AssetTypeName { get; set; }

        public int? RegionID { get; set; }
        public int? ContractID { get; set; }
        public int? JobID { get; set; }

        public string JobUniqueID { get; set; }

        public int? CapitalWorkID { get; set; }

        public int? SurveillanceParentInspectionID { get; set; }
        public string SurveillanceParentInspectionUniqueID { get; set; }

        public DatabaseValue.InspectionTypeCategory? InspectionTypeCategory { get; set; }
        public InspectionType InspectionType { get; set; }

        public string AssetUniqueID { get; set; }
        public int? AssetID { get; set; }
        public bool FromAlert { get; set; }
        public bool PreCreatedSurveillance { get; set; }

        public int? InspectionGroupIdToCopy { get; set; }
        public string InspectionGroupUniqueIdToCopy { get; set; }

        public string ParentSourceTableName { get; set; }
        public string ParentSourceTableUniqueID { get; set; }
        public int? ParentSourceTableID { get; set; }

        public InspectionGroup TemporaryInspectionGroup { get; set; }
        public Inspection TemporaryInspection { get; set; }
        public List<TaskGroupViewModel> TemporaryInspectionTaskGroups { get; set; }

        public NextID NextNewInspectionGroupID { get; set; }
        public NextID NextNewInspectionID { get; set; }
        public NextID NextNewInspectionActionID { get; set; }

        public int? ContainerItemSourceTableID { get; set; }
        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }
    }

    /// <summary>
    /// As a class, one NextID instance can be shared by several argument objects, and every holder
    /// sees the same count.
    /// </summary>
    public class NextID
    {
        public NextID()
        {
            ID = 0;
        }

        public NextID(int id)
        {
            ID = id;
        }

        /// <summary>
        /// The private setter means changes only go through SetID or DecrementID.
        /// </summary>
        public int ID { get; private set; }

        public void SetID(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Decrements are serialized only among callers that pass the same locker object; for
        /// example, starting at 0, two calls leave ID at -2.
        /// </summary>
        public void DecrementID(object newIDLocker)
        {
            lock (newIDLocker)
            {
                ID--;
            }
        }
    }
}
