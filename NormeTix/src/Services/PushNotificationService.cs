/*
 * Keeps this device registered for push messages and turns each incoming push into on-screen
 * alerts. When a push arrives, the service asks the sync service to download the Notification
 * table. When a TableDownloaded message for that table comes back through the messenger, it builds
 * a permissions filter once. It then publishes the unread count and walks a fixed list of
 * categories. Each category queries matching notifications, flags them as displayed in the
 * repository, and shows one dialog for the whole group. The constructor already listens for sync
 * messages, but Firebase events are only handled after SetupForNotifications has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NormeTix.LocalModels;
using NormeTix.Models.Composite;
using NormeTix.WebServices;
using static NormeTix.Constants;
using MvvmCross;
using NormeTix.Data.DataServices.NotificationJobInspections;
using System.Linq.Expressions;
using NormeTix.Models;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.Repository;
using Newtonsoft.Json;
using MvvmCross.Logging;
using NormeTix.Data.DataServices.Settings;
using NormeTix.ViewModels;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Services;
using NormeTix.Extensions;
using Acr.UserDialogs;

namespace NormeTix.Services
{
    /// <summary>
    /// Shared state is limited to the injected services, the sync subscription token and
    /// HideGoToAlertsButton, which every dialog shown by ShowNotification reads at the moment it
    /// opens.
    /// </summary>
    public class PushNotificationService : IPushNotificationService
    {
        /// <summary>
        /// One value per category, in the same order as the Show steps run in
        /// ReadAndShowNotifications, minus the custom category.
        /// </summary>
        private enum NotificationId
        {
            Ets,
            NewAssigned,
            ExistingAssigned,
            ApprovedProvisional,
            HazardJob,
            FlaggedJob,
            MyJobUpdated,
            MyJobCompleted,
            InspectionExpertRequired,
            InspectionFormAssigned,
        }
        readonly IConnectivityService _connectivityService;
        readonly ICrashReportingService _crashReportingService;
        readonly IDbSettingService _dbSettingService;
        readonly IFullSyncService _fullSyncService;
        readonly ILogService _logService;
        readonly IMvxMessenger _messenger;
        readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;
        readonly INotificationJobInspectionService _notificationService;
        readonly IWritableRepositoryAsync<NormeTix.Models.Notification> _notificationRepository;
        readonly IPermissionsService _permissionsService;
        readonly ITerminologyService _termService;
        readonly IUserDialogs _userDialogService;
        /// <summary>
        /// The messenger keeps subscriptions alive only while their token is referenced, so this
        /// field is what keeps OnSyncMessage receiving messages for the service's lifetime.
        /// </summary>
        readonly MvxSubscriptionToken _syncMessage;
        /// <summary>
        /// Static, so the value is shared by every instance of the service rather than held per
        /// instance.
        /// </summary>
        public static bool CheckForNotifications
        {
            get;
            set;
        }

        /// <summary>
        /// True gives a single-button alert; false gives a confirm dialog whose second button opens
        /// the alerts screen.
        /// </summary>
        public bool HideGoToAlertsButton { get; set; }

        public PushNotificationService(
            IConnectivityService connectivityService, 
            ICrashReportingService crashReportingService, 
            IDbSettingService dbSettingService,
            IFullSyncService fullSyncService, 
            ILogService logService, 
            IMvxMessenger messenger, 
            IMvxNavigationService navigationService, 
            INotificationJobInspectionService notificationService,
            IWritableRepositoryAsync<NormeTix.Models.Notification> notificationRepository,
            IPermissionsService permissionsService,
            ITerminologyService termService, 
            IUserDialogs userDialogService)
        {
            _connectivityService = connectivityService;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _notificationService = notificationService;
            _notificationRepository = notificationRepository;
            _permissionsService = permissionsService;
            _termService = termService;
            _userDialogService = userDialogService;
            // Subscribing here rather than in SetupForNotifications means Notification table
            // downloads started elsewhere also trigger the category dialogs.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }

        /// <summary>
        /// Uploads the token the plugin already holds, then hooks token refresh and incoming data
        /// so later tokens are uploaded and later pushes start a download.
        /// </summary>
        public void SetupForNotifications()
        {
            if (FirebasePushNotification.Instance.Token != null)
            {
                // Not awaited, so setup returns at once; UpdateId catches and logs its own
                // exceptions and reports failure as false.
                UpdateId(FirebasePushNotification.Instance.Token).DoNotAwait();
            }
            // An async lambda, so the plugin does not wait for the upload; each refreshed token is
            // sent as it arrives.
            FirebasePushNotification.Instance.OnTokenRefresh += (async (object sender, Plugin.FirebasePushNotification.FirebasePushNotificationTokenEventArgs e) =>
            {
                await UpdateId(e.Token);
            });

            FirebasePushNotification.Instance.OnNotificationReceived += (object sender, Plugin.FirebasePushNotification.FirebasePushNotificationDataEventArgs e) =>
            {
                OnNotificationReceived(sender, e);
            };

        }

        /// <summary>
        /// Sends the push token to the server and returns the server call's result. It returns
        /// false without calling the server when there is no internet or no host URL can be found.
        /// Exceptions are logged with the token and also turn into false.
        /// </summary>
        private async Task<bool> UpdateId(string id)
        {
            try
            {
                if (!await _connectivityService.IsInternetAvailable()) { return false; }
                var buildService = Mvx.IoCProvider.Resolve<IDatabaseBuildWsService>();

                // The host is looked up from version information only while the build service has
                // none; once set, later calls reuse it.
                if (buildService.HostUrl == null)
                {
                    var info = await Mvx.IoCProvider.Resolve<IVersionInformationService>().GetVersionInformation();
                    // A null info or an empty URL both end the upload here, leaving HostUrl unset
                    // so the next call tries the lookup again.
                    if (string.IsNullOrEmpty(info?.Url))
                    {
                        return false;
                    }

                    buildService.HostUrl = info.Url;
                }


                // Stored credentials and tokens are read from SecureStorage on every call, so a
                // re-login before a token refresh sends the current values.
                return await buildService.UpdateGcmId(id,
                    SecureStorage.Instance.GetValue("Username"),
                    SecureStorage.Instance.GetValue("Password"),
                    SecureStorage.Instance.GetValue("RefreshToken"),
                    SecureStorage.Instance.GetValue("AccessToken"),
                    SecureStorage.Instance.GetValue("TokenScheme"),
                    Constants.DeviceInfo.DeviceId);
            }
            catch (Exception e)
            {
                await Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(LogLevel.Critical, "PushNotificationService", "Unable to update Firebase ID to " + id, e, _fullSyncService.LastUsedHost);
                return false;
            }
        }

        /// <summary>
        /// Uses the push payload only to check it is not empty; the content itself is never read,
        /// and the actual display work happens in OnSyncMessage once the Notification table
        /// download is reported.
        /// </summary>
        void OnNotificationReceived(object source, Plugin.FirebasePushNotification.FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                _crashReportingService.RecordAction("PushNotificationService - OnNotificationReceived", new List<string>() { "PushNotificationService", "OnNotificationReceived" });

                var data = (e.Data);
                // An empty or missing data set is treated as nothing to do, so no download is
                // requested for it.
                if (data.IsNullOrEmpty())
                {
                    return;
                }

                _fullSyncService.DownloadSingleTable("Notification", false, false);
            }
            catch (Exception ex)
            {
                // Logging errors here is not awaited because this handler is synchronous.
                Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(LogLevel.Critical, "PushNotificationService", "OnNotificationReceived failed", ex, _fullSyncService?.LastUsedHost);
            }
        }

        /// <summary>
        /// Reacts only to a finished download of the Notification table and does the query and
        /// dialog work on a worker task, so the messenger's publishing thread is not held while
        /// dialogs wait for the user.
        /// </summary>
        void OnSyncMessage(SyncMessage message)
        {
            try
            {
                // The && stops evaluation early, so TableDownloadedDetails is only read for
                // TableDownloaded messages.
                if (message.SyncMessageType == SyncMessage.MessageType.TableDownloaded && message.TableDownloadedDetails.Table == "Notification")
                {
                    _crashReportingService.RecordAction($"{nameof(PushNotificationService)} - {nameof(OnSyncMessage)} - {message?.SyncMessageType}", new List<string>() { "PushNotificationService", "OnSyncMessage" });
                    Task.Run(async () =>
                    {
                        // Permissions are fetched once per download and the same action is reused
                        // for the count and for every category below.
                        var filterAction = await GetActionToApplyPermissionsFilter();

                        // The count filter has no category or InactiveActions criteria, so the
                        // published number covers every unread active notification the user may
                        // see, including ones already shown in a dialog.
                        NotificationJobInspectionFilter jobsFilter = new NotificationJobInspectionFilter
                        {
                            Read = false,
                            Status = (int)DatabaseValue.Status.Active
                        };
                        filterAction(jobsFilter);

                        int notificationCount = await _notificationService.GetCount(jobsFilter);
                        // The count goes out before any dialog opens, so badges update even while
                        // the user is still dismissing alerts.
                        _messenger.Publish(new NotificationMessage(this) { NotificationCount = notificationCount, NotificationMessageType = NotificationMessage.MessageType.NotificationCountUpdated });


                        await ReadAndShowNotifications(filterAction);
                    });
                }
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(LogLevel.Critical, "PushNotificationService", "OnSyncMessage failed", ex, _fullSyncService?.LastUsedHost);
            }
        }

        /// <summary>
        /// Counts straight from the repository on DateRead alone, with no status or permission
        /// filter, so it can be true while the published count is zero.
        /// </summary>
        public async Task<bool> AreThereUnreadNotifications()
        {
            return (await _notificationRepository.CountAsync(notification => notification.DateRead == null)) > 0;
        }

        /// <summary>
        /// Categories run strictly one after another, and each awaits its own dialog, so at most
        /// one dialog is open at a time and they appear in this order. Every category filter lists
        /// NotificationDisplayed in InactiveActions. ShowNotification sets that flag on what it
        /// shows before opening the dialog, so each later category queries after the earlier ones
        /// have flagged their records.
        /// </summary>
        async Task ReadAndShowNotifications(Action<INotificationJobInspectionFilter> filterAction)
        {
            await ShowEtsCreatedNotification(filterAction);
            await ShowNewAssignedJobNotification(filterAction);
            await ShowExistingAssignedJobNotification(filterAction);
            await ShowApprovedProvisionalJobNotification(filterAction);
            await ShowHazardJobNotification(filterAction);
            await ShowFlaggedJobNotification(filterAction);
            await ShowMyJobUpdatedNotification(filterAction);
            await ShowMyJobCompletedNotification(filterAction);
            await ShowInspectionExpertRequiredNotification(filterAction);
            await ShowInspectionFormAssignedNotification(filterAction);
            await ShowCustomNotification(filterAction);
        }

        /// <summary>
        /// ETS job category: unread, active, with both a job id and an ETS id, and the listed
        /// action values. The configurable ETS term is used in every title and message.
        /// </summary>
        async Task ShowEtsCreatedNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            string etsTerm = _termService.GetTerminology(TerminologyKey.ETS);

            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                EtsIdNotNull = true,
                ActiveActions = new List<int>
                {
                    1
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            // The permission action is applied after the category criteria are set; it writes only
            // the four assignment fields and leaves the criteria above untouched.
            filterAction(jobsFilter);

            // Example single message: with RoadName null it reads "<first> <last> created Job 42"
            // followed by a newline and the activity name; with a road name, that road sits on its
            // own line in between.
            await ShowNotification(jobsFilter,
                notification => "New " + etsTerm + " Job",
                "New " + etsTerm + " Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} created Job {notification.JobID}\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} {etsTerm} jobs have been created.");
        }

        /// <summary>
        /// Same shape as the existing-assigned category, but its first ActiveActions value is 1
        /// where that one uses 2; both include Assigned.
        /// </summary>
        async Task ShowNewAssignedJobNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActiveActions = new List<int>
                {
                    1,
                    (int)DatabaseValue.NotificationAction.Assigned
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "New Assigned Job",
                "New Assigned Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} created Job {notification.JobID} and assigned it to you.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs have been created and assigned to you.");
        }

        /// <summary>
        /// Differs from the new-assigned filter only in the first ActiveActions value, so each
        /// assigned job is placed in one of the two dialogs by that value.
        /// </summary>
        async Task ShowExistingAssignedJobNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActiveActions = new List<int>
                {
                    2,
                    (int)DatabaseValue.NotificationAction.Assigned
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Assigned Job",
                "Assigned Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} assigned Job {notification.JobID} to you.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} existing jobs have been assigned to you.");
        }

        /// <summary>
        /// Narrowed to provisional activities with the Approved action. The term lookup comes after
        /// filterAction only for readability; the two steps do not depend on each other.
        /// </summary>
        async Task ShowApprovedProvisionalJobNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActivityType = (int)DatabaseValue.NotificationActivityType.Provisional,
                ActiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.Approved
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            string provisionalTerm = _termService.GetTerminology(TerminologyKey.Provisional);

            await ShowNotification(jobsFilter,
                notification => "Approved " + provisionalTerm + " Job",
                "Approved " + provisionalTerm + " Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} approved Job {notification.JobID}.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs have been approved.");
        }

        /// <summary>
        /// Uses the same ActiveActions as the ETS category but requires a hazard code instead of an
        /// ETS id, so a job with both is queried by both categories; the ETS category runs first.
        /// </summary>
        async Task ShowHazardJobNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                HazardCodeNotNull = true,
                ActiveActions = new List<int>
                {
                    1
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            // The configurable hazard term appears in the single title, the plural title and both
            // message forms.
            string hazardTerm = _termService.GetTerminology(TerminologyKey.Hazard);

            await ShowNotification(jobsFilter,
                notification => "New " + hazardTerm + " Job",
                "New " + hazardTerm + " Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} created a new {hazardTerm} Job, {notification.JobID}.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} {hazardTerm} jobs have been created.");
        }

        /// <summary>
        /// Single Flagged action, with no ETS, hazard or activity type constraint.
        /// </summary>
        async Task ShowFlaggedJobNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.Flagged
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Flagged Job",
                "Flagged Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} flagged Job {notification.JobID} to you.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs have been flagged to you.");
        }

        /// <summary>
        /// Pairs the literal 2 with CreatedByUser, which sets it apart from the completed category
        /// below, where Closed takes that place.
        /// </summary>
        async Task ShowMyJobUpdatedNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActiveActions = new List<int>
                {
                    2,
                    (int)DatabaseValue.NotificationAction.CreatedByUser
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Updated Job",
                "Updated Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} updated Job {notification.JobID} that you created.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs that you created have been updated.");
        }

        /// <summary>
        /// Pairs Closed with CreatedByUser; the wording assumes the current user created the job,
        /// as that flag is part of the filter.
        /// </summary>
        async Task ShowMyJobCompletedNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                JobIdNotNull = true,
                ActiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.Closed,
                    (int)DatabaseValue.NotificationAction.CreatedByUser
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Completed Job",
                "Completed Jobs",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} completed Job {notification.JobID} that you created.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs that you created have been completed.");
        }

        /// <summary>
        /// Filters on an inspection id and the ExpertInspection activity type with no ActiveActions
        /// list. The message still prints JobID, so it shows whatever job value the record carries.
        /// </summary>
        async Task ShowInspectionExpertRequiredNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                InspectionIdNotNull = true,
                ActivityType = (int)DatabaseValue.NotificationActivityType.ExpertInspection,
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Specialist Required",
                "Specialist Required",
                notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} has created Job {notification.JobID}, and it requires an expert inspection.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} jobs have been created that require an expert inspection.");
        }

        /// <summary>
        /// Inspection-based like the expert category, but for InspectionFormAssigned. The message
        /// falls back to the word "form" when InspectionTypeName is null.
        /// </summary>
        async Task ShowInspectionFormAssignedNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                InspectionIdNotNull = true,
                ActivityType = (int)DatabaseValue.NotificationActivityType.InspectionFormAssigned,
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "Form Assigned to You",
                "Forms Assigned to You",
                 notification => $"{notification.CreatedUserFirstName} {notification.CreatedUserLastName} has created {notification.InspectionTypeName ?? "form"} {notification.InspectionID}, and assigned it to you.\n" + (notification.RoadName != null ? notification.RoadName + "\n" : "") + notification.ActivityName,
                notificationCount => $"{notificationCount} forms have been created and assigned to you.");
        }

        /// <summary>
        /// Catch-all for ExpressionNotification records, with no job or inspection id requirement.
        /// It runs last, so records in other categories have already been flagged before it
        /// queries.
        /// </summary>
        async Task ShowCustomNotification(Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter> filterAction)
        {
            NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter jobsFilter = new NormeTix.Data.DataServices.NotificationJobInspections.NotificationJobInspectionFilter
            {
                Read = false,
                Status = (int)DatabaseValue.Status.Active,
                ActiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.ExpressionNotification
                },
                InactiveActions = new List<int>
                {
                    (int)DatabaseValue.NotificationAction.NotificationDisplayed
                }
            };
            filterAction(jobsFilter);

            await ShowNotification(jobsFilter,
                notification => "From " + string.Join(" ", notification.ModifiedUserFirstName, notification.ModifiedUserLastName),
                "Asset Vision",
                 notification => notification.ActivityName,
                notificationCount => $"{notificationCount} alerts have been raised.");
        }

        /// <summary>
        /// Shared display step for every category. It counts matches and does nothing when there
        /// are none. Otherwise it fetches the records and picks single or plural wording from the
        /// count, then sets the displayed flag on every fetched record in batches before opening
        /// the dialog. Callers supply the wording as functions so text is only built for the case
        /// actually chosen.
        /// </summary>
        async Task ShowNotification(INotificationJobInspectionFilter filter,
            Func<NotificationJobInspection, string> singleNotificationTitle,
            string multipleNotificationTitle,
            Func<NotificationJobInspection, string> singleNotificationMessage,
            Func<int, string> multipleNotificationsMessage)
        {
            // The count, not the fetched list length, decides between single and plural wording;
            // the fetched list decides which records are flagged.
            int notificationCount = await _notificationService.GetCount(filter);
            if (notificationCount > 0)
            {
                var notificationJobInspections = await _notificationService.GetNotifications(filter);

                string message = "";
                string title;

                if (notificationCount == 1)
                {
                    // With a count of 1 but an empty or null fetch, no record is available for the
                    // wording functions, so the else branch below is used.
                    NotificationJobInspection jobInspection = (notificationJobInspections != null && notificationJobInspections.Count > 0) ? notificationJobInspections[0] : null;

                    if( jobInspection != null)
                    {
                        title = singleNotificationTitle(jobInspection);
                        message = singleNotificationMessage(jobInspection);
                    }
                    else
                    {
                        // Fallback title; the message stays the empty string set above, so the
                        // dialog shows a title only.
                        title = "Asset Vision";
                    }
                }
                else
                {
                    title = multipleNotificationTitle;
                    message = multipleNotificationsMessage(notificationCount);
                }

                // Flags are saved before the dialog opens, so a later sync that queries again
                // while the dialog is waiting already sees these records as displayed.
                var notificationIds = notificationJobInspections.Select(notification => notification._id).ToList();
                // Each repository query receives at most 100 ids in its Contains list, however
                // many notifications matched.
                int batchSize = 100; // Set the batch size
                for (int i = 0; i < notificationIds.Count(); i += batchSize)
                {
                    // Example: 250 ids give batches starting at 0, 100 and 200 with counts 100,
                    // 100 and 50; Math.Min keeps the last GetRange inside the list.
                    int count = Math.Min(batchSize, notificationIds.Count - i); // Ensure we take the available remaining items
                    var notificationIdBatch = notificationIds.GetRange(i, count);
                    var matchingNotifications = await _notificationRepository.WhereAsync(notification => notificationIdBatch.Contains(notification._id));

                    matchingNotifications.AsParallel().ForAll(notification =>
                    {
                        // Bitwise OR adds the displayed bit and keeps every other action bit.
                        // Applying it to a record that already has the bit leaves the value
                        // unchanged.
                        notification.Action = (notification.Action | (int)DatabaseValue.NotificationAction.NotificationDisplayed);
                    });

                    // Saved per batch, so flags from batches that finished are kept even if a
                    // later batch throws.
                    await _notificationRepository.UpdateAsync(matchingNotifications);
                }

                if (HideGoToAlertsButton) 
                {

                    // AlertShowing true and false bracket the awaited dialog, letting subscribers
                    // know when a push dialog is on screen.
                    _messenger.Publish(new PushNotificationMessage(this) { AlertShowing = true });

                    await _userDialogService.AlertAsync(message, title);

                    _messenger.Publish(new PushNotificationMessage(this) { AlertShowing = false });                 
                }
                else
                {
                    _messenger.Publish(new PushNotificationMessage(this) { AlertShowing = true });

                    // ConfirmAsync returns true for the "Ok" button and false for the cancel
                    // button, which here is labelled "Go To Alerts".
                    var res = await _userDialogService.ConfirmAsync(message, title,/*Ok Action Btn Text:*/ "Ok", /*Cancel Btn Text: */"Go To Alerts");

                    _messenger.Publish(new PushNotificationMessage(this) { AlertShowing = false });

                    // Only the "Go To Alerts" choice leads anywhere; pressing "Ok" just closes the
                    // dialog.
                    if (!res)
                    {
                        // When the home screen is on top, the alerts tab is selected in place;
                        // otherwise the alert activity screen is pushed with empty arguments and
                        // its result is ignored.
                        if (App.Locator.DashboardViewModel.HomeViewModel.IsTopScreen)
                        {
                            App.Locator.DashboardViewModel.HomeViewModel.ChangeToTabByViewModelType<AlertViewModel>(true);
                        }
                        else
                        {
                            var alertViewModelArguments = new AlertViewModelArguments();
                            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(alertViewModelArguments);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns four permission checks into one reusable filter action. Each denied permission
        /// becomes true, meaning restrict to the current user or company. Each allowed permission
        /// becomes null, which leaves that criterion unset. The checks run once and their results
        /// are captured, so applying the action to many filters costs no further lookups.
        /// </summary>
        async Task<Action<INotificationJobInspectionFilter>> GetActionToApplyPermissionsFilter()
        {
            try
            {
                // Job filters
                var userCanViewJobsNotAssignedToMyCompany = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Other Companies", true);
                // Example: a user without the other-companies job permission gets true here, so
                // job notifications are limited to their own company; with the permission the
                // value is null and no company limit is added.
                System.Nullable<bool> jobAssignedToMyCompanyOnly = !userCanViewJobsNotAssignedToMyCompany ? true
                    : default(System.Nullable<bool>);
                
                var userCanViewJobsNotAssignedToMe = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others", true);
                System.Nullable<bool> jobsAssignedToMeOnly = !userCanViewJobsNotAssignedToMe ? true : default(System.Nullable<bool>);
                

                // Inspection filters
                var userCanViewInspectionsAssignedToOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Other Companies", true);
                System.Nullable<bool> inspectionsAssignedToMyCompanyOnly = !userCanViewInspectionsAssignedToOtherCompanies ? true : default(System.Nullable<bool>);

                var userCanViewInspectionsNotAssignedToMe = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others", true);
                System.Nullable<bool> inspectionsAssignedToMeOnly = !userCanViewInspectionsNotAssignedToMe ? true : default(System.Nullable<bool>);

                // All four properties are always assigned, so any earlier value on the filter is
                // overwritten, null included.
                return new Action<NormeTix.Data.DataServices.NotificationJobInspections.INotificationJobInspectionFilter>((filter) =>
                {
                    // Job filters
                    filter.JobAssignedToCurrentCompany = jobAssignedToMyCompanyOnly;
                    filter.JobAssignedToCurrentUser = jobsAssignedToMeOnly;
                    

                    // Inspection filters
                    filter.InspectionUserInCurrentCompany = inspectionsAssignedToMyCompanyOnly;
                    filter.InspectionUserIsCurrentUser = inspectionsAssignedToMeOnly;                    
                });

            }
            catch (Exception ex)
            {
                // Failure to load permissions is logged locally through the injected log service
                // rather than to the server.
                _crashReportingService.RecordAction("GetActionToApplyPermissionsFilter failed", "PushNotificationService");
                await _logService.AddLog(LogLevel.Critical, "PushNotificationService", "Failed to load permissions", ex);
                // On failure every criterion is set to true, the narrowest choice, so alerts only
                // cover jobs and inspections tied to the current user and company.
                return new Action<INotificationJobInspectionFilter>(filter =>
                {
                    filter.JobAssignedToCurrentCompany = true;
                    filter.JobAssignedToCurrentUser = true;
                    filter.InspectionUserInCurrentCompany = true;
                    filter.InspectionUserIsCurrentUser = true;
                });
            }
        }
    }
}
