/*
 * Carries the options for opening the manage-my-information screen: password mode, current
 * password, user name, the home view model and two behaviour flags.
 */
namespace NormeTix.ViewModels
{
    public class ManageMyInformationViewModelArguments
    {
        public bool RemainUntilAuthenticated { get; set; }

        public ManageMyInformationViewModelPasswordMode Mode { get; set; }

        public string CurrentPassword { get; set; }

        public string UserName { get; set; }

        public bool SkipLocalCurrentPasswordCheck { get; set; }

        public HomeViewModel HomeViewModel { get; set; }
    }
}
