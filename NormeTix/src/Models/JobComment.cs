/*
 * Stores one comment on a job as a SQLite row, with the author's first and last names held in the
 * row itself and the job referenced by both JobID and JobUniqueID.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    [Serializable]
    public class JobComment : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobComment";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; } 
        #endregion

        #region Constructors

        public JobComment()
        {
        } 
        #endregion

        #region Properties
        public int JobID { get; set; }
        public string Comment { get; set; }

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// ActualModified is a non-nullable long and reads 0 when unset, whereas Modified may be
        /// null.
        /// </summary>
        public long ActualModified { get; set; }

        public string CreatedFirstName { get; set; }
        public string CreatedLastName { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public string JobUniqueID { get; set; }

        /// <summary>
        /// CoPilot is nullable, so a comment can leave it unset as well as true or false.
        /// </summary>
        public bool? CoPilot { get; set; }
        #endregion
    }

}
