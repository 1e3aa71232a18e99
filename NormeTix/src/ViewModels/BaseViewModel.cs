using NormeTix.WebServices;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Base for screens without a navigation parameter; services come from the IoC container, so it
    /// must be registered before any view model is built.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        #region Variables

        protected readonly IMvxNavigationService _navigationService;
        protected readonly IDatabaseBuildWsService _soapService;

        #endregion

        #region Constructor

        public BaseViewModel()
        {
            _soapService = Mvx.IoCProvider.Resolve<IDatabaseBuildWsService>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        }

        #endregion

        #region Properties

        #region Loading flag

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        #endregion

        #region Go Back Command

        public ICommand GoBackCommand
        {
            get
            {
                // A new command is built on every read; binding code should not rely on getting
                // the same instance twice.
                return new MvxCommand(() => _navigationService.Close(this));
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// This method is called right after the View is Resumed as part of the standard <see cref="!:http://msdn.microsoft.com/en-us/library/system.windows.application.deactivated.aspx" /> mechanism.
        /// Virtual so calling View can override and customise if required
        /// </summary>
        public virtual void OnResume()
        {
            // Re-raises every property so bindings pick up anything that changed while the view
            // was in the background.
            RaiseAllPropertiesChanged();
        }
    }
}
