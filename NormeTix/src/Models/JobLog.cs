/*
 * Holds a flat record of a job as a SQLite row implementing ITable. It covers location,
 * scheduling, completion, approval, audit, ETS details, sizing and estimate values. Unlike the job
 * child tables it is not ITableUploadable and has no LastSync column, though it still carries a
 * UniqueID. Apart from the _id key, Status and ModifiedUserID, every value column is nullable or a
 * string, so a missing value reads as null rather than zero or false.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class JobLog : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobLog";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public JobLog()
        {
        }
        #endregion

        #region Properties

        public int? JobID { get; set; }
        public int? ContractID { get; set; }
        public int? InspectionActionID { get; set; }             
        public int? InspectionID { get; set; }        
        public int? CreatedUserID { get; set; }       
        public int? ScheduleID { get; set; }       
        public long? ScheduleDate { get; set; }            
        /// <summary>
        /// ScheduleDate, DueDate and the other date columns are long integers, not DateTime values.
        /// </summary>
        public long? DueDate { get; set; }               
        public int? Carriageway { get; set; }           
        /// <summary>
        /// Location is held in several independent forms: point IDs, carriageway and chainage, GPS
        /// coordinates, and a postal address. Nothing in this class keeps them consistent with one
        /// another.
        /// </summary>
        public int? PointID { get; set; }        
        public int? EndPointID { get; set; }        
        public bool? Ramp { get; set; }        
        public int? ChainageFrom { get; set; }        
        public int? ChainageTo { get; set; }        
        public decimal? GPSLat { get; set; }        
        public decimal? GPSLong { get; set; }        
        public int? InterventionID { get; set; }        
        public decimal? Quantity { get; set; }            
        /// <summary>
        /// Completed is a nullable int rather than a bool, so it is not limited to two states. The
        /// person who completed the job is held both as CompletedUserID and as first and last names
        /// further down.
        /// </summary>
        public int? Completed { get; set; }        
        public int? CompletedUserID { get; set; }        
        public long? CompletedDate { get; set; }  
        public int? Priority { get; set; }  
        public int? ApprovedUserID { get; set; }        
        public long? ApprovedDate { get; set; }        
        /// <summary>
        /// ApprovedNumber is a string, so it is not restricted to digits.
        /// </summary>
        public string ApprovedNumber { get; set; }             
        public int Status { get; set; }                
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public string ModifiedDeviceID { get; set; }        
        public string AddressLine1 { get; set; }        
        public string AddressLine2 { get; set; }        
        public string Suburb { get; set; }        
        public string State { get; set; }        
        public string Postcode { get; set; }        
        public string LiteralDescription { get; set; }        
        public long? CreatedDate { get; set; }        
        public int? AssignedUserID { get; set; }        
        public int? FilterCouncilID { get; set; }        
        public long? AssignedDate { get; set; }        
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
        /// <summary>
        /// The device GPS columns are separate from GPSLat and GPSLong, with DeviceGPSAccuracy as a
        /// nullable int beside them.
        /// </summary>
        public decimal? DeviceGPSLat { get; set; }        
        public decimal? DeviceGPSLong { get; set; }        
        public int? DeviceGPSAccuracy { get; set; }        
        /// <summary>
        /// ActualModified is nullable here, while JobAction and JobComment declare it as a
        /// non-nullable long.
        /// </summary>
        public long? ActualModified { get; set; }        
        public int? LinkedJobID { get; set; }        
        public bool? FutureWorks { get; set; }        
        public string CreatedFirstName { get; set; }        
        public string CreatedLastName { get; set; }        
        public string CompletedFirstName { get; set; }        
        public string CompletedLastName { get; set; }        
        /// <summary>
        /// Hours and Mins are separate nullable ints, so a duration can have either part unset.
        /// </summary>
        public int? Hours { get; set; }        
        public int? Mins { get; set; }        
        public int? ETSRefID { get; set; }        
        public string UniqueID { get; set; }        
        /// <summary>
        /// Length, Width and Depth are nullable decimals, so each dimension can be unset on its
        /// own.
        /// </summary>
        public decimal? Length { get; set; }        
        public decimal? Width { get; set; }        
        public decimal? Depth { get; set; }        
        public string WorkEstimateNumber { get; set; }        
        public decimal? WorkEstimateValue { get; set; }        
        public long? PlannedStart { get; set; }        
        public long? PlannedCompletion { get; set; }        
        public string ExternalID { get; set; }        
        public int? ResponseID { get; set; }        
        public int? RoadCategory { get; set; }        
        public int? AssetID { get; set; }        
        /// <summary>
        /// SinLat, SinLong, CosLat and CosLong are stored as separate nullable decimals beside the
        /// coordinates. Nothing in this class derives them from GPSLat and GPSLong, so they change
        /// only when assigned directly.
        /// </summary>
        public decimal? SinLat { get; set; }        
        public decimal? SinLong { get; set; }        
        public decimal? CosLat { get; set; }        
        public decimal? CosLong { get; set; }        
        public int? UnitID { get; set; }        
        public bool? BothDirections { get; set; }    
        public bool? MadeSafe { get; set; }        
        public int? ScheduledUserID { get; set; }        
        public bool? CoPilot { get; set; }        
        public int? ContractRoadID { get; set; }        
        public long? MadeSafeDate { get; set; }
        #endregion        
     }
}
