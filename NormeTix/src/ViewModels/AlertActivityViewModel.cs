/*
 * Backs a closable alert screen. It reuses every dependency and behaviour of AlertViewModel by
 * passing all sixteen constructor arguments straight through to it. It adds only a close command
 * and a toolbar flag for the view to bind to.
 */
using System.Windows.Input;
using NormeTix.Data.DataServices.NotificationJobInspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Acr.UserDialogs;
using NormeTix.Extras;
using AutoMapper;

namespace NormeTix.ViewModels
{
    public class AlertActivityViewModel : AlertViewModel
    {
        public AlertActivityViewModel(IReadableRepositoryAsync<Asset> assetRepository, ICrashReportingService crashReportingService, IDbSettingService dbSettingsService, IFullSyncService fullSyncService, IReadableRepositoryAsync<Inspection> inspectionRepository, IReadableRepositoryAsync<Job> jobRepository, ILogService logService, IMvxMessenger messenger, IMvxNavigationService navigationService, INotificationJobInspectionService notificationService, IPermissionsService permissionsService, IPushNotificationService pushNotificationService, ISettingsService settingsService, IReadableRepositoryAsync<SystemUser> systemUserRepository, ITerminologyService termService, IUserDialogs userDialogService) : base(assetRepository, crashReportingService, dbSettingsService, fullSyncService, inspectionRepository, jobRepository, logService, messenger, navigationService, notificationService, permissionsService, pushNotificationService, settingsService, systemUserRepository, termService, userDialogService)
        {
        }

        public ICommand CloseCommand
        {
            // Each read of this property builds a new MvxCommand, so two reads return two distinct
            // command instances.
            get { return new MvxCommand(CloseCommandAction); }
        }

        private void CloseCommandAction()
        {
            // Dismisses the screen by asking the navigation service inherited from the base class
            // to close this view model.
            _navigationService.Close(this);
        }

        public bool ShowToolbar
        {
            // Always true, so any view binding to it shows the toolbar on this screen.
            get { return true; }
        }
    }
}
