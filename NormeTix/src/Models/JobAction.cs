/*
 * Holds one recorded action against a job task as a SQLite row and exposes it through the IAction
 * interface. Four [Ignore] properties map the interface's general names onto the stored columns.
 * TaskID, OwnerID and CreatedDate read and write JobTaskID, JobID and JobDate. ActionJobID always
 * reads null and discards writes. CopyInstance builds a separate JobAction with the same property
 * values.
 */
using AutoMapper;
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class JobAction : IAction, ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobAction";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public JobAction()
        {

        }

        #endregion

        #region Properties

        public int JobID { get; set; }
        public int JobTaskID { get; set; }        
        public string Name { get; set; }
        public long JobDate { get; set; }
        public int SortOrder { get; set; }
        public string CustomText { get; set; }
        /// <summary>
        /// The Custom columns are all nullable, so an action can leave any or all of them unset.
        /// </summary>
        public bool? CustomBit { get; set; }
        public decimal? CustomNumber { get; set; }
        public long? CustomDate { get; set; }
        public int? CustomReferenceItemID { get; set; }        
        public long ActualModified { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public long? LastSync { get; set; }  
        public string UniqueID { get; set; }
        public string JobUniqueID { get; set; }

        [Ignore]
        public int TaskID
        {
            get
            {
                return this.JobTaskID;
            }
            set
            {
                this.JobTaskID = value;
            }
        }

        [Ignore]
        public int OwnerID
        {
            get
            {
                return this.JobID;
            }
            set
            {
                this.JobID = value;
            }
        }
        [Ignore]
        public long CreatedDate
        {
            get
            {
                return this.JobDate;
            }
            set
            {
                this.JobDate = value;
            }
        }
        /// <summary>
        /// ActionJobID has no backing value: reading it always yields null and assigning it has no
        /// effect, so code reading IAction.ActionJobID always sees null for a JobAction.
        /// </summary>
        [Ignore]
        public int? ActionJobID
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        /// <summary>
        /// Copies by running an AutoMapper JobAction-to-JobAction map onto a new instance, and the
        /// configuration is rebuilt on every call. Alias properties such as TaskID are mapped too,
        /// but they write the same values as their backing columns. TableName has no setter, so it
        /// is left alone.
        /// </summary>
        public IAction CopyInstance()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<JobAction, JobAction>();
            });

            IMapper iMapper = config.CreateMapper();
            IAction objCopy = new JobAction();
            iMapper.Map(this, objCopy);

            return objCopy;
        }
        #endregion
    }
}
