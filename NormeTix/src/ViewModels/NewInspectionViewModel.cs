/*
 * Has no state of its own. Its close command asks the navigation service inherited from
 * BaseViewModel to close this view model.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class NewInspectionViewModel : BaseViewModel
    {
        #region Constructors
        public NewInspectionViewModel() : base() { }
        #endregion

        public ICommand CloseCommand => new MvxCommand(CloseCommandAction);
        private void CloseCommandAction()
        {
            _navigationService.Close(this);
        }

    }

}
