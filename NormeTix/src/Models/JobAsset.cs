/*
 * Stores one asset attached to a job as a SQLite row, optionally narrowed to a carriageway and a
 * chainage span, with the job and asset referenced both by integer ID and by UniqueID.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class JobAsset : ITableUploadable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "JobAsset";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public JobAsset()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int JobID { get; set; }
        public int AssetID { get; set; }
        public bool Generated { get; set; }
        public int? Carriageway { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public long? LastSync { get; set; }
        public string JobUniqueID { get; set; }
        public string AssetUniqueID { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, and all of them are value types or immutable
        /// strings, so changing the copy never alters the original. The _id key is copied too, so
        /// the clone names the same row until _id is changed.
        /// </summary>
        public JobAsset ShallowCopy()
        {
            return (JobAsset)this.MemberwiseClone();
        }

        #endregion
    }
}
