/*
 * Describes an uploadable action belonging to a task and owner, with one custom value slot per
 * type: text, bit, number, date or reference item.
 */
namespace NormeTix.Models
{
    public interface IAction : ITableUploadable
    {
        string Name { get; set; }
        string CustomText { get; set; }
        bool? CustomBit { get; set; }
        decimal? CustomNumber { get; set; }
        long? CustomDate { get; set; }
        int? CustomReferenceItemID { get; set; }
        int SortOrder { get; set; }
        int TaskID { get; set; }
        int OwnerID { get; set; }
        long CreatedDate { get; set; }
        IAction CopyInstance();
        int? ActionJobID { get; set; }
    }
}
