/*
 * Shows the details of one styled map feature that is passed in through navigation. MvvmCross
 * hands the argument to Prepare, which stores it. Initialize then checks it, loads the feature's
 * details and exposes the feature through StyledFeature. If the argument or its feature is
 * missing, the view model logs the failure, alerts the user and closes itself. Closing goes
 * through the navigation service, and the result type carries no data.
 */
using Acr.UserDialogs;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NormeTix.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class CustomMapLayerFeatureViewModelArguments
    {
        public StyledFeatureViewModel Feature { get; set; }
    }

    public class CustomMapLayerFeatureViewModelResult
    {
        public CustomMapLayerFeatureViewModelResult()
        {
          
        }
    }

    public class CustomMapLayerFeatureViewModel : MvxViewModel<CustomMapLayerFeatureViewModelArguments,CustomMapLayerFeatureViewModelResult>, IClosableViewModel
    {
        private CustomMapLayerFeatureViewModelArguments _parameter;

        private readonly ILogService _logService;

        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;

        public CustomMapLayerFeatureViewModel(ILogService logService,
                                              IMvxNavigationService navigationService,
                                              IUserDialogs userDialogService)
        {
            _logService = logService;
            _navigationService = navigationService;
            _userDialogService = userDialogService;
        }

        public override void Prepare(CustomMapLayerFeatureViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The null-conditional check catches both a null argument and an argument whose
            // Feature is null.
            if(_parameter?.Feature == null)
            {
                // The sync service is resolved from the IoC container here rather than injected,
                // and only its LastUsedHost is used, to tag the critical log entry.
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(LogLevel.Critical, 
                                                       "CustomMapLayerFeatureViewModel", 
                                                       "Unable to open custom map layer feature", 
                                                        syncService.LastUsedHost);

                await _userDialogService.AlertAsync("We weren't able to open that custom map layer, please try again!");
                await _navigationService.Close(this);
                // Returning here skips the loading below and leaves StyledFeature null, because
                // the view model is already closing.
                return;
            }

            // The details are loaded before the feature is assigned to StyledFeature.
            _parameter.Feature.LoadDetails(true);
            StyledFeature = _parameter.Feature;
        }

        public async Task CloseCommandAction() => await _navigationService.Close(this);
        /// <summary>
        /// Each read creates a new MvxAsyncCommand that wraps CloseCommandAction.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public StyledFeatureViewModel StyledFeature { get; set; }
    }
}
