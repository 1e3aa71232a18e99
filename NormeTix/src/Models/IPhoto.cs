/*
 * Describes a photo record tied to a source row by table name, id and unique id, with caption,
 * image type, file extension, location bytes and sync timestamps.
 */
namespace NormeTix.Models
{
    public interface IPhoto
    {
        int _id { get; set; }
        string Caption { get; set; }
        long CreatedDate { get; set; }
        int CreatedUserID { get; set; }
        string SourceTableName { get; set; }
        int SourceTableID { get; set; }
        string SourceTableUniqueID { get; set; }
        int Status { get; set; }
        long? Modified { get; set; }
        int ModifiedUserID { get; set; }
        int ImageType { get; set; }
        string FileExtension { get; set; }
        byte[] Location { get; set; }
        string UniqueID { get; set; }
        long? LastSync { get; set; }
    }
}
