
/*
 * Result type for the menu view model; it carries no values.
 */
namespace NormeTix.ViewModels
{
    public class MenuViewModelResult
    {
    }
}
