/*
 * Links a job action to a reference item as a SQLite row and exposes it through
 * IActionReferenceItem. ActionID and ActionUniqueID are unstored aliases that read and write
 * JobActionID and JobActionUniqueID, so a change made through either name lands in the same
 * column. TaskID is also excluded from the table but keeps its own value. That value is not
 * persisted, so after a save and reload it reads 0.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    [Serializable]
    public class JobActionReferenceItem : IActionReferenceItem, ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobActionReferenceItem";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; } 
        #endregion

        #region Constructors

        public JobActionReferenceItem()
        {
        } 
        #endregion

        #region Properties

        public int JobActionID { get; set; }
        public int ReferenceItemID { get; set; }        
        public long ActualModified { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public long? LastSync { get; set; }
        public string UniqueID { get; set; }
        public string JobActionUniqueID { get; set; }


        [Ignore]
        public int TaskID { get; set; }        
        [Ignore]
        public int ActionID
        {
            get
            {
                return this.JobActionID;
            }
            set
            {
                this.JobActionID = value;
            }
        }
        [Ignore]
        public string ActionUniqueID
        {
            get
            {
                return this.JobActionUniqueID;
            }
            set
            {
                this.JobActionUniqueID = value;
            }
        }

        #endregion
    }
}
