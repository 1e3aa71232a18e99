/*
 * Base for MvvmCross view models that take a navigation parameter of reference type T. At
 * construction it resolves a web service and the navigation service from the IoC container, and it
 * offers loading, busy and changed flags that notify bound views. GoBackCommand closes the view
 * model through navigation, and OnResume raises a change for every property so bound views
 * refresh.
 */
using NormeTix.WebServices;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public abstract class BaseViewModel<T> : MvxViewModel<T> where T : class
    {
        protected readonly IMvxNavigationService _navigationService;
        public readonly IDatabaseBuildWsService _soapService;

        /// <summary>
        /// Both services come from the container at construction, so they must be registered before
        /// any subclass is created.
        /// </summary>
        public BaseViewModel()
        {
            _soapService = Mvx.IoCProvider.Resolve<IDatabaseBuildWsService>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        }

        protected bool isLoading = false;
        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        #region Loading flag

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _changed = false;
        public bool Changed
        {
            get { return _changed; }
            set { SetProperty(ref _changed, value); }
        }

        #endregion

        #region Go Back Command

        /// <summary>
        /// A new command is built on each read; executing it asks the navigation service to close
        /// this view model.
        /// </summary>
        public ICommand GoBackCommand
        {
            get
            {
                return new MvxCommand(() => _navigationService.Close(this));
            }
        }

        #endregion

        /// <summary>
        /// This method is called right after the View is Resumed as part of the standard <see cref="!:http://msdn.microsoft.com/en-us/library/system.windows.application.deactivated.aspx" /> mechanism.
        /// Virtual so calling View can override and customise if required
        /// </summary>
        public virtual void OnResume()
        {
            RaiseAllPropertiesChanged();
        }
    }
}
