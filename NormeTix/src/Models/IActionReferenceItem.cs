/*
 * Links an action, by id and unique id, to a reference item within a task.
 */
namespace NormeTix.Models
{
    public interface IActionReferenceItem : ITableUploadable
    {
        int ActionID { get; set; }
        string ActionUniqueID { get; set; }
        int ReferenceItemID { get; set; }
        long ActualModified { get; set; }
        int TaskID { get; set; }
    }
}
