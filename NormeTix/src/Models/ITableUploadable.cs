/*
 * Adds a last-sync time and unique id for uploadable rows.
 */
namespace NormeTix.Models
{
    public interface ITableUploadable : ITable
    {
        long? LastSync { get; set; }
        string UniqueID { get; set; }
    }
}
