/*
 * Closes itself when CloseCommand runs, using the base class's _navigationService. The navigation
 * service passed to the constructor is kept in its own NavigationService field.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace NormeTix.ViewModels
{
    public class NewJobViewModel : BaseViewModel
    {
        IMvxNavigationService NavigationService;

        #region Constructors
        public NewJobViewModel(IMvxNavigationService navigationService) : base()
        {
            this.NavigationService = navigationService;
        }
        #endregion

        public ICommand CloseCommand => new MvxCommand(CloseCommandAction);
        private void CloseCommandAction()
        {
            _navigationService.Close(this);
        }
    }


}
