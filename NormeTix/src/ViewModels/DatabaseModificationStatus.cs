/*
 * Declares a status enum whose only value is Completed.
 */
namespace NormeTix.ViewModels
{
    public enum DatabaseModificationStatus
    {
        Completed
    }
}
