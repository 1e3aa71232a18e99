/*
 * Declares a result class that has no members.
 */
namespace NormeTix.ViewModels
{
    public class ContainerContentListViewModelResult
    {
    }
}
