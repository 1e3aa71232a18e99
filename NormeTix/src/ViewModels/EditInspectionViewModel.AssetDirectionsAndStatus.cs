/*
 * Loads and restores an inspection's asset, direction, extent and status, and keeps them in step
 * with the screen and the map. LoadAssetDetails tries several asset lookups in turn, then restores
 * the saved start and end points and the distances past them, and only then subscribes the
 * both-directions and entire-road handlers. The direction toggles rebuild chainage ranges, points,
 * quick inspections and map geometry. The both-directions toggle creates or deletes linked copies
 * of the inspection and its children for the opposite carriageway. Status changes update every
 * related inspection, refresh the status-dependent bound properties and redraw the map, and a
 * saved job can lead into a repeated surveillance prompt.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.LinearReferencing;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Finds the asset by trying lookups from most to least specific: route contract road, then
        /// the inspection's own contract road, then carriageway plus start chainage, then asset id
        /// alone, and finally the navigation parameter's asset within its contract. Each step runs
        /// only while SelectedAsset is still null. It then restores direction, entire road, points
        /// and distances, or logs and alerts when no asset is found for a saved inspection.
        /// </summary>
        private async Task LoadAssetDetails()
        {
            AssetLoading = true;

            // A null route contract road id and a zero one are both treated as absent, so this
            // lookup is skipped in either case.
            if (Inspection.AssetID != null && (_routeContractRoadId ?? 0) != 0)
            {
                SelectedAsset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(Inspection.AssetID.GetValueOrDefault(), _routeContractRoadId.Value);
            }

            if (SelectedAsset == null)
            {
                if (Inspection.AssetID != null && Inspection.ContractRoadID != null)
                {
                    SelectedAsset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(Inspection.AssetID.Value, Inspection.ContractRoadID.Value);
                }
            }

            if (SelectedAsset == null)
            {
                if (Inspection.AssetID != null && Inspection.Carriageway != null && Inspection.ChainageFrom != null)
                {
                    // The stored carriageway integer is cast straight to the enum, and a missing
                    // contract id is passed as 0.
                    SelectedAsset = await _assetWithContractRoadService.WithAssetIdAndChainage(Inspection.AssetID.Value, Inspection.ContractID.GetValueOrDefault(), (DatabaseValue.Carriageway)Inspection.Carriageway.Value, Inspection.ChainageFrom.GetValueOrDefault(), true);
                }
            }

            if (SelectedAsset == null)
            {
                if (Inspection.AssetID != null)
                {
                    SelectedAsset = await _assetWithContractRoadService.WithAssetId(Inspection.AssetID.Value);
                }
            }

            // Alert notes are shown from this method only when the asset was not found through the
            // parameter fallback below, where AssetSelected runs instead.
            var showAlerts = true;

            // Inspection may have been created from a different device
            if (_parameter.AssetId != null && SelectedAsset == null)
            {
                var existing = await _assetWithContractRoadService.WithAssetIdAndContractId(_parameter.AssetId.GetValueOrDefault(), _parameter.Contract._id);

                // Only the first match is used; a null or empty result leaves the asset
                // unselected.
                SelectedAsset = existing.IsNullOrEmpty() ? null : existing[0];

                if (SelectedAsset != null)
                {
                    await AssetSelected(SelectedAsset);
                    showAlerts = false;
                }
            }

            if (SelectedAsset != null)
            {
                // Select hierarchy
                var assetHierarchyItemIds = (await _assetHierarchyItemAssetRepository.WhereAsync(ahia => ahia.AssetID == SelectedAsset.AssetID && ahia.Status == (int)DatabaseValue.Status.Active)).ConvertAll(ahia => ahia.AssetHierarchyItemID);
                await AssetHierarchyViewModel.SetSelectedAssetHierarchyItems(assetHierarchyItemIds);
            }

            await RaisePropertyChanged(() => ShowHierarchy);

            if (SelectedAsset != null && showAlerts)
            {
                await ShowAssetAlertNotes();
            }

            // Carriageways for the road are populated whether or not an asset was found.
            await PopulateRoadCarriageways(Inspection.RoadID);

            // The inspection type is only used below, to decide whether a missing asset on a saved
            // inspection is worth logging.
            var inspectionType = (await _inspectionTypeService.Repository.WhereAsync(it => it._id == Inspection.InspectionTypeID)).FirstOrDefault();

            if (SelectedAsset != null)
            {
                AssetLoading = false;

                // A null stored carriageway gives a null Direction; otherwise the integer is cast
                // to the nullable enum.
                Direction = Inspection.Carriageway != null ? (DatabaseValue.Carriageway?)Inspection.Carriageway : default(DatabaseValue.Carriageway?);
                BothDirections = Inspection.BothDirections;

                await GenerateQuickInspections();

                EntireRoad = Inspection.EntireRoad;

                // PointLoading brackets both point queries so the view can show that points are
                // still being fetched.
                PointLoading = true;

                var startPoints = await _pointService.WhereAsync(p => p._id == Inspection.StartPointID);
                SelectedStartPoint = startPoints != null ? startPoints.FirstOrDefault() : null;

                var endPoints = await _pointService.WhereAsync(p => p._id == Inspection.EndPointID);
                SelectedEndPoint = endPoints != null ? endPoints.FirstOrDefault() : null;

                PointLoading = false;

                // The end location is shown when the inspection covers the entire road or has a
                // saved end point.
                ShowEndLocation = EntireRoad || SelectedEndPoint != null;

                if (SelectedStartPoint != null)
                {
                    if (Inspection.ChainageFrom != null)
                    {
                        // The flag is true only while the distance is restored from the saved
                        // chainage and is cleared straight after, so code that checks it sees it
                        // set during this assignment alone.
                        _cancelUpdateLocationFromChainage = true;

                        // The distance is measured against the point's Reverse chainage unless the
                        // carriageway is Forward; a missing carriageway counts as 0 and a missing
                        // point chainage as 0. For example, ChainageFrom 1250 on a reverse
                        // carriageway with a point Reverse of 1200 gives 50.
                        StartDistancePast = (Inspection.Carriageway ?? 0) != (int)DatabaseValue.Carriageway.Forward ? Inspection.ChainageFrom.GetValueOrDefault() - SelectedStartPoint.Reverse.GetValueOrDefault() : Inspection.ChainageFrom.GetValueOrDefault() - SelectedStartPoint.Forward.GetValueOrDefault();

                        _cancelUpdateLocationFromChainage = false;
                    }
                }

                if (SelectedEndPoint != null)
                {
                    if (Inspection.ChainageTo != null)
                    {
                        _cancelUpdateLocationFromChainage = true;

                        EndDistancePast = (Inspection.Carriageway ?? 0) != (int)DatabaseValue.Carriageway.Forward ? Inspection.ChainageTo.GetValueOrDefault() - SelectedEndPoint.Reverse.GetValueOrDefault() : Inspection.ChainageTo.GetValueOrDefault() - SelectedEndPoint.Forward.GetValueOrDefault();

                        _cancelUpdateLocationFromChainage = false;
                    }
                }

                // Chainage ranges are established last, after direction, points and distances are
                // all in place.
                await EstablishApplicableChainageRanges();
            }
            else
            {
                // A missing asset is only logged and alerted for an inspection that has been saved
                // (_id above 0) and whose type names an asset type.
                if (Inspection._id > 0 && inspectionType != null && inspectionType.AssetTypeID != null)
                {
                    await _logService.AddLog(Services.LogLevel.Critical, nameof(EditInspectionViewModel), $"Unable to select asset {Inspection.AssetID} for inspection {Inspection._id}");
                    AlertRaised?.Invoke(this, new AlertEventArgs(StandardErrorTitle, StandardErrorMessage, true));
                }

                AssetLoading = false;
            }

            // The handlers are attached only after the saved values above are restored, so setting
            // BothDirections and EntireRoad during this load is not handled through these
            // subscriptions.
            BothDirectionsChanged += EditInspectionViewModel_BothDirectionsChanged;
            EntireRoadChanged += EditInspectionViewModel_EntireRoadChanged;
        }

        /// <summary>
        /// Runs when EntireRoad changes. Line end points are removed when the entire road is chosen
        /// or the location cannot be edited, and added otherwise. With an asset and both chainages,
        /// the entire-road geometry is loaded first and the points and distances are recalculated
        /// from the chainages; the new flag is then copied to the inspection and all its children
        /// before quick inspections and the map are rebuilt.
        /// </summary>
        private async void EditInspectionViewModel_EntireRoadChanged(object sender, EventArgs e)
        {
            if (EntireRoad == true || !CanEditLocation)
            {
                await RemoveLineEndPoints();
            }
            else
            {
                await AddLineEndPoints();
            }

            if (SelectedAsset != null && InspectionStartChainage != null && InspectionEndChainage != null)
            {
                if (_entireRoad)
                {
                    await LoadInspectionGeometryOntoMap(false);
                }
                await SetSelectedPointsAndDistancePast(InspectionStartChainage.Value, InspectionEndChainage.Value);
            }


            // The loading dialog covers the quick inspection rebuild, which may take a while.
            using (_userDialogService.LoadingWithCatch("Loading quick inspections..."))
            {
                if (Inspection != null) Inspection.EntireRoad = _entireRoad;
                ChildInspections.ForEach(i => i.EntireRoad = Inspection.EntireRoad);

                await GenerateQuickInspections();
                await LoadInspectionGeometryOntoMap(false);
            }
        }

        /// <summary>
        /// During initialisation the other-direction work runs without a loading dialog; afterwards
        /// it runs under one.
        /// </summary>
        private async void EditInspectionViewModel_BothDirectionsChanged(object sender, EventArgs e)
        {

            if (_initialising)
            {
                await AfterBothDirectionsChanged();
            }
            else
            {
                using (_userDialogService.LoadingWithCatch("Loading quick inspections..."))
                {
                    await AfterBothDirectionsChanged();
                }
            }
        }

        /// <summary>
        /// Starting or resuming is fired without awaiting because this is a synchronous event
        /// handler.
        /// </summary>
        private void TaskGroupViewModel_OverlayTappedToResume(object sender, EventArgs e)
        {
            StartOrResumeWithConfirm().DoNotAwait();
        }

        /// <summary>
        /// Does nothing without a selected asset or without task groups; otherwise passes the asset
        /// id and a list copy of the task groups to fill task values.
        /// </summary>
        public async Task PopulateTaskValuesFromAsset()
        {
            AssetWithContractRoad asset = SelectedAsset;

            if (asset != null)
            {
                if (!TaskGroups.IsNullOrEmpty())
                {
                    await TaskViewModel.PopulateTaskValuesFromAsset(asset.AssetID, TaskGroups.ToList());
                }
            }
        }

        /// <summary>
        /// Any task value change marks the inspection as changed and reports it as valid.
        /// </summary>
        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            _taskValueChanged = true;
            Validated?.Invoke(this, new ValidatedEventArgs() { Valid = true });
            Changed = true;
        }

        private void TaskGroupViewModel_TaskGroupViewModel_ExpandedToggled(object sender, EventArgs e)
        {
            Validated?.Invoke(this, new ValidatedEventArgs() { Valid = true });
        }

        /// <summary>
        /// Offers surveillance after a job is saved, only when the "Prompt Surveillance On Job
        /// Save" setting equals AfterJob; the setting defaults to 0 and is cast to the option enum.
        /// While each prompt returns a changed result, an optional sync runs and the prompt repeats
        /// with true in place of the first call's false, so the user can add several surveillances
        /// in a row.
        /// </summary>
        private async Task PromptSurveillanceAfterJob(int? jobId, string jobUniqueId, List<int> assetTypeIDs)
        {
            DatabaseValue.SurveillanceOption? createSurveillanceOnJobSave = (DatabaseValue.SurveillanceOption?)await _dbSettingService.GetIntValue("Prompt Surveillance On Job Save", 0);

            if (createSurveillanceOnJobSave == DatabaseValue.SurveillanceOption.AfterJob)
            {
                Job job = null;

                if (jobId != null)
                {
                    // The job is looked up by unique id or id; if none is found no prompt is
                    // shown.
                    job = await _jobRepository.FindByUniqueIdOrId<Job>(jobUniqueId, jobId.GetValueOrDefault());
                }

                if (job != null)
                {
                    // Each prompt fills the new inspection's arguments with the job's id and
                    // unique id and marks the surveillance as not pre-created, then navigates to
                    // the inspection tab and returns its result.
                    EditInspectionTabViewModelResult result = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(SelectedContract?._id ?? 0, job?.AssetID, createSurveillanceOnJobSave, false, (arguments) =>
                    {
                        arguments.JobID = job._id;
                        arguments.JobUniqueID = job.UniqueID;
                        arguments.PreCreatedSurveillance = false;
                    }, arguments =>
                    {
                        return _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);
                    }, assetTypeIDs);

                    while (result != null && result.Changed)
                    {
                        // Sync runs after each changed result only when "Sync When Data Updated"
                        // is on, which is the default.
                        bool syncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);

                        if (syncWhenDataUpdated)
                        {
                            _fullSyncService.Sync(true, true);
                        }

                        result = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(SelectedContract?._id ?? 0, job?.AssetID, createSurveillanceOnJobSave, true, (arguments) =>
                        {
                            arguments.JobID = job._id;
                            arguments.JobUniqueID = job.UniqueID;
                            arguments.PreCreatedSurveillance = false;
                        }, arguments =>
                        {
                            return _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);
                        }, assetTypeIDs);
                    }
                }
            }
        }

        private async void InspectionTaskGroupViewModel_JobSaved(object sender, JobAddedEventArgs e)
        {
            // A missing job id becomes 0 here rather than null, so the job lookup still runs and
            // relies on the unique id.
            int? jobId = e.EditJobTabViewModelResult.JobID.GetValueOrDefault();
            string jobUniqueId = e.EditJobTabViewModelResult.JobUniqueID;
            // Without an asset type on the result, null is passed as the asset type list.
            List<int> assetTypeIDs = e.EditJobTabViewModelResult.AssetTypeID.HasValue ? new List<int> { e.EditJobTabViewModelResult.AssetTypeID.Value } : null;

            await PromptSurveillanceAfterJob(jobId, jobUniqueId, assetTypeIDs);
        }



        /// <summary>
        /// Flips Forward to Reverse and any other value to Forward; a null direction stays null.
        /// The dependent data is then rebuilt.
        /// </summary>
        public async Task ChangeCarriageway()
        {
            Direction = Direction == null ? (DatabaseValue.Carriageway?)null : Direction == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;

            await CarriagewayChanged();
        }

        /// <summary>
        /// The action is recorded for crash reporting before the direction is forced to Forward.
        /// </summary>
        private async Task ForwardSelectedCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(ForwardSelectedCommandAction)}", nameof(EditInspectionViewModel));

            Direction = DatabaseValue.Carriageway.Forward;
            await CarriagewayChanged();
        }

        /// <summary>
        /// The action is recorded for crash reporting before the direction is forced to Reverse.
        /// </summary>
        private async Task ReverseSelectedCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(ReverseSelectedCommandAction)}", nameof(EditInspectionViewModel));

            Direction = DatabaseValue.Carriageway.Reverse;
            await CarriagewayChanged();
        }

        /// <summary>
        /// Rebuilds everything that depends on direction: chainage ranges first, then start and end
        /// points, then quick inspections (with a loading dialog except during initialisation), and
        /// finally the map geometry.
        /// </summary>
        private async Task CarriagewayChanged()
        {
            await EstablishApplicableChainageRanges();
            await PopulateStartPoint(true);
            await PopulateEndPoint(true);

            if (_initialising)
            {
                await GenerateQuickInspections();
            }
            else
            {
                using (_userDialogService.LoadingWithCatch("Loading quick inspections..."))
                {
                    await GenerateQuickInspections();
                }
            }

            await LoadInspectionGeometryOntoMap(false);
        }

        /// <summary>
        /// ShowEndLocation is updated before the toggle, so switching the entire road on also shows
        /// the end location, and switching it off never hides it. The new flag is then copied to
        /// the inspection and its children before quick inspections and the map are rebuilt.
        /// </summary>
        private async Task ChangeEntireRoad()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(ChangeEntireRoad)}", nameof(EditInspectionViewModel));

            ShowEndLocation |= !EntireRoad;
            EntireRoad = !EntireRoad;

            if (Inspection != null) Inspection.EntireRoad = _entireRoad;
            ChildInspections.ForEach(i => i.EntireRoad = Inspection.EntireRoad);

            await GenerateQuickInspections();
            await LoadInspectionGeometryOntoMap(false);
        }

        /// <summary>
        /// Builds the opposite-carriageway copy of an inspection. The clone takes the next new
        /// inspection id, retrying with further ids while any inspection status row already
        /// references that id. It is linked back to its source through both id and unique id and
        /// gets a fresh GUID.
        /// </summary>
        private async Task<Inspection> CopyInspectionForDirection(Inspection inspection, DatabaseValue.Carriageway direction)
        {
            var newInspection = inspection.Clone() as Inspection;
            newInspection._id = NextNewInspectionID.ID;
            NextNewInspectionID.DecrementID(_newInspectionIdLocker);

            // Sometimes ID's clash
            while ((await _inspectionStatusRepository.CountAsync(status => status.InspectionID == newInspection._id)) > 0)
            {
                newInspection._id = NextNewInspectionID.ID;
                NextNewInspectionID.DecrementID(_newInspectionIdLocker);
            }

            newInspection.Carriageway = (int)direction;
            newInspection.OtherDirectionInspectionID = inspection._id;
            newInspection.OtherDirectionInspectionUniqueID = inspection.UniqueID;
            newInspection.UniqueID = Guid.NewGuid().ToString();

            return newInspection;
        }

        /// <summary>
        /// Makes sure an inspection has an active opposite-direction copy. It does nothing without
        /// a direction; an existing copy is reactivated, otherwise a new one is added to
        /// ChildInspections. The added-or-removed event fires in both of those cases.
        /// </summary>
        private async Task CreateOtherDirectionIfNecessary(Inspection inspection)
        {
            if (Direction == null)
            {
                return;
            }

            // A direction value of 0 maps to Reverse as the other direction; any other value maps
            // to Forward.
            DatabaseValue.Carriageway otherDirection = Direction.Value == 0 ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
            var otherDirectionInspection = ChildInspections.FirstOrDefault(i => i.OtherDirectionInspectionID == inspection._id);

            if (otherDirectionInspection == null)
            {
                var newInspection = await CopyInspectionForDirection(inspection, otherDirection);
                ChildInspections.Add(newInspection);
            }
            else
            {
                otherDirectionInspection.Status = (int)DatabaseValue.Status.Active;
            }

            OtherDirectionAddedOrRemoved?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Marks the opposite-direction copy as Deleted rather than removing it from
        /// ChildInspections, so a later re-enable can reactivate it. Only a linked child whose
        /// carriageway differs from the current direction is affected.
        /// </summary>
        private void RemoveOtherDirectionIfNecessary(Inspection inspection)
        {
            if (Direction == null)
            {
                return;
            }

            var otherDirectionInspection = ChildInspections.FirstOrDefault(i => i.OtherDirectionInspectionID == inspection._id && i.Carriageway != (int)Direction.Value);

            if (otherDirectionInspection != null)
            {
                otherDirectionInspection.Status = (int)DatabaseValue.Status.Deleted;
            }

            OtherDirectionAddedOrRemoved?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Only toggles the property; updating the inspections and the map is done in
        /// AfterBothDirectionsChanged, which the BothDirectionsChanged handler calls.
        /// </summary>
        private async Task ChangeBothDirections()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(ChangeBothDirections)}", nameof(EditInspectionViewModel));

            BothDirections = !BothDirections;
        }


        /// <summary>
        /// Copies the flag onto the inspection, then adds or deletes the other-direction copies and
        /// redraws. Any failure is logged as critical and shown as the standard error alert instead
        /// of propagating.
        /// </summary>
        private async Task AfterBothDirectionsChanged()
        {
            try
            {
                Inspection.BothDirections = BothDirections;
                await CreateOrRemoveOtherDirectionInspection();
                await LoadInspectionGeometryOntoMap(false);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(Services.LogLevel.Critical, nameof(EditInspectionViewModel), $"Unable to create other direction inspection {Inspection.AssetID} for inspection {Inspection._id} or child inspections", ex);
                AlertRaised?.Invoke(this, new AlertEventArgs(StandardErrorTitle, StandardErrorMessage, true));
            }
        }

        private async Task CreateOrRemoveOtherDirectionInspection()
        {
            // Only children that are not themselves opposite-direction copies are processed. The
            // list is taken before the loop, so copies added to ChildInspections during it are
            // neither iterated nor copied again.
            var childInspections = ChildInspections.Where(i => i.OtherDirectionInspectionID == null).ToList();

            if (BothDirections == true)
            {
                await CreateOtherDirectionIfNecessary(Inspection);

                foreach (var inspection in childInspections)
                {
                    await CreateOtherDirectionIfNecessary(inspection);
                }
            }
            else
            {
                RemoveOtherDirectionIfNecessary(Inspection);

                foreach (var inspection in childInspections)
                {
                    RemoveOtherDirectionIfNecessary(inspection);
                }
            }
        }

        /// <summary>
        /// Applies a status to the whole inspection group. The status is shown at once, the group
        /// actions run if set, and the child and other-direction inspections are reloaded so every
        /// one of them gets the new status. Comments are saved and the status dates are updated; if
        /// no status record comes back, the previous status is restored. The map is then redrawn
        /// for the asset's spatial type.
        /// </summary>
        private async Task ChangeStatus(DatabaseValue.InspectionStatus? previousInspectionStatus, DatabaseValue.InspectionStatus setStatus, bool updateMap = true, DateTime? statusDate = null)
        {
            // Inspection has been edited so it is no longer new
            IsNewInspection = false;

            CurrentInspectionStatus = setStatus;

            if (CreateInspectionGroupAction != null)
            {
                await CreateInspectionGroupAction();
            }

            if (PauseOtherInspectionsInGroupAction != null)
            {
                await PauseOtherInspectionsInGroupAction();
            }

            ChildInspections = await _inspectionService.ChildAndOtherDirectionInspections(Inspection._id);

            var newStatus = await UpdateStatusForAllInspections(setStatus, statusDate);

            await SaveComments();

            LatestStatusDate = TimeUtility.LocalDateFromUTCUnixTime(newStatus?.StatusDate);

            // The started date is taken from the first status change that finds none set, and is
            // not overwritten later.
            if (StartedStatusDate == null)
            {
                StartedStatusDate = LatestStatusDate;
            }

            if (newStatus == null)
            {
                CurrentInspectionStatus = previousInspectionStatus;
            }

            if (AssetType != null && updateMap)
            {
                var spatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType?.SpatialType;

                // Linear assets get their inspection lines redrawn; any other or unknown spatial
                // type is loaded as a non-linear asset.
                if (spatialType != null && spatialType == DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    await UpdateInspectionLinesOnMap(false);
                }
                else
                {
                    await LoadNonLinearAsset();
                }
            }

            // Every inspection location on the map takes the new UI status.
            _inspectionLocations.ForEach(il => il.InspectionStatus = UIInspectionStatus);

            // Changed only ever becomes true here, when the status differs from the previous one;
            // it is never cleared.
            Changed = Changed || CurrentInspectionStatus != previousInspectionStatus;
        }

        /// <summary>
        /// Writes _currentInspectionStatus directly, then runs the refresh with the caller's choice
        /// of whether to raise StatusChanged.
        /// </summary>
        public async Task SetCurrentInspectionStatus(DatabaseValue.InspectionStatus status, bool triggerStatusChangedUIEvent)
        {
            _currentInspectionStatus = status;
            await CurrentInspectionStatusChanged(triggerStatusChangedUIEvent);
        }

        /// <summary>
        /// Re-raises change notifications for every bound property that depends on the status,
        /// tells the view to update map button visibility, optionally raises StatusChanged,
        /// refreshes each quick inspection the same way, and redraws the quick inspection
        /// locations.
        /// </summary>
        private async Task CurrentInspectionStatusChanged(bool triggerStatusChangedUIEvent)
        {
            await RaisePropertyChanged(() => UIInspectionStatus);
            await RaisePropertyChanged(() => CanAddJobs);
            await RaisePropertyChanged(() => CanAddPhotos);
            await RaisePropertyChanged(() => TasksVisible);
            await RaisePropertyChanged(() => PhotosVisible);
            await RaisePropertyChanged(() => StartTimeString);
            await RaisePropertyChanged(() => EndTimeString);
            await RaisePropertyChanged(() => InspectionRunning);
            await RaisePropertyChanged(() => InspectionPaused);
            await RaisePropertyChanged(() => StartButtonText);
            await RaisePropertyChanged(() => StopButtonText);
            await RaisePropertyChanged(() => StartButtonVisible);
            await RaisePropertyChanged(() => StopButtonVisible);
            await RaisePropertyChanged(() => CompleteButtonVisible);
            await RaisePropertyChanged(() => StatusButtonsVisible);
            await RaisePropertyChanged(() => MapButtonApplies);
            await RaisePropertyChanged(() => InspectionCompleted);
            await RaisePropertyChanged(() => CommentsSeparatorVisible);
            await RaisePropertyChanged(() => CommentsEnabled);

            UpdateMapButtonVisibility?.Invoke(this, new EventArgs());

            if (triggerStatusChangedUIEvent)
            {
                StatusChanged?.Invoke(this, new StatusChangedEventArgs() { Inspection = Inspection, InspectionStatus = _currentInspectionStatus });
            }

            foreach (var quickInspection in _quickInspections)
            {
                quickInspection.RaiseTasksVisible();

                if (triggerStatusChangedUIEvent)
                {
                    quickInspection.InvokeStatusChanged();
                }
            }

            // Update the maps
            await AddQuickInspectionLocationsToMap();
        }

        /// <summary>
        /// Starts or resumes only when the inspection is editable, has an asset and is paused;
        /// otherwise the request is ignored.
        /// </summary>
        public async Task StartOrResumeWithConfirm()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(StartOrResumeWithConfirm)}", nameof(EditInspectionViewModel));

            if (CanEditInspection && SelectedAsset != null && InspectionPaused)
            {
                await StartOrResumeInspection(true, true, true, true, true);
            }
        }

        private async Task ShowAssetAlertNotes()
        {
            // The contract's notes for the asset come first, then the asset's own notes.
            var alerts = new[] { SelectedAsset?.ContractAlertNotes, SelectedAsset?.AlertNotes }.Where(notes => !string.IsNullOrWhiteSpace(notes)).ToList();
            // Blank or missing notes are dropped and nothing is shown when both are empty;
            // otherwise the remaining notes appear in one alert, separated by a blank line.
            if (alerts.Count > 0)
                await _userDialogService.AlertAsync(string.Join("\n\n", alerts));
        }
    }
}
