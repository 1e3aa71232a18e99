/*
 * Holds one job as a sqlite-net row. It records where the job is (road, chainage, points, address
 * and coordinates), what intervention and quantity it calls for, and its scheduling, assignment,
 * completion, approval and audit state. Many references are held both as a nullable integer id and
 * as a string unique id, such as InspectionID with InspectionUniqueID and ParentJobID with
 * ParentJobUniqueID. ShallowCopy gives a copy of every column that shares nothing changeable with
 * the original.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class Job : ITableUploadable, ITable
    {
        public const string TableNameConst = "Job";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int ContractID { get; set; }
        /// <summary>
        /// Both the inspection action id and the inspection id are nullable, so a job can exist
        /// without either.
        /// </summary>
        public int? InspectionActionID { get; set; }
        public int? InspectionID { get; set; }
        public int CreatedUserID { get; set; }
        public int? ScheduleID { get; set; }
        public long? ScheduleDate { get; set; }
        public long? DueDate { get; set; }
        public int? Carriageway { get; set; }
        public int? PointID { get; set; }
        public int? EndPointID { get; set; }
        public bool Ramp { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        /// <summary>
        /// Kept apart from the Device-prefixed coordinates further down, so the two positions can
        /// differ.
        /// </summary>
        public decimal? GPSLat { get; set; }
        public decimal? GPSLong { get; set; }
        public int InterventionID { get; set; }
        public decimal? Quantity { get; set; }
        /// <summary>
        /// An integer column rather than a bool, so it can hold more than two values.
        /// </summary>
        public int Completed { get; set; }
        public int? CompletedUserID { get; set; }
        public long? CompletedDate { get; set; }
        public int Priority { get; set; }
        public int? ApprovedUserID { get; set; }
        public long? ApprovedDate { get; set; }
        public string ApprovedNumber { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string Postcode { get; set; }
        public string LiteralDescription { get; set; }
        public long CreatedDate { get; set; }
        /// <summary>
        /// AssignedUserID and AssignedDate are not nullable, so an unassigned job still stores
        /// numbers in them, zero on a new object.
        /// </summary>
        public int AssignedUserID { get; set; }
        public int? FilterCouncilID { get; set; }
        public long AssignedDate { get; set; }
        public bool? AuditPass { get; set; }
        public long? AuditDate { get; set; }
        public int? AuditUserID { get; set; }
        public int? LRSValidated { get; set; }
        public string ETSID { get; set; }
        public string ETSLocationComment { get; set; }
        public string ETSConcernDescription { get; set; }
        public string ETSEnquiryType { get; set; }
        public string ETSBARepresentative { get; set; }
        public string ETSActionOfficer { get; set; }
        public long? ETSRecordedDate { get; set; }
        public int? ParentJobID { get; set; }
        public decimal? DeviceGPSLat { get; set; }
        public decimal? DeviceGPSLong { get; set; }
        public int? DeviceGPSAccuracy { get; set; }
        public long ActualModified { get; set; }
        public int? LinkedJobID { get; set; }
        public bool FutureWorks { get; set; }
        public string CreatedFirstName { get; set; }
        public string CreatedLastName { get; set; }
        public string CompletedFirstName { get; set; }
        public string CompletedLastName { get; set; }
        /// <summary>
        /// Hours and Mins are separate nullable integers; nothing in this class carries Mins above
        /// 59 over into Hours.
        /// </summary>
        public int? Hours { get; set; }
        public int? Mins { get; set; }
        public int? ETSRefID { get; set; }
        public string UniqueID { get; set; }
        /// <summary>
        /// Length, Width and Depth are nullable decimals, so each measurement can be missing on its
        /// own.
        /// </summary>
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Depth { get; set; }
        public long? PlannedStart { get; set; }
        public long? PlannedCompletion { get; set; }
        public string ExternalID { get; set; }
        public int? ResponseID { get; set; }
        public int? RoadCategory { get; set; }
        public int? AssetID { get; set; }
        public int? ContractRoadID { get; set; }
        public string ContractRoadUniqueID { get; set; }
        /// <summary>
        /// Stored exactly as given; this class does not compute them from GPSLat and GPSLong.
        /// </summary>
        public decimal? SinLat { get; set; }
        public decimal? SinLong { get; set; }
        public decimal? CosLat { get; set; }
        public decimal? CosLong { get; set; }
        public long? LastSync { get; set; }
        public int? UnitID { get; set; }
        public string Reference1 { get; set; }
        public string Reference2 { get; set; }
        public string WorkEstimateNumber { get; set; }
        public decimal? WorkEstimateValue { get; set; }
        public decimal? EstimatedDuration { get; set; }
        public string InspectionActionUniqueID { get; set; }
        public string InspectionUniqueID { get; set; }
        public string PointUniqueID { get; set; }
        public string EndPointUniqueID { get; set; }
        public string ParentJobUniqueID { get; set; }
        public string LinkedJobUniqueID { get; set; }
        public string AssetUniqueID { get; set; }
        public bool? BothDirections { get; set; }
        public bool? MadeSafe { get; set; }
        public int? ScheduledUserID { get; set; }
        public bool? CoPilot { get; set; }
        public long? MadeSafeDate { get; set; }

        /// <summary>
        /// MemberwiseClone returns an object of this object's runtime type, so the as cast yields
        /// the copy and not null. Every property is a value, a nullable value or an immutable
        /// string, so changing the copy leaves this job untouched.
        /// </summary>
        public Job ShallowCopy()
        {
            return MemberwiseClone() as Job;
        }
    }
}
