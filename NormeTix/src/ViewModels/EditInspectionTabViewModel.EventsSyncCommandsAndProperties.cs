/*
 * Links the tab's child view models through their events and messenger messages, and exposes the
 * tab's commands and several bound properties. When the group view model reports a created group,
 * pending unlinked documents, timesheets and planned resources are saved against its first
 * inspection. Sync upload messages rewrite local ids to server ids across the documents, map
 * items, location lists and timesheet parameters held here, so later saves and lookups use the new
 * ids. CleanUpForClose releases messenger subscriptions, the screen-on token and map state when
 * the tab closes. Each command property builds a new command instance on every read.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Data.Repository;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using Plugin.FirebasePushNotification;


namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Runs after the group view model creates its group. With no inspections there is nothing
        /// to link to, so a critical log goes to both server and local and the pending documents
        /// stay in memory. Otherwise documents, timesheets and planned resources are saved in that
        /// order, each keyed by the first inspection's _id and UniqueID, and then the map's add-job
        /// state is refreshed.
        /// </summary>
        private async Task EditInspectionGroupViewModel_InspectionGroupCreated()
        {
            if (EditInspectionGroupViewModel.Inspections.Any() == false)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(
                        LogLevel.Critical,
                        nameof(EditInspectionTabViewModel),
                        $"Inspection group created, but no inspections found, can't save unlinked documents",
                        fullSyncService.LastUsedHost,
                        true);

                return;
            }

            await SaveNewDocuments();
            await TimesheetListViewModel.Save(EditInspectionGroupViewModel.Inspections[0].Inspection._id, EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);
            await PlannedResourcesViewModel.Save(EditInspectionGroupViewModel.Inspections[0].Inspection._id, EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);
            SetMapViewAddJobEnabled();
        }
        /// <summary>
        /// Writes one InspectionDocument row per pending document, linking it to the first
        /// inspection by both local id and UniqueID. Each row gets a fresh GUID as its UniqueID, so
        /// two entries for the same document produce two distinct rows. The caller must ensure
        /// Inspections is not empty.
        /// </summary>
        private async Task SaveNewDocuments()
        {
            foreach (Document document in _unlinkedDocuments)
            {
                await _inspectionDocumentRepository.InsertOrUpdateAsync(new InspectionDocument
                {
                    InspectionID = EditInspectionGroupViewModel.Inspections[0].Inspection._id,
                    InspectionUniqueID = EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID,
                    DocumentID = document._id,
                    DocumentUniqueID = document.UniqueID,
                    Status = (int)DatabaseValue.Status.Active,
                    UniqueID = Guid.NewGuid().ToString()
                });
            };
        }
        public Func<Task> WaitUntilTopmost { get; set; }
        /// <summary>
        /// Re-raises the group's event with the original sender, so subscribers to this tab see
        /// which child raised it.
        /// </summary>
        private void EditInspectionGroupViewModel_InspectionsLoaded(object? sender, EventArgs e)
        {
            InspectionsLoaded?.Invoke(sender, e);
        }
        /// <summary>
        /// TrackingButtonEnabled and CanQuickSaveAndClose are computed from the group's edit state
        /// and have no setters, so bindings must be told to re-read them here.
        /// </summary>
        private void EditInspectionGroupViewModel_CanEditChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(() => TrackingButtonEnabled);
            RaisePropertyChanged(() => CanQuickSaveAndClose);
        }
        /// <summary>
        /// Switches to the map tab without using the event's data. For tabs [group, map, documents]
        /// with tab 0 selected, index is 1, so the event carries PreviousIndex 0 and TabIndex 1.
        /// SelectedTabIndex is set before the event fires, so listeners already see the new value.
        /// If the map view model is not among the tabs, nothing changes.
        /// </summary>
        private void EditInspectionGroupViewModel_ShowInspectionOnMap(object? sender, EditInspectionGroupViewModel.ShowInspectionOnMapEventArgs e)
        {
            if (InspectionMapViewModel == null)
                return;

            var index = Tabs.ToList().FindIndex(t => t.ViewModel == InspectionMapViewModel);

            if (index >= 0)
            {
                var eventArgs = new TabIndexChangedEventArgs { PreviousIndex = SelectedTabIndex, TabIndex = index };
                SelectedTabIndex = index;
                TabIndexChanged?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Asks for confirmation and a comment. Cancelling does nothing; on OK the entered text,
        /// possibly empty, is passed as the completion comment.
        /// </summary>
        private async Task CompleteAll()
        {
            var result = await _userDialogService.PromptAsync(new PromptConfig{ Title = "Are you sure?", Message="Complete all inspections in this route?\nEnter comment below", InputType = InputType.Default});
            
            if(result.Ok)
            {
                await EditInspectionGroupViewModel.CompleteAllInspections(result.Text);
            }
        }
        /// <summary>
        /// Starts the reload without awaiting it, so the event handler returns at once.
        /// </summary>
        private void InspectionMapViewModel_ReloadContainerContents(object? sender, EventArgs e)
        {
            if (ContainerContentListViewModel?.ContentsList == null)
            {
                return;
            }

            TaskExtensions.DoNotAwait(LoadContainerContentsOntoMap(ContainerContentListViewModel?.ContentsList));
        }
        /// <summary>
        /// Finds the first header whose inspection matches the map's request by UniqueID, by the
        /// other-direction UniqueID, by a non-default local _id, or by a non-zero other-direction
        /// id. The id checks skip default values, so an unset id in the request cannot match an
        /// unsaved inspection. If no header matches, or its command is not an MvxAsyncCommand,
        /// nothing opens.
        /// </summary>
        private async void InspectionMapViewModel_OpenInspection(object? sender, InspectionMapViewModel.OpenInspectionEventArgs e)
        {
            var openInspectionCommand = EditInspectionGroupViewModel.InspectionHeaders.FirstOrDefault(h => 
                    (h.InspectionWithRouteRoad.Inspection.UniqueID != null
                    && (h.InspectionWithRouteRoad.Inspection.UniqueID == e.InspectionUniqueId || h.InspectionWithRouteRoad.Inspection.OtherDirectionInspectionUniqueID == e.InspectionUniqueId))
                    || (h.InspectionWithRouteRoad.Inspection._id != default
                    && h.InspectionWithRouteRoad.Inspection._id == e.InspectionId)
                    || (h.InspectionWithRouteRoad.Inspection.OtherDirectionInspectionID != 0
                    && h.InspectionWithRouteRoad.Inspection.OtherDirectionInspectionID == e.InspectionId))
                ?.OpenInspectionCommand as MvxAsyncCommand;

            if (openInspectionCommand != default)
            {
                await openInspectionCommand.ExecuteAsync();
            }
        }
        /// <summary>
        /// Only the inspection whose local id matches reloads its jobs; an unknown id is ignored.
        /// </summary>
        private async void InspectionMapViewModel_JobAddedToInspection(object? sender, InspectionMapViewModel.JobAddedToInspectionEventArgs e)
        {
            var editInspectionViewModel = EditInspectionGroupViewModel.Inspections?.FirstOrDefault(ei => ei.Inspection._id == e.InspectionId);

            if (editInspectionViewModel != null)
                await editInspectionViewModel.LoadJobs();
        }
        private async void EditInspectionGroupViewModel_JobAddedToInspection(object? sender, InspectionMapViewModel.JobAddedToInspectionEventArgs e)
        {
            if (this.InspectionMapViewModel == null)
                return;

            // A null InspectionId becomes 0 through GetValueOrDefault.
            await this.InspectionMapViewModel.UpdateInspectionJobOnMap(e.InspectionId.GetValueOrDefault());
        }
        /// <summary>
        /// Navigation is awaited, so the unread flag is refreshed and AlertsUpdated fires only
        /// after the alerts screen returns.
        /// </summary>
        public async Task ShowAlerts()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(ShowAlerts)}", nameof(EditInspectionTabViewModel));

            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
            await RaisePropertyChanged(() => UnreadAlerts);
            AlertsUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Tears down what the tab set up while open. HandleInspectionClose is started but not
        /// awaited, so the steps below run while it is still in progress. Each messenger
        /// subscription is released only if its token was set.
        /// </summary>
        private void CleanUpForClose()
        {
            if (HandleInspectionClose != null)
            {
                TaskExtensions.DoNotAwait(HandleInspectionClose.Invoke());
            }

            this.EditInspectionGroupViewModel?.Deregister();

            _hardwareService.AllowScreenOff(_screenOnToken);

            if (_locationMessageToken != null)
            {
                _messenger?.Unsubscribe<LocationTrackingService.LocationMessage>(_locationMessageToken);
            }

            if (_syncListener != null)
            {
                _messenger?.Unsubscribe<SyncMessage>(_syncListener);
            }

            if (_notificationListener != null)
            {
                _messenger?.Unsubscribe<NotificationMessage>(_notificationListener);
            }

            if (_statusChangeMessageToken != null)
            {
                _messenger?.Unsubscribe<ChangingStatusMessage>(_statusChangeMessageToken);
            }

            if (_locationMessageToken != null)
            {
                _messenger?.Unsubscribe<LocationTrackingService.LocationMessage>(_locationMessageToken);
            }

            // Both the tab's own map and the first inspection's map are cleaned up, since each
            // holds its own map view model.
            InspectionMapViewModel?.MapViewModel?.CleanupOnClose();
            EditInspectionGroupViewModel?.Inspections?.FirstOrDefault()?.MapViewModel?.CleanupOnClose();

            // Clearing TapActionAsync on every item of the inspections layer removes the items'
            // references to their tap handlers.
            var mapListItems = InspectionMapViewModel
                ?.MapViewModel
                ?.Items
                ?.FirstOrDefault(i => i.Key == InspectionsMapKey)
                ?.ItemViewModels;

            if (mapListItems != null)
            {
                foreach (var mapItem in mapListItems)
                {
                    mapItem.TapActionAsync = null;
                }
            }
        }

        /// <summary>
        /// Only count updates are handled: a count of 0 clears UnreadAlerts, and any positive count
        /// such as 3 sets it.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage message)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(OnNotificationMessage)} - {message?.NotificationMessageType}",
                        new List<string> { nameof(EditInspectionTabViewModel), nameof(OnNotificationMessage) });

            if(message.NotificationMessageType == NotificationMessage.MessageType.NotificationCountUpdated)
            {
                UnreadAlerts = message.NotificationCount > 0;
                AlertsUpdated?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Logs the tab change before setting SelectedTabIndex.
        /// </summary>
        private void TabSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(TabSelectedCommandAction)} - {index}",
                        nameof(EditInspectionTabViewModel));
            SelectedTabIndex = index;
        }

        /// <summary>
        /// All other sync message types are ignored here.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }
        /// <summary>
        /// Replaces a local id with the id assigned on upload wherever this tab holds it. Equal ids
        /// need no change; a null payload also returns here because both sides are null. For an
        /// inspection uploaded with original id 7 and new id 120, a map item with MapId 7 becomes
        /// 120 and a SourceTableIds list of [7] becomes [120].
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if(e?.OriginalId == e?.NewId)
            {
                return;
            }

            if (e?.Item is Document)
            {
                _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                        new List<string> { nameof(EditInspectionTabViewModel), nameof(OnSyncMessage) });

                // Updates pending documents in place, so SaveNewDocuments later links the server
                // id instead of the local one.
                _unlinkedDocuments.Where(doc => doc._id == e.OriginalId).ToList().ForEach(doc => doc._id = e.NewId);
            }
            else if(e?.Item is Inspection)
            {
                _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                            new List<string> { nameof(EditInspectionTabViewModel), nameof(OnSyncMessage) });

                var mapItems = InspectionMapViewModel
                    ?.MapViewModel
                    ?.Items
                    ?.FirstOrDefault(i => i.Key == InspectionsMapKey)
                    ?.ItemViewModels;

                // When the inspections map layer is absent the method returns here, so the remaps
                // below run only while that layer exists.
                if (mapItems == null)
                {
                    return;
                }

                var mapItem = mapItems.FirstOrDefault(i => i.MapId == e.OriginalId);

                if (mapItem != null)
                {
                    mapItem.MapId = e.NewId;
                }

                var inspectionMapItem = this.InspectionMapViewModel?.InspectionViewModelList?.FirstOrDefault(i => i.InspectionID == e.OriginalId);
                if(inspectionMapItem != null)
                {
                    inspectionMapItem.InspectionID = e.NewId;
                }

                // Both lists are optional; a null list is skipped by the null-conditional call.
                _allInspectionLocations?.ForEach(il => { if (il.InspectionID == e.OriginalId) il.InspectionID = e.NewId; });
                _allInspectionsInGroup?.ForEach(il => { if (il._id == e.OriginalId) il._id = e.NewId; });

                // Ids are swapped only when the timesheet source is the Inspection table and
                // already holds the old id. Remove followed by Add moves the new id to the end of
                // the list.
                if(TimesheetListViewModel?.Parameter?.SourceTableName == "Inspection" && TimesheetListViewModel?.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                {
                    TimesheetListViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                    TimesheetListViewModel.Parameter.SourceTableIds.Add(e.NewId);
                }

                if(PlannedResourcesViewModel?.Parameter?.SourceTableName == "Inspection" && PlannedResourcesViewModel?.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                {
                    PlannedResourcesViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                    PlannedResourcesViewModel.Parameter.SourceTableIds.Add(e.NewId);
                }
            }
        }
        /// <summary>
        /// Resolves the sync service on each call to read the host last used, then writes a
        /// critical log to both server and local.
        /// </summary>
        private async Task AddLog(string message)
        {
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), message, fullSyncService.LastUsedHost);
        }
        private async Task AddDebugLog(string log)
        {
            // Debug logs carry LogKeyList as their keys.
            await _logService.AddLog(LogLevel.Debug, nameof(InspectionMapViewModel), log, LogKeyList);
        }

        public List<InspectionViewModel> CustomModuleLists
        {
            get { return _customModuleLists; }
        }

        /// <summary>
        /// Every read creates a new command, so a view that binds twice gets two separate
        /// instances.
        /// </summary>
        public ICommand SaveAndCloseCommand => new MvxAsyncCommand(SaveAndClose);
        public ICommand CompleteAllCommand => new MvxAsyncCommand(CompleteAll);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);
        public ICommand LogCommand => new MvxAsyncCommand<string>(AddLog);
        public ICommand AddDebugLogCommand => new MvxAsyncCommand<string>(AddDebugLog);
        public ICommand ToggleTrackingCommand => new MvxAsyncCommand(ToggleTracking);
        public ICommand CopilotCommand => new MvxAsyncCommand(CreateCopilotJob);
        public ICommand MicrophoneOffWarningCommand => new MvxAsyncCommand(MicrophoneOffWarning);

        private async Task MicrophoneOffWarning()
        {
            await _userDialogService.AlertAsync("To use keyword detection or record comments, you'll need to enable Microphone and Speech Recognition" +
                " under NormeTix in your device's settings");
        }

        /// <summary>
        /// Tabs show only when there is more than one tab and they have not been hidden.
        /// </summary>
        public bool ShowTabs => Tabs.Count > 1 && _hideTabs == false;
        /// <summary>
        /// Turning tracking off resets each key's previous chainage and tracking entry to null. The
        /// key set is copied first so both collections can be written while looping. The value is
        /// then pushed to every inspection and header on every set, even when SetProperty finds no
        /// change.
        /// </summary>
        public bool TrackingEnabled
        {
            get => _trackingEnabled;
            set
            {
                SetProperty(ref _trackingEnabled, value);

                if(_trackingEnabled == false)
                {
                    foreach (var key in _previousChainages.Keys.ToList())
                    {
                        _previousChainages[key] = null;
                        _inspectionTracking[key] = null;
                    }
                }

                EditInspectionGroupViewModel?.Inspections?.ToList()?.ForEach(i => i.TrackingEnabled = value);
                EditInspectionGroupViewModel?.InspectionHeaders?.ToList()?.ForEach(h => h.TrackingEnabled = value);
            }
        }
        /// <summary>
        /// Picks the permission item for the selected inspection type. Form and Container types use
        /// the form item, named by the type or "Form"; Surveillance types use the surveillance
        /// item, named by the type or the surveillance terminology. Any other category, or no
        /// selected type, falls back to "Inspection".
        /// </summary>
        private string AclItem
        {
            get { 
                    if(EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form || 
                        EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container )
                    {
                        return _permissionsService.GetInspectionFormAclItem(EditInspectionGroupViewModel?.SelectedInspectionType?.Name ?? "Form");
                    }
                    if(EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance)
                    {
                        return _permissionsService.GetSurveillanceInspectionAclItem(EditInspectionGroupViewModel?.SelectedInspectionType?.Name ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));
                    }
                return "Inspection";
            }
        }
        public EditInspectionGroupViewModel EditInspectionGroupViewModel { get; set; }
        public InspectionMapViewModel InspectionMapViewModel { get; set; }
        public DocumentListViewModel DocumentListViewModel { get; set; }
        public ContainerContentListViewModel ContainerContentListViewModel { get; set; }
        public CameraOverlayViewModel CameraOverlayViewModel { get; set; }
        public TimesheetListViewModel TimesheetListViewModel { get; set; }
        public TimesheetListViewModel PlannedResourcesViewModel { get; set; }
        /// <summary>
        /// True for an editable parented-module inspection, or for a workflow-editable inspection
        /// that is not new. A null NewInspection counts as not new, and a missing group view model
        /// makes both tests false.
        /// </summary>
        public bool CanQuickSaveAndClose => ((EditInspectionGroupViewModel?.CanEditInspection ?? false) && _parameter?.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule)
            || ((EditInspectionGroupViewModel?.IsWorkflowEditable() ?? false) && EditInspectionGroupViewModel?.NewInspection != true);
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
    }
}
