/*
 * Handles the quick-job, voice-recording and save work of the inspection tab, and keeps its map,
 * tabs, documents and timesheet lists in step with events from EditInspectionGroupViewModel.
 * Quick-job messages either drive a one-second countdown or refresh one job item on the map. The
 * countdown's state (timer, duration, elapsed ticks, _isVoiceRecording and
 * VoiceRecordingPercentageRemaining) is shared by three methods: VoiceRecordingStarted sets it up,
 * each timer tick advances it, and VoiceRecordingStopped tears it down. Most event handlers start
 * their reloads without awaiting them, so they return before the map, documents or tabs finish
 * updating.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.JobList;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Settings;
using static NormeTix.DatabaseValue;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System.Timers;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Builds a ButtonClicked message and sends it through OnFlicMessage with true as the
        /// second argument, so this trigger takes the same handling path as a received button
        /// click.
        /// </summary>
        private async Task CreateCopilotJob()
        {
            var message = new FlicMessage(this)
            {
                FlicMessageType = FlicMessage.MessageType.ButtonClicked
            };
            await OnFlicMessage(message, true);
        }

        private void OnQuickJobMessage(QuickJobMessage message)
        {
            // The action is logged under the InspectionMapViewModel name, with the message type as
            // the detail.
            _crashReportingService.RecordAction($"{nameof(InspectionMapViewModel)} - {nameof(OnQuickJobMessage)} - {message?.Message}", new List<string>{nameof(InspectionMapViewModel), nameof(OnQuickJobMessage)});
            switch (message.Message)
            {
                case QuickJobMessage.MessageType.VoiceRecordingStart:
                    // The duration is compared against a count of one-second ticks, so it is
                    // treated as a number of seconds.
                    VoiceRecordingStarted(message.VoiceRecordingStartDetails.RecordingDuration);
                    break;

                case QuickJobMessage.MessageType.VoiceRecordingStop:
                    VoiceRecordingStopped();
                    break;

                case QuickJobMessage.MessageType.JobUpdated:
                    // If the details or their job are null, nothing is refreshed.
                    Job updatedJob = message.JobUpdatedDetails?.Job;
                    if (updatedJob == null)
                    {
                        break;
                    }
                    // Only the map list keyed "InspectionJobs" is searched; if it is absent the
                    // method returns, which has the same effect as break because nothing follows
                    // the switch.
                    MapViewModel.MapList inspectionMapJobItemList = InspectionMapViewModel.MapViewModel.Items.FirstOrDefault(list => list.Key == "InspectionJobs");
                    if (inspectionMapJobItemList == null)
                    {
                        return;
                    }

                    // An item matches on the unique id when the map item has one, or else on the
                    // numeric id; the first match is used.
                    IMapItemViewModel updatedJobViewModel = inspectionMapJobItemList?.ItemViewModels?.FirstOrDefault(j => (j.MapUniqueId != null && j.MapUniqueId == updatedJob.UniqueID) || j.MapId == updatedJob._id);
                    // Only job list items are refreshed; a match of any other map item type is
                    // ignored.
                    if (updatedJobViewModel is JobListItemViewModel vm)
                    {
                        // The refresh runs on a background task that is not awaited, so this
                        // handler returns before the reload. If the re-fetch returns null, the
                        // item keeps its old data.
                        Task.Run(async () =>
                        {
                            JobListItem refreshedJobListItem = await _jobForListService.GetJob(vm.ID, vm.UniqueID);
                            if (refreshedJobListItem != null)
                            {
                                vm.LoadFromJobListItem(refreshedJobListItem, true);
                                InspectionMapViewModel.MapViewModel.ReloadItem("InspectionJobs", vm);
                            }
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Resets the countdown and starts a new auto-reset Timer that fires every 1000 ms. Because
        /// this is a System.Timers timer, the Elapsed handler runs on a thread-pool thread, not on
        /// the caller's thread.
        /// </summary>
        private void VoiceRecordingStarted(int duration)
        {
            _crashReportingService.RecordAction("InspectionMapViewModel - VoiceRecordingStarted", "InspectionMapViewModel");
            Task.Run(async () => await _logService.AddLog(LogLevel.Debug, "InspectionMapViewModel", "VoiceRecordingStarted start", LogKeyList));
            // 1 means the full duration remains, which is the start of the progress display.
            VoiceRecordingPercentageRemaining = 1;
            _voiceRecordingDuration = duration;
            _voiceRecordingTimer = new Timer(1000)
            {
                AutoReset = true
            };
            _voiceRecordingTimer.Elapsed += VoiceRecordingTimer_Elapsed;
            // The count is reset before Start, so the first tick brings it to 1.
            _voiceRecordingTimeElapsed = 0;
            _isVoiceRecording = true;
            _voiceRecordingTimer.Start();
        }

        /// <summary>
        /// Ends the countdown. The handler is detached before the reference is dropped so the old
        /// timer no longer updates this view model, and the percentage is reset to 0. It can be
        /// called when no timer exists, because the null check skips the stop.
        /// </summary>
        private void VoiceRecordingStopped()
        {
            _crashReportingService.RecordAction($"InspectionMapViewModel - VoiceRecordingStopped", "InspectionMapViewModel");
            Task.Run(async () => await _logService.AddLog(LogLevel.Debug, "InspectionMapViewModel", "VoiceRecordingStopped start", LogKeyList));
            _isVoiceRecording = false;
            if (_voiceRecordingTimer != null)
            {
                _voiceRecordingTimer.Stop();
                _voiceRecordingTimer.Elapsed -= VoiceRecordingTimer_Elapsed;
            }

            _voiceRecordingTimer = null;
            VoiceRecordingPercentageRemaining = 0;
        }

        /// <summary>
        /// Each tick adds one second and recomputes the fraction left, using int subtraction and
        /// float division. Example with a duration of 10: after tick 3 the value is 7/10 = 0.7; at
        /// tick 10 it is 0, which is replaced by 0.001, so no stop happens; at tick 11 it is -0.1,
        /// which triggers the stop. Recording therefore ends one tick after the duration. With a
        /// duration of 0 the first tick gives -1/0f, which is negative infinity, so the countdown
        /// stops at once.
        /// </summary>
        private void VoiceRecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _voiceRecordingTimeElapsed++;
            var percentageRemaining = (_voiceRecordingDuration - _voiceRecordingTimeElapsed) / (float) _voiceRecordingDuration;
            //float has to be > 0 to keep the timer started
            VoiceRecordingPercentageRemaining = percentageRemaining == 0 ? 0.001f : percentageRemaining;
            if (VoiceRecordingPercentageRemaining <= 0)
            {
                _crashReportingService.RecordAction($"InspectionMapViewModel - VoiceRecordingTimer_Elapsed", "InspectionMapViewModel");
                Task.Run(async () => await _logService.AddLog(LogLevel.Debug, "InspectionMapViewModel", "VoiceRecordingTimer_Elapsed percentage remaining <= 0", LogKeyList));
                VoiceRecordingStopped();
            }
        }

        public void SaveVirtualCopilotButtonLocation(int x, int y)
        {
            // Stored as a single "x,y" string; anything that reads it must split on the comma.
            _settingsService.CoPilotVirtualButtonLocation = $"{x},{y}";
        }

        /// <summary>
        /// Saves one inspection through the inspection service. A group with no Modified value is
        /// written to the repository first, so the group is stored before its inspection. The
        /// service call itself is given EditInspectionGroupViewModel.InspectionGroup, not the
        /// inspectionGroup parameter.
        /// </summary>
        private async Task<IInspectionService.IInspectionResult> SaveInspection(
            InspectionGroup inspectionGroup,
            InspectionWithRouteRoad inspection)
        {
            if (!inspectionGroup.Modified.HasValue)
            {
                await _inspectionGroupRepository.InsertOrUpdateAsync(inspectionGroup);
            }

            var currentUser = await _systemUserRepository.FindAsync(App.UserID);

            // Includes councils that are not marked preferred, so the allowed list covers every
            // council of the user.
            var allUserCouncils = await UserValues.CouncilIds(
                filterOutNotPreferred: false);

            // A contract id of 0 is passed when no contract is selected. No asset is given, and
            // contract reference values are not applied.
            IInspectionService.IInspectionResult result = await _inspectionService.SaveInspection(
                inspectionWithRouteRoad: inspection,
                assetWithContractRoad: null,
                inspectionGroup: EditInspectionGroupViewModel.InspectionGroup,
                contractId: EditInspectionGroupViewModel.SelectedContract?._id ?? 0,
                currentUser: currentUser,
                jobId: EditInspectionGroupViewModel.JobID,
                jobUniqueId: EditInspectionGroupViewModel.JobUniqueId,
                capitalWorkId: EditInspectionGroupViewModel.CapitalWorkID,
                allowedCouncilIds: allUserCouncils.ToList(),
                applyContractReferenceValues: false);

            return result;
        }

        /// <summary>
        /// Persists the rows of the modules that keep rows in memory, linking them to the given
        /// inspection's id and unique id. Nothing happens when there are no module lists or the
        /// inspection is null; modules that do not keep rows are skipped.
        /// </summary>
        private async Task SaveAllParentedModuleTabs(Inspection inspection)
        {
            if (!CustomModuleLists.IsNullOrEmpty() && inspection != null)
            {
                foreach (var moduleViewModel in CustomModuleLists)
                {
                    if (moduleViewModel.KeepRowsInMemory)
                    {
                        await moduleViewModel.SaveTemporaryParentedModules(inspection?._id, inspection?.UniqueID);
                    }
                }
            }
        }

        private void TitleChanged()
        {
            Title = EditInspectionGroupViewModel.InspectionHeaderText;
        }

        /// <summary>
        /// A start is requested when the message carries either a unique id or a numeric id. A
        /// missing numeric id becomes 0, and the start runs without being awaited. ChangingStatus
        /// is raised in every case.
        /// </summary>
        private void StatusChanged(ChangingStatusMessage message)
        {
            if (!string.IsNullOrWhiteSpace(message.InspectionUniqueIDToStart) || message.InspectionIDToStart.HasValue)
            {
                StartInspection(
                    runningInspectionUniqueID: message.InspectionUniqueIDToStart,
                    runningInspectionID: message.InspectionIDToStart ?? 0,
                    showMapIfApplicable: true,
                    afterStatusChange: message.AfterStatusChange,
                    prompt: message.PromptToStart,
                    runningCarriageway: null)
                    .DoNotAwait();
            }

            RaisePropertyChanged(() => ChangingStatus);
        }

        /// <summary>
        /// Copies the navigation parameter into the group view's arguments. Only the three NextNew*
        /// ids differ: when the parameter leaves one null, this view model's own counter is used
        /// instead.
        /// </summary>
        private EditInspectionGroupViewArguments GetEditInspectionGroupViewArguments()
        {
            return new EditInspectionGroupViewArguments()
            {
                InspectionUniqueId = _parameter.InspectionUniqueId,
                InspectionID = _parameter.InspectionID,
                InspectionGroupUniqueId = _parameter.InspectionGroupUniqueId,
                InspectionGroupID = _parameter.InspectionGroupID,
                AssetTypeIDs = _parameter.AssetTypeIDs,
                AssetTypeName = _parameter.AssetTypeName,
                RegionID = _parameter.RegionID,
                ContractID = _parameter.ContractID,
                JobID = _parameter.JobID,
                JobUniqueID = _parameter.JobUniqueID,
                CapitalWorkID = _parameter.CapitalWorkID,
                SurveillanceParentInspectionID = _parameter.SurveillanceParentInspectionID,
                SurveillanceParentInspectionUniqueID = _parameter.SurveillanceParentInspectionUniqueID,
                InspectionTypeCategory = _parameter.InspectionTypeCategory,
                InspectionType = _parameter.InspectionType,
                AssetUniqueID = _parameter.AssetUniqueID,
                AssetID = _parameter.AssetID,
                FromAlert = _parameter.FromAlert,
                PreCreatedSurveillance = _parameter.PreCreatedSurveillance,
                InspectionGroupIdToCopy = _parameter.InspectionGroupIdToCopy,
                InspectionGroupUniqueIdToCopy = _parameter.InspectionGroupUniqueIdToCopy,
                ParentSourceTableName = _parameter.ParentSourceTableName,
                ParentSourceTableUniqueID = _parameter.ParentSourceTableUniqueID,
                ParentSourceTableID = _parameter.ParentSourceTableID,
                TemporaryInspectionGroup = _parameter.TemporaryInspectionGroup,
                TemporaryInspection = _parameter.TemporaryInspection,
                TemporaryInspectionTaskGroups = _parameter.TemporaryInspectionTaskGroups,
                NextNewInspectionGroupID = _parameter.NextNewInspectionGroupID ?? NextNewInspectionGroupID,
                NextNewInspectionID = _parameter.NextNewInspectionID ?? NextNewInspectionID,
                NextNewInspectionActionID = _parameter.NextNewInspectionActionID ?? NextNewInspectionActionID,
                ContainerItemSourceTableID = _parameter.ContainerItemSourceTableID,
                ContainerInspectionID = _parameter.ContainerInspectionID,
                ContainerInspectionUniqueID = _parameter.ContainerInspectionUniqueID
            };
        }

        private void EditInspectionGroupViewModel_ContractChanged(object sender, EventArgs e)
        {
            // The container list gets the contract and its region only when a map view model also
            // exists, because its check is nested inside the map check.
            if (InspectionMapViewModel != null)
            {
                InspectionMapViewModel.ContractId = EditInspectionGroupViewModel.SelectedContract?._id;
                if (ContainerContentListViewModel != null)
                {
                    ContainerContentListViewModel.ContainerContractID = EditInspectionGroupViewModel.SelectedContract?._id;
                    ContainerContentListViewModel.ContainerRegionID = EditInspectionGroupViewModel.SelectedContract?.RegionID;
                }
            }
            RaisePropertyChanged(() => TrackingButtonEnabled);
            // Tabs and documents are rebuilt in the background after the contract change.
            UpdateTabsAndDocuments().DoNotAwait();
        }

        /// <summary>
        /// Pushes the newly selected inspection type into each header, using a snapshot list, then
        /// refreshes the tracking button, documents and timesheet tabs. Only the timesheet tab
        /// setup is awaited.
        /// </summary>
        private async void EditInspectionGroupViewModel_InspectionTypeChanged(object sender, EventArgs e)
        {
            if (!EditInspectionGroupViewModel.InspectionHeaders.IsNullOrEmpty())
            {
                var inspectionType = EditInspectionGroupViewModel.SelectedInspectionType;
                EditInspectionGroupViewModel.InspectionHeaders.ToList().ForEach(header =>
                {
                    header.SetInspectionType(inspectionType);
                });
            }
            RaisePropertyChanged(() => TrackingButtonEnabled);
            ReloadDocuments().DoNotAwait();
            await SetupTimesheetTabs();
            // Because && binds tighter than ||, the map is repopulated when there are headers, or
            // when there are inspections whose first item has a selected asset.
            if (!EditInspectionGroupViewModel.InspectionHeaders.IsNullOrEmpty() || !EditInspectionGroupViewModel.Inspections.IsNullOrEmpty() && EditInspectionGroupViewModel.Inspections.First().SelectedAsset != null)
            {
                PopulateMapAndCreateOtherDirectionInspections().DoNotAwait();
            }
        }

        private void EditInspectionGroupViewModel_RouteChanged(object sender, RouteChangedEventArgs e)
        {
            // A null route id counts as 0, so documents and unlinked documents are cleared only
            // for a real route.
            if (e.RouteID.GetValueOrDefault() != 0)
            {
                DocumentListViewModel?.ClearDocuments()
                    ?.DoNotAwait();
                _unlinkedDocuments.Clear();
            }
            RaisePropertyChanged(() => TrackingButtonEnabled);
            UpdateTabs(EditInspectionGroupViewModel?.SelectedContract?._id)
                .DoNotAwait();
            // The same header-or-first-inspection-asset condition as in the type-changed handler
            // decides whether the map is repopulated.
            if (!EditInspectionGroupViewModel.InspectionHeaders.IsNullOrEmpty() || !EditInspectionGroupViewModel.Inspections.IsNullOrEmpty() && EditInspectionGroupViewModel.Inspections.First().SelectedAsset != null)
            {
                PopulateMapAndCreateOtherDirectionInspections().DoNotAwait();
            }
        }

        private async void EditInspectionGroupViewModel_TimesheetTypesChanged(object sender, EventArgs e)
        {
            await SetupTimesheetTabs();
        }

        private async void EditInspectionGroupViewModel_InspectionHeadersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The headers are snapshot once, so the map and both timesheet lists are built from
            // the same set even if the collection changes during the awaits.
            var headers = EditInspectionGroupViewModel.InspectionHeaders.ToList();
            if (InspectionMapViewModel != null)
            {
                InspectionMapViewModel.Inspections = headers.ConvertAll(h => h.InspectionWithRouteRoad.Inspection);
                // Only headers whose route road has a contract road id contribute an id, so this
                // list can be shorter than the inspection list.
                InspectionMapViewModel.InspectionContractRoadIds = headers.Where(h => h.InspectionWithRouteRoad.InspectionRouteRoad?.ContractRoadID != null).Select(h => h.InspectionWithRouteRoad.InspectionRouteRoad.ContractRoadID.Value).ToList();
            }
            await RaisePropertyChanged(() => TrackingButtonEnabled);
            SetMapViewAddJobEnabled();
            ReloadDocuments().DoNotAwait();
            // When no headers remain, the timesheet lists are not re-prepared and keep their
            // previous sources.
            if (headers.Any())
            {
                await SetupTimesheetTabs();
                // Both lists are pointed at every header's inspection by id and unique id, with
                // creation disabled. The second list differs only in its PlannedResource flag.
                TimesheetListViewModel.Prepare(new TimesheetListViewModelArguments()
                {
                    SourceTableIds = headers.Select(h => h.InspectionWithRouteRoad.Inspection._id).ToList(),
                    SourceTableUniqueIds = headers.Select(h => h.InspectionWithRouteRoad.Inspection.UniqueID).ToList(),
                    SourceTableName = "Inspection",
                    CanCreate = false
                });
                PlannedResourcesViewModel.Prepare(new TimesheetListViewModelArguments()
                {
                    SourceTableIds = headers.Select(h => h.InspectionWithRouteRoad.Inspection._id).ToList(),
                    SourceTableUniqueIds = headers.Select(h => h.InspectionWithRouteRoad.Inspection.UniqueID).ToList(),
                    SourceTableName = "Inspection",
                    PlannedResource = true,
                    CanCreate = false
                });
            }
        }

        /// <summary>
        /// Refreshes the tracking button state, then repopulates the map without awaiting it.
        /// </summary>
        private async void EditInspectionGroupViewModel_InspectionChanged(object sender, EditInspectionGroupViewModel.InspectionChangedEventArgs e)
        {
            await RaisePropertyChanged(() => TrackingButtonEnabled);
            PopulateMapAndCreateOtherDirectionInspections().DoNotAwait();
        }

        private async void EditInspectionGroupViewModel_InspectionHeaderChanged(object sender, EditInspectionGroupViewModel.InspectionHeaderChangedEventArgs e)
        {
            if (InspectionMapViewModel != null)
            {
                // A map inspection item with MapId 0 triggers a full repopulation unless the event
                // asks not to; a null DoNotRepopulateMap counts as allowing it. Otherwise only
                // this header's inspection and status are refreshed on the map.
                if (InspectionMapViewModel.InspectionViewModelList?.Any(i => i.MapId == 0) == true && e.DoNotRepopulateMap != true)
                {
                    PopulateMapAndCreateOtherDirectionInspections().DoNotAwait();
                }
                else
                {
                    InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus(){Inspection = e.Header.InspectionWithRouteRoad.Inspection, InspectionStatus = e?.InspectionStatus});
                }
            }
            SetMapViewAddJobEnabled();
            // Timesheets are reloaded only for lists whose collection is already loaded (not
            // null).
            if (TimesheetListViewModel?.Timesheets != null)
            {
                await TimesheetListViewModel.LoadTimesheets();
            }
            if (PlannedResourcesViewModel?.Timesheets != null)
            {
                await PlannedResourcesViewModel.LoadTimesheets();
            }
        }

        /// <summary>
        /// Adding jobs is enabled only when the group allows jobs and there is at least one header
        /// or inspection. When there is no map view model, nothing changes.
        /// </summary>
        private void SetMapViewAddJobEnabled()
        {
            if (InspectionMapViewModel != null)
            {
                InspectionMapViewModel.AddNewJobEnabled = EditInspectionGroupViewModel.AllowAddJobs
                                                          && (EditInspectionGroupViewModel.InspectionHeaders.Count > 0 || EditInspectionGroupViewModel.Inspections.Count > 0);
            }
        }
    }
}
