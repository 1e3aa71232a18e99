/*
 * Links a document to a job as a SQLite row, referencing each side both by integer ID and by
 * UniqueID string, with an optional Group number.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    [Serializable]
    public class JobDocument : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobDocument";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public JobDocument()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int JobID { get; set; }
        public int DocumentID { get; set; }
        /// <summary>
        /// Group is nullable, so a link need not belong to any group.
        /// </summary>
        public int? Group { get; set; }
        public long? LastSync { get; set; }
        public string JobUniqueID { get; set; }
        public string DocumentUniqueID { get; set; }
        #endregion
    }
}
