/*
 * Holds one inspection record as a row mapped by sqlite-net: its type, contract, road, chainage
 * range, planning dates and assignment, plus links to related inspections, groups, jobs and
 * assets. Many links are stored twice, as a nullable integer id and as a string unique id, so a
 * relation can be followed by either key. Examples are RoadID with RoadUniqueID and
 * ParentInspectionID with ParentInspectionUniqueID. Clone gives a copy of every column that shares
 * nothing changeable with the original.
 */
namespace NormeTix.Models
{
    using System;
    using SQLite;

    public class Inspection : ITableUploadable, ITable, ICloneable
    {
        /// <summary>
        /// Same text as the class name, which sqlite-net uses as the table name by default;
        /// TableName exposes it per instance.
        /// </summary>
        public const string TableNameConst = "Inspection";
        public string TableName => TableNameConst;

        /// <summary>
        /// Primary key column, which sqlite-net uses to find this row on update and delete.
        /// </summary>
        [PrimaryKey] public int _id { get; set; }
        public int InspectionTypeID { get; set; }
        public int? Carriageway { get; set; }
        public int? ContractID { get; set; }
        public int? RoadID { get; set; }
        public bool EntireRoad { get; set; }
        public long CreatedDate { get; set; }
        public int CreatedUserID { get; set; }
        /// <summary>
        /// Both ends are nullable, and no ordering between them is enforced in this class.
        /// </summary>
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public bool BothDirections { get; set; }
        public int? StartPointID { get; set; }
        public int? EndPointID { get; set; }
        public long ActualModified { get; set; }
        public string InspectedByFirstName { get; set; }
        public string InspectedByLastName { get; set; }
        public int? BridgeID { get; set; }
        public string UniqueID { get; set; }
        public int? InspectionGroupID { get; set; }
        public int? EntireRoadInspectionID { get; set; }
        public int? ParentInspectionID { get; set; }
        public int? OtherDirectionInspectionID { get; set; }
        public int? InspectionScheduleID { get; set; }
        public int? QuickInspectionParentID { get; set; }
        public int? SurveillanceParentInspectionID { get; set; }
        public int? CapitalWorkID { get; set; }
        public int? JobID { get; set; }
        public int? AssetID { get; set; }
        public int? ContractRoadID { get; set; }
        public string ContractRoadUniqueID { get; set; }
        public bool? NotificationSent { get; set; }
        public bool? AutoPilot { get; set; }
        public string Reference1 { get; set; }
        public string Reference2 { get; set; }
        public decimal? EstimatedDuration { get; set; }
        public long? PlannedDateFrom { get; set; }
        public long? PlannedDateTo { get; set; }
        /// <summary>
        /// Ignore keeps this value out of the table, so it lives only on the object in memory and
        /// is null again when the row is read back.
        /// </summary>
        [Ignore] public long? LastRunningTime { get; set; }
        public long? LastSync { get; set; }
        public int? AssignedUserID { get; set; }
        public long? PlannedDate { get; set; }
        public string RoadUniqueID { get; set; }
        public string StartPointUniqueID { get; set; }
        public string EndPointUniqueID { get; set; }
        public string InspectionGroupUniqueID { get; set; }
        public string EntireRoadInspectionUniqueID { get; set; }
        public string ParentInspectionUniqueID { get; set; }
        public string OtherDirectionInspectionUniqueID { get; set; }
        public string QuickInspectionParentUniqueID { get; set; }
        public string SurveillanceParentInspectionUniqueID { get; set; }
        public string JobUniqueID { get; set; }
        public string AssetUniqueID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every property is a value type, nullable value or
        /// immutable string, so changing the copy never alters the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
