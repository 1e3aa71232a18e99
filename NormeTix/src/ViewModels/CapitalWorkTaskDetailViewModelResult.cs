/*
 * Declares an empty result type with no properties, so it returns no data.
 */
namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskDetailViewModelResult
    {
    }
}
