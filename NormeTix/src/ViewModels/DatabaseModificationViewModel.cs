/*
 * Runs the screen that brings the local database up to date, either by patching each table or by a
 * full rebuild, as chosen by the navigation argument. Prepare stores that argument and Initialize
 * then picks Patch or Rebuild from it. Patch adjusts the tables itself. It records the new
 * database version and calls Finished, or on any exception it logs and falls back to Rebuild.
 * Rebuild hands stored credentials to the build service, whose events update Title and Progress,
 * start follow-up downloads once the database is extracted, and end in Finished, a confirm dialog
 * or an alert.
 */
using Acr.UserDialogs;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.WebServices;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NormeTix.Data.Repository;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class DatabaseModificationViewModel : MvxViewModel<DatabaseModificationArguments>
    {
        /// <summary>
        /// Set in Prepare before Initialize reads it; when null, Initialize's switch matches no
        /// case and neither Patch nor Rebuild runs.
        /// </summary>
        private DatabaseModificationArguments _parameter;

        private readonly IAppInfoService _appInfoService;
        private readonly IDatabaseBuildService _dbBuildService;
        private readonly IDatabaseBuildWsService _dbBuildWsService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogService;
        private readonly IMvxMessenger _messenger;
        private readonly IHardwareService _hardwareService;
        /// <summary>
        /// The same token goes to KeepScreenOn when Patch or Rebuild starts and to AllowScreenOff
        /// in Finished, so the two calls pair up.
        /// </summary>
        private readonly NormeTix.Models.ScreenOnToken _screenOnToken;

        private const string LogName = "Database Modification";
        private const string ErrorLogName = "Database Modification Error";

        private string _title;
        private string _subtitle;
        private string _progress;

        public DatabaseModificationViewModel(IAppInfoService appInfoService, IDatabaseBuildService dbBuildService,
            IDatabaseBuildWsService dbBuildWsService, ILogService logService, IMvxNavigationService navigationService,
            ISettingsService settingsService, IUserDialogs userDialogService, IMvxMessenger messenger, IHardwareService hardwareService)
        {
            _appInfoService = appInfoService;
            _dbBuildService = dbBuildService;
            _dbBuildWsService = dbBuildWsService;
            _logService = logService;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _userDialogService = userDialogService;
            _messenger = messenger;
            _hardwareService = hardwareService;

            // These handlers drive the whole screen; they are unsubscribed when the view is
            // destroyed for good.
            _dbBuildService.DatabaseBuildStatusUpdate += DatabaseBuild_StatusUpdate;
            _dbBuildService.DatabaseBuildProgressUpdate += DatabaseBuild_ProgressUpdate;
            _dbBuildService.DatabaseBuildDatabaseExtracted += DatabaseBuild_DatabaseExtracted;
            _dbBuildService.DatabaseBuildComplete += DatabaseBuild_Complete;
        }

        public override void Prepare(DatabaseModificationArguments parameter)
        {
            base.Prepare();

            _parameter = parameter;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                _dbBuildService.DatabaseBuildStatusUpdate -= DatabaseBuild_StatusUpdate;
                _dbBuildService.DatabaseBuildProgressUpdate -= DatabaseBuild_ProgressUpdate;
                _dbBuildService.DatabaseBuildDatabaseExtracted -= DatabaseBuild_DatabaseExtracted;
                _dbBuildService.DatabaseBuildComplete -= DatabaseBuild_Complete;
            }

            base.ViewDestroy(viewFinishing);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Any modification other than Patch or Rebuild falls through with nothing started.
            switch (_parameter?.Modification)
            {
                case DatabaseModification.Patch:
                    await Patch();
                    break;
                case DatabaseModification.Rebuild:
                    await Rebuild();
                    break;
            }
        }

        private async Task Rebuild()
        {
            // The result of a rebuild comes back through the build events handled below, not from
            // this method, so Finished is reached from DatabaseBuild_Complete.
            _hardwareService.KeepScreenOn(_screenOnToken);

            // The user name comes from App.UserName, while the extraction handler reads the stored
            // "Username" key instead.
            var password = SecureStorage.Instance.GetValue("Password");
            var refreshToken = SecureStorage.Instance.GetValue("RefreshToken");
            var accessToken = SecureStorage.Instance.GetValue("AccessToken");
            var tokenScheme = SecureStorage.Instance.GetValue("TokenScheme");

            await _dbBuildService.Rebuild(App.UserName, password, refreshToken, accessToken, tokenScheme);
        }

        /// <summary>
        /// Gives each table of the local database the columns of this version's models and keeps
        /// its rows; a table the database lacks is created. If that fails, the database is rebuilt
        /// instead.
        /// </summary>
        private async Task Patch()
        {
            _hardwareService.KeepScreenOn(_screenOnToken);
            Title = "Updating your database";

            try
            {
                // The last two tests match PatchTable's constraints (ITable and a public
                // parameterless constructor for new()), so MakeGenericMethod accepts every type
                // kept here.
                var tableTypes = typeof(ITable).Assembly.GetTypes()
                    .Where(type => type.Namespace == typeof(ITable).Namespace && type.IsClass && !type.IsAbstract && typeof(ITable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    .ToList();
                // PatchTable is private and static, hence these binding flags; the generic method
                // is closed over each table type below.
                var patchTable = typeof(DatabaseModificationViewModel).GetMethod(nameof(PatchTable), BindingFlags.NonPublic | BindingFlags.Static);
                for (var index = 0; index < tableTypes.Count; index++)
                {
                    // Set before each table is done and with integer division, so with 8 tables it
                    // shows 0, 12, 25, 37, 50, 62, 75, 87 and never 100.
                    Progress = $"{index * 100 / tableTypes.Count}%";
                    // Invoke returns object, so it is cast to Task and awaited; tables are handled
                    // one at a time and any failure, thrown or faulted, reaches the catch.
                    await (Task)patchTable.MakeGenericMethod(tableTypes[index]).Invoke(null, null);
                }

                // Stored only after every table succeeded, so a failure part way through leaves
                // the previous version recorded.
                _settingsService.DatabaseVersion = DatabaseValue.Version;
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, ErrorLogName, "Patch failed, rebuilding", ex);
                await Rebuild();
                // Returning here skips Finished; after a rebuild it is reached through
                // DatabaseBuild_Complete.
                return;
            }

            Finished();
        }

        private static Task PatchTable<T>() where T : class, ITable, new()
        {
            // The per-table work is whatever CreateRepositoryAsync does on the repository resolved
            // for T.
            return Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<T>>().CreateRepositoryAsync();
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }

        public string Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public string Version
        {
            get { return "Version " + _appInfoService.Version; }
        }

        public string Copyright
        {
            // The year is read from the clock each time the property is read.
            get { return $"Copyright @ Contoso Field Software Pty Ltd. 2013 - {DateTime.Now.Year}"; }
        }

        public void Finished()
        {
            // Releases the screen, loads terminology for the current company, then closes this
            // screen before publishing Completed and navigating home.
            _hardwareService.AllowScreenOff(_screenOnToken);
            Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);
            Mvx.IoCProvider.Resolve<IAutoPilotService>().ConfirmStorageExists();
            // Started without awaiting, so closing and navigation do not wait for the company
            // settings to load.
            LoadCompanySettings().DoNotAwait();
            _navigationService.Close(this);

            var databaseModificationMessage = new DatabaseModificationMessage(this)
            {
                Status = DatabaseModificationStatus.Completed
            };

            _messenger.Publish(databaseModificationMessage);

            _navigationService.Navigate<HomeViewModel>();
        }

        public void FailedGoToLogin()
        {
            // Closes this screen first, then opens the login screen.
            _navigationService.Close(this);
            _navigationService.Navigate<LoginViewModel>();
        }

        private void DatabaseBuild_StatusUpdate(object dbBuild, DatabaseBuildStatusEventArgs e)
        {
            Title = e.CurrentStatus;
        }

        private void DatabaseBuild_ProgressUpdate(object dbBuild, DatabaseBuildProgressEventArgs e)
        {
            // Percentage and message are both optional and the space is added only when both
            // exist: 40 and "Downloading" give "40% Downloading", 40 alone gives "40%", "Waiting"
            // alone gives "Waiting".
            Progress = $"{(e.Percentage == null ? "" : e.Percentage + "%")}{(e.Percentage == null || e.Message == null ? "" : " ")}{e.Message}";
        }

        private void DatabaseBuild_DatabaseExtracted(object dbBuild, DatabaseBuildDatabaseExtractedEventArgs e)
        {
            // Sets the event's Continue flag before the follow-up work below.
            e.Continue = true;

            var username = SecureStorage.Instance.GetValue("Username");
            var password = SecureStorage.Instance.GetValue("Password");
            var refreshToken = SecureStorage.Instance.GetValue("RefreshToken");
            var accessToken = SecureStorage.Instance.GetValue("AccessToken");
            var tokenScheme = SecureStorage.Instance.GetValue("TokenScheme");
            var deviceId = Constants.DeviceInfo.DeviceId;

            // The returned task is discarded, so this handler neither waits for the call nor
            // observes its result.
            _ = _dbBuildWsService.ClearForceRebuild(username, password, refreshToken, accessToken, tokenScheme, deviceId);

            // Runs the caller-supplied callback, if any, as soon as extraction is reported.
            if (_parameter?.RunWhenRebuildComplete != null)
            {
                _parameter.RunWhenRebuildComplete();
            }

            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            cloudService.QueueCustomMapLayers(false, true);
            cloudService.DownloadQueuedAndLiveUrls(_dbBuildWsService.HostUrl).DoNotAwait();
        }

        private void DatabaseBuild_Complete(object dbBuild, DatabaseBuildCompleteEventArgs e)
        {
            // A failed build with DatabaseComplete set asks the user whether to go on; any other
            // failure shows ErrorMessage and leaves this screen open.
            if (!e.Success)
            {
                if (e.DatabaseComplete)
                {
                    // The dialog is awaited inside Task.Run, so the handler returns at once; Yes
                    // calls Finished and No calls ClearSettings.
                    Task.Run(async () =>
                    {
                        if (await _userDialogService.ConfirmAsync(new ConfirmConfig
                        {
                            Title = "Unable to create images",
                            Message = "We were unable to generate your image file at this time (please contact support).  Would you like to log in anyway?",
                            OkText = "Yes",
                            CancelText = "No"
                        }).ConfigureAwait(true))
                        {
                            Finished();
                        }
                        else
                        {
                            ClearSettings();
                        }
                    });
                }
                else
                {
                    _userDialogService.Alert(e.ErrorMessage, "Something went wrong");
                }

                return;
            }

            // Only a successful build reaches Finished directly.
            Finished();
        }

        private void ClearSettings()
        {
            // Removes the same stored credential keys that Rebuild and the extraction handler
            // read, then clears the settings service and resets the user and company IDs to 0.
            SecureStorage.Instance.DeleteKey("Username");
            SecureStorage.Instance.DeleteKey("Password");
            SecureStorage.Instance.DeleteKey("RefreshToken");
            SecureStorage.Instance.DeleteKey("AccessToken");
            SecureStorage.Instance.DeleteKey("TokenScheme");
            _settingsService.Clear();
            App.UserID = 0;
            App.CompanyID = 0;
        }
    }
}
