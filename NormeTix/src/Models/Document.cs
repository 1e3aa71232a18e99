/*
 * A sqlite-net row for a document: name, type, file extension, size, remote hash and URL, creator,
 * company scoping and an optional link to a source document.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Document : ITableUploadable
    {
        public const string TableNameConst = "Document";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long CreatedDate { get; set; }
        public int CreatedUserID { get; set; }
        public int Type { get; set; }
        public string FileExtension { get; set; }
        /// <summary>
        /// FileStatus is required while LocalFileStatus is nullable, so the two are tracked apart.
        /// </summary>
        public int FileStatus { get; set; }
        public long? FileSize { get; set; }
        public string RemoteHash { get; set; }
        public long? LastSync { get; set; }
        public int? CompanyID { get; set; }
        public int? AllowedCompanyID { get; set; }
        /// <summary>
        /// The source document is referenced both by int id and by UniqueID string.
        /// </summary>
        public int? SourceDocumentID { get; set; }
        public int? LocalFileStatus { get; set; }
        public string URL { get; set; }
        public string SourceDocumentUniqueID { get; set; }
    }
}
