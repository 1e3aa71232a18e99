/*
 * Stores one notification for a system user as a SQLite row, with optional links to a job, an ETS
 * record and an inspection. The sender's name and the road, activity and hazard details are held
 * as text in the row itself rather than as IDs.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    [Serializable]
    public class Notification : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Notification";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; } 
        #endregion

        #region Constructors

        public Notification()
        {
        } 
        #endregion

        #region Properties
        public int SystemUserID { get; set; }
        public int? JobID { get; set; }
        public string ETSID { get; set; }
        public long? DateCreated { get; set; }
        /// <summary>
        /// DateRead is nullable, so null marks a notification with no read time recorded.
        /// </summary>
        public long? DateRead { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int Status { get; set; }
        public string CreatedUserFirstName { get; set; }
        public string CreatedUserLastName { get; set; }
        public int? Action { get; set; }
        public int? ActivityType { get; set; }        
        public string HazardCode { get; set; }
        public string RoadName { get; set; }
        public string ActivityName { get; set; }
        public int? InspectionID { get; set; }
        public string UniqueID { get; set; }
        public string Description { get; set; }
        public long? LastSync { get; set; }
        #endregion
    }
}
