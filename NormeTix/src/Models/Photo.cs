/*
 * Stores one photo as a SQLite row linked to a record in any table. The link is held through
 * SourceTableName together with SourceTableID or SourceTableUniqueID. Location holds a byte array,
 * alongside the URL and ThumbnailURL strings. CopyInstance gives a separate Photo with the same
 * values.
 */
using AutoMapper;
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Photo : ITableUploadable, IPhoto
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Photo";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; } 
        #endregion

        #region Constructors

        public Photo()
        {
        } 
        #endregion

        #region Properties
        public string Caption { get; set; }
        public long CreatedDate { get; set; }
        public int CreatedUserID { get; set; }
        public string SourceTableName { get; set; }
        public int SourceTableID { get; set; }
        public string SourceTableUniqueID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ImageType { get; set; }
        public string FileExtension { get; set; }
        public byte[] Location { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public string URL { get; set; }
        public string ThumbnailURL { get; set; }

        //Do not want to store this field!
        [Ignore]
        public bool TakenFromCamera { get; set; }
        #endregion

        /// <summary>
        /// Builds a Photo-to-Photo AutoMapper map on each call and copies onto a new instance.
        /// AllowNullCollections keeps a null Location array null in the copy instead of turning it
        /// into an empty array. TakenFromCamera is copied as well, because mapping follows the
        /// class properties, not the table columns.
        /// </summary>
        public Photo CopyInstance()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                cfg.CreateMap<Photo, Photo>();
            });

            IMapper iMapper = config.CreateMapper();
            var objCopy = new Photo();
            iMapper.Map(this, objCopy);

            return objCopy;
        }
    }
}
