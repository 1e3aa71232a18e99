/*
 * Arguments that give the menu view model a HomeViewModel reference.
 */
namespace NormeTix.ViewModels
{
    public class MenuViewModelArguments
    {
        public HomeViewModel HomeViewModel { get; set; }
    }
}
