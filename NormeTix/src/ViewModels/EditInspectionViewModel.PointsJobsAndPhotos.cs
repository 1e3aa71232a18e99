/*
 * Keeps an inspection's chainage, start and end points and map markers in step, and runs the
 * inspection's jobs, photos and creation of new inspections. A chainage change goes through a
 * debounced reload that regenerates quick inspections, redraws the geometry and then recomputes
 * the start or end point and the distance past it. A marker dragged on the map and the
 * snap-to-asset action both resolve a coordinate back into chainage. Adding jobs or photos first
 * makes sure the inspection has been started or saved. New inspections take their IDs from the
 * shared NextNewInspectionID counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Converters;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>,
        IInspectionTasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Debounces reloads: each call cancels the previous call's token source and then waits for
        /// the delay, so of several calls made within the delay window only the last one carries
        /// on. A call that is already past its delay check is not stopped by later calls. The steps
        /// run in a set order: quick inspections, then map geometry, then the start or end point,
        /// then the ChainageChanged event, then validation.
        /// </summary>
        private async Task ReloadPointsAndMapAfterChainageChange(MapMarkerType markerType, int delay = 0)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ReloadPointsAndMapAfterChainageChange",
                nameof(EditInspectionViewModel));

            _chainageChangedToken?.Cancel();
            var cancellationToken = new CancellationTokenSource();
            _chainageChangedToken = cancellationToken;

            // With the default delay of zero the awaited task is already complete, so the
            // cancellation check below only matters when a real delay is given.
            await Task.Delay(delay);
            if (cancellationToken.IsCancellationRequested)
                return;

            // The earlier PointLoading value is saved and restored in the finally block instead of
            // being set back to false, so an outer operation that set the flag keeps it set after
            // this reload ends.
            var pointWasLoading = PointLoading;
            try
            {
                PointLoading = true;
                await GenerateQuickInspections();
                await LoadInspectionGeometryOntoMap(false);

                // Only a LineEnd marker recalculates the end point; every other marker type is
                // treated as a change to the start.
                if (markerType == MapMarkerType.LineEnd)
                    await UpdateEndPointAndDistancePast();
                else
                    await UpdateStartPointAndDistancePast();

                ChainageChanged?.Invoke(this, new EventArgs());

                Validate();
            }
            finally
            {
                PointLoading = pointWasLoading;
            }
        }

        /// <summary>
        /// Keeps the flag set while ChainageFrom is rewritten, so the rest of the view model can
        /// tell that this chainage change came from a point update.
        /// </summary>
        private async Task UpdateStartPointAndDistancePast()
        {
            _cancelUpdateLocationFromChainage = true;

            // The lower bound depends on direction: on the reverse carriageway it is
            // ChainageToReverse, otherwise ChainageFromForward. A missing bound counts as 0.
            var minChainage = Direction == DatabaseValue.Carriageway.Reverse
                ? SelectedAsset.ChainageToReverse ?? 0
                : SelectedAsset.ChainageFromForward ?? 0;
            // Raises ChainageFrom to at least the asset's minimum. For example, a null
            // ChainageFrom with a minimum of 120 becomes 120, and 300 stays 300.
            ChainageFrom = Math.Max(ChainageFrom ?? 0, minChainage);

            await SetStartSelectedPointAndDistancePast(ChainageFrom ?? 0);

            _cancelUpdateLocationFromChainage = false;
        }

        private async Task UpdateEndPointAndDistancePast()
        {
            _cancelUpdateLocationFromChainage = true;

            // The upper bound is ChainageFromReverse on the reverse carriageway and
            // ChainageToForward otherwise. A missing bound becomes int.MaxValue, which leaves
            // ChainageTo unclamped.
            var maxChainage = Direction == DatabaseValue.Carriageway.Reverse
                ? SelectedAsset.ChainageFromReverse ?? int.MaxValue
                : SelectedAsset.ChainageToForward ?? int.MaxValue;
            // Caps ChainageTo at the asset's maximum, so 900 against a maximum of 750 gives 750.
            // When the end location is hidden, ChainageTo becomes null, and the call below then
            // clears the end point and its distance.
            ChainageTo = ShowEndLocation ? Math.Min(ChainageTo ?? int.MaxValue, maxChainage) : (int?) null;
            await SetEndSelectedPointAndDistancePast(ChainageTo);

            _cancelUpdateLocationFromChainage = false;
        }

        /// <summary>
        /// Keeps exactly one inspection marker in use. If the list is empty, it creates the first
        /// marker; otherwise it moves the first marker to the new position. Point takes longitude
        /// (x) before latitude (y).
        /// </summary>
        private async Task SetAssetGPS(
            double latitude,
            double longitude,
            bool resetMapBounds = false)
        {
            if (_inspectionLocations.Count == 0)
                AddInspectionMapItem(new Point(longitude, latitude),
                    Inspection._id,
                    Inspection.UniqueID,
                    Inspection.InspectionGroupID ?? 0,
                    UIInspectionStatus,
                    SelectedAssetName);
            else
                _inspectionLocations[0].LocationGeometry = new Point(longitude, latitude);

            // Replaces every map item under the inspection key with the current list. The bounds
            // are refitted only when the caller asks for it.
            await MapViewModel.SetItemsForKey(InspectionLocationsMapKey, _inspectionLocations, false, resetMapBounds);

            /*
           * Setting location on the map.
           * This is done just after loading is completed so that the navigate to GPS button doesn't need to wait for
           * the map to be set entirely.
           */
            SetNavigationLocation();
        }

        /// <summary>
        /// Builds one marker view model from the current AssetType. If the asset type has no hex
        /// colour set, the background falls back to NormeTixGreen and the foreground to white.
        /// Markers are always created non-draggable.
        /// </summary>
        private void AddInspectionMapItem(
            Geometry geometry,
            int inspectionID,
            string inspectionUniqueID,
            int inspectionGroupID,
            InspectionStatus inspectionStatus,
            string assetName)
        {
            _inspectionLocations.Add(new InspectionMapItemViewModel
            {
                InspectionID = inspectionID,
                InspectionUniqueID = inspectionUniqueID,
                InspectionGroupID = inspectionGroupID,
                InspectionStatus = inspectionStatus,
                LocationGeometry = geometry,
                AssetTypeId = AssetType._id,
                AssetTypeBackgroundColour = AssetType?.BackgroundColour == null
                    ? Colour.NormeTixGreen
                    : ColorConverters.FromHex(AssetType.BackgroundColour),
                AssetTypeForegroundColour = AssetType?.ForegroundColour == null
                    ? Colour.White
                    : ColorConverters.FromHex(AssetType.ForegroundColour),
                AssetTypePrefix = AssetType.Prefix,
                AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType) AssetType.SpatialType,
                AssetName = assetName,
                Draggable = false
            });
        }

        /// <summary>
        /// Finds the usable point nearest this chainage on the selected asset's road and direction,
        /// then hands it to StartPointSelected. The distance past is worked out afterwards, from
        /// whatever SelectedStartPoint holds once that call has finished.
        /// </summary>
        private async Task SetStartSelectedPointAndDistancePast(int chainageFrom)
        {
            var point = await _pointService.GetUsablePoint(_selectedAsset.RoadID.Value, chainageFrom, Direction.Value,
                true, true, null, true, ContractID, null);
            await StartPointSelected(point);
            SetStartDistancePastFromChainageFrom(chainageFrom);
        }

        /// <summary>
        /// The distance past is the chainage minus the point's own chainage on the inspection's
        /// carriageway. A carriageway of 0 or null uses Forward; any other value uses Reverse. For
        /// example, chainage 1250 against a point with Forward 1200 gives 50. With no point
        /// selected, StartDistancePast is left unchanged.
        /// </summary>
        private void SetStartDistancePastFromChainageFrom(int chainageFrom)
        {
            if (SelectedStartPoint != null)
                StartDistancePast = (Inspection.Carriageway ?? 0) == 0
                    ? chainageFrom - (SelectedStartPoint.Forward ?? 0)
                    : chainageFrom - (SelectedStartPoint.Reverse ?? 0);
        }

        private async Task SetEndSelectedPointAndDistancePast(int? chainageTo)
        {
            // A null end chainage means the inspection has no end location, so both the end point
            // and its distance are cleared and the point lookup is skipped.
            if (!chainageTo.HasValue)
            {
                SelectedEndPoint = null;
                EndDistancePast = null;
                return;
            }

            var point = await _pointService.GetUsablePoint(_selectedAsset.RoadID.Value, chainageTo.Value,
                Direction.Value, true, true, null, true, ContractID, null);
            await EndPointSelected(point);
            SetEndDistancePastFromChainageTo(chainageTo.Value);
        }

        /// <summary>
        /// Mirrors the start calculation for the end. For example, chainage 980 on a reverse
        /// carriageway with a point whose Reverse is 1000 gives -20.
        /// </summary>
        private void SetEndDistancePastFromChainageTo(int chainageTo)
        {
            if (SelectedEndPoint != null)
                EndDistancePast = (Inspection.Carriageway ?? 0) == 0
                    ? chainageTo - (SelectedEndPoint.Forward ?? 0)
                    : chainageTo - (SelectedEndPoint.Reverse ?? 0);
        }

        /// <summary>
        /// Sets the start first and then the end, one after the other, so the two point lookups
        /// never overlap.
        /// </summary>
        private async Task SetSelectedPointsAndDistancePast(int chainageFrom, int? chainageTo)
        {
            await SetStartSelectedPointAndDistancePast(chainageFrom);
            await SetEndSelectedPointAndDistancePast(chainageTo);
        }

        /// <summary>
        /// Snaps the inspection onto the selected asset. It reloads the asset record, asks the
        /// location service for a coordinate on it (near the given GPS if one is supplied), and
        /// passes that coordinate to the same chainage resolution used for dragged markers, with
        /// the dragged flag set to false.
        /// </summary>
        private async Task JumpToAsset(
            double? gpsLat,
            double? gpsLong,
            string assetTypeName,
            MapMarkerType markerType = MapMarkerType.Point)
        {
            if (SelectedAsset == null)
                return;

            // The loading indicator lives in a using block, so it is dismissed on every early
            // return as well as on normal completion.
            using (_userDialogService.LoadingWithCatch("Snapping to asset"))
            {
                var asset = await _assetService.Repository.FindAsync(SelectedAsset.AssetID);

                if (asset == null)
                {
                    _userDialogService.StandardToast(
                        $"No {assetTypeName ?? "asset"} is selected to jump to, please select one first.",
                        _longToastTime);
                    return;
                }

                // The GPS hint is sent only when both latitude and longitude are present. A null
                // ContractID or ContractRoadID is sent as 0.
                var locationDetail = await _locationService.GetLocationDetail(
                    new LocationFilter
                    {
                        Asset = asset,
                        ContractIds = new List<int>
                        {
                            ContractID ?? 0
                        },
                        ContractRoadIds = new List<int>
                        {
                            SelectedAsset?.ContractRoadID ?? 0
                        },
                        ChainageRanges = null,
                        Carriageway = Direction,
                        Location = gpsLat.HasValue && gpsLong.HasValue
                            ? new Coordinate(gpsLong.Value, gpsLat.Value)
                            : null
                    },
                    null,
                    null,
                    true,
                    true);

                if (locationDetail?.Coordinate == null)
                {
                    _userDialogService.StandardToast(
                        $"No location on the selected {assetTypeName ?? "asset"} could be found.", _longToastTime);
                    return;
                }

                // The coordinate is stored as X = longitude and Y = latitude, so the two values
                // are swapped here into latitude-then-longitude order.
                var latitude = locationDetail.Coordinate.Y;
                var longitude = locationDetail.Coordinate.X;

                await UseLocationToDetermineChainage(latitude, longitude, false, markerType, SelectedAsset);
            }
        }

        /// <summary>
        /// For non-linear asset types page will be loaded with an asset on it.
        /// This will show the specific marker which can't be moved.
        /// </summary>
        private async Task LoadNonLinearAsset()
        {
            // Any failure is caught here. The user is alerted, and a critical log is written both
            // to the server and locally, with the asset ID and marker count to help diagnosis.
            try
            {
                // Returns without doing anything if the marker list, the selected asset or the map
                // view model is not available yet.
                if (_inspectionLocations == null || SelectedAsset == null || MapViewModel == null) return;
                _inspectionLocations.Clear();

                // Replaces the cleared list with markers built afresh for the selected asset, then
                // pushes them to the map with its bounds reset to fit them.
                _inspectionLocations = await CreateInspectionMapItemViewModels(SelectedAsset.AssetID, UIInspectionStatus);
                await MapViewModel.SetItemsForKey(InspectionLocationsMapKey, _inspectionLocations, false, true);

                /*
                 * Setting location on the map.
                 */
                SetNavigationLocation();
            }
            catch (Exception ex)
            {
                await _userDialogService.AlertAsync(
                    "We were unable to reload the inspection and job details onto the map. Please send in a diagnostic report with as much information as possible if this problem persists.");

                // The sync service is resolved only on this failure path, to supply the last used
                // host for the server log.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel),
                    $"Failed to load inspection and asset onto map in {nameof(LoadNonLinearAsset)}.  Asset {SelectedAsset?.AssetID}; Inspection locations: {_inspectionLocations?.Count}",
                    ex, fullSyncService.LastUsedHost, true);
            }
        }

        /// <summary>
        /// Redraws the asset each time the view appears, unless it is a route road or has no asset
        /// type. Linear spatial types redraw inspection lines; any other type, including a null
        /// spatial type (treated as Point), loads the single fixed marker. Both run without being
        /// awaited.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (AssetType != null && !IsRouteRoad)
            {
                if (((DatabaseValue.AssetTypeSpatialType?) AssetType?.SpatialType ?? DatabaseValue.AssetTypeSpatialType.Point) ==
                    DatabaseValue.AssetTypeSpatialType.Linear)
                    UpdateInspectionLinesOnMap(true).DoNotAwait();
                else
                    LoadNonLinearAsset().DoNotAwait();
            }

            // A one-shot request: the camera moves on the next appearance only, and the flag is
            // then cleared.
            if (_triggerCameraUpdate)
            {
                MapViewModel.MoveCameraCommand?.Execute(null);
                _triggerCameraUpdate = false;
            }

            // The drag handler is added on every appearance and removed in ViewDisappeared. Appear
            // and disappear calls must stay paired, or a single drag would be handled more than
            // once.
            MapViewModel.ItemDragged += MapViewModel_ItemDragged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            MapViewModel.ItemDragged -= MapViewModel_ItemDragged;
        }

        /// <summary>
        /// Stop the timer when this is the current view model that we're leaving via navigation.
        ///
        /// Because a lot of our view models stay in memory even when the app closes, we can't assume this deconstructor
        /// will fire when we want it to when the user leaves the app.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            // The timer is stopped here but not released. CreateTimer returns early while _timer
            // is set, so it will not build a second one.
            _timer?.Stop();
        }

        /// <summary>
        /// Turns a dragged marker's new position into chainage. The marker's own type decides
        /// whether the start or the end is moved.
        /// </summary>
        private void MapViewModel_ItemDragged(object sender, MapViewModelMarkerDraggedCommandEventArgs e)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(MapViewModel_ItemDragged)} - {e?.Coordinate?.Y}, {e?.Coordinate?.X}",
                nameof(EditInspectionViewModel));

            // Runs without being awaited, so Changed is set before the chainage resolution has
            // finished.
            UseLocationToDetermineChainage(e.Coordinate.Y, e.Coordinate.X, true, e.ViewModel.MarkerType, SelectedAsset)
                .DoNotAwait();

            Changed = true;
        }

        /// <summary>
        /// Opens the job list for this inspection and waits for it to close. Both sync options
        /// default to true when the setting is missing. The showing flag and the shown and hidden
        /// events wrap the whole navigation, and jobs are reloaded only if the list reports a
        /// change.
        /// </summary>
        private async Task ViewJobs()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ViewJobs",
                nameof(EditInspectionViewModel));

            var jobsNavArgs = new JobViewModelArguments
            {
                AllowAdd = CanAddJobs,
                Filter = new JobAndCapitalWorkFilter
                {
                    InspectionIdForJobs = Inspection._id,
                    ShowAllJobTypes = true
                },
                InspectionUniqueId = Inspection.UniqueID,
                InspectionId = Inspection._id,
                SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true),
                SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true)
            };

            ShowingInspectionJobsList = true;
            JobsListShown?.Invoke(this, new EventArgs());
            var result = await this.NavigateTo<JobActivityViewModel, JobViewModelArguments, JobViewModelResult>(
                jobsNavArgs, true);

            if (result?.JobsChanged ?? false)
            {
                await LoadJobs();
                Changed = true;
            }

            ShowingInspectionJobsList = false;
            JobsListHidden?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Fills Jobs with only the active jobs for this inspection, replacing whatever the list
        /// held before.
        /// </summary>
        public async Task LoadJobs()
        {
            var jobs = await _jobRepository.WhereAsync(job => job.InspectionID == Inspection._id && job.Status == (int)DatabaseValue.Status.Active);

            Jobs.Clear();
            Jobs.AddRange(jobs);
        }

        /// <summary>
        /// Refuses to add a job until the inspection has been started or saved. The event handler
        /// is expected to fill in the asset type group on the args; if it cancels or leaves the
        /// group null, nothing is added.
        /// </summary>
        private async Task AddNewJob()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - AddNewJob",
                nameof(EditInspectionViewModel));

            if (!await ConfirmSaveNewIfNecessary())
                return;

            var args = new AddInspectionJobEventArgs();
            AddInspectionJob?.Invoke(this, args);

            if (args.Cancelled || args.ReturnAssetTypeGroup == null)
                return;

            await AddNewJobForAssetType(args.ReturnAssetTypeGroup);
        }

        /// <summary>
        /// Follows a chain of job edits and returns the last result. A result asking for a linked
        /// job first adds the current job to the list, then opens a linked job copied from it and
        /// handles that result in turn. A result naming a job to open opens that job and recurses
        /// only if it came back changed; otherwise the result passed in is returned.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob ?? false)
            {
                await AddNewJobToList(result);
                // A missing asset type ID is sent as 0. The new job is linked to, and copied from,
                // the job that was just saved.
                var linkedResult = await AddLinkedJob(new List<int> {result.AssetTypeID ?? 0}, jobIdLinkedJob: result?.JobID,
                    jobUniqueIdLinkedJob: result?.JobUniqueID, copyFromJobUniqueId: result?.JobUniqueID,
                    makingSafe: result?.MadeSafe ?? false);
                return await HandleAddEditJobResult(linkedResult);
            }

            if (result?.OpenJobUniqueID is string openJobUniqueId)
            {
                var editJobTabVMArgs = new EditJobTabViewModelArguments
                {
                    JobUniqueID = openJobUniqueId,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };

                var returnedResult =
                    await _navigationService
                        .Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(
                            editJobTabVMArgs);
                if (returnedResult?.Changed == true)
                    return await HandleAddEditJobResult(returnedResult);
            }

            return result;
        }

        /// <summary>
        /// Always opens the job editor in linked-job mode with the rebuild prompt turned off, and
        /// passes its result back as it is, which may be null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true,
            int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null,
            bool makingSafe = false)
        {
            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments,
                EditJobTabViewModelResult>(
                new EditJobTabViewModelArguments
                {
                    AssetTypeIDs = assetTypeIds,
                    AllowHazard = allowHazard,
                    JobIDLinkedJob = jobIdLinkedJob,
                    JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                    CopyFromJobUniqueID = copyFromJobUniqueId,
                    CreatingLinkedJob = true,
                    MakingSafe = makingSafe,
                    AllowRebuildPrompt = false
                });

            return result;
        }

        /// <summary>
        /// Opens the photo gallery for this inspection alone. Photos are replaced only when the
        /// gallery reports a change.
        /// </summary>
        private async Task ViewPhotos()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ViewPhotos",
                nameof(EditInspectionViewModel));

            var photoNavArgs = new PhotoGalleryArguments
            {
                SourceTable = "Inspection",
                SourceIds = new List<int> {Inspection._id},
                SourceUniqueIds = new List<string> {Inspection.UniqueID},
                CanEditPhotos = CanEditPhotos
            };

            var result = await this.NavigateTo<PhotoGalleryViewModel, PhotoGalleryArguments, PhotoGalleryResult>(
                photoNavArgs, false);
            // Photos are only updated when the gallery reports a change.
            if (result?.Changed == true)
            {
                Photos.Clear();
                Photos.AddRange(result.Photos);
            }
        }

        /// <summary>
        /// Adds photos taken or picked by the user as Before photos on this inspection. The
        /// inspection must already be saved, so the photos have an inspection ID to attach to.
        /// </summary>
        private async Task AddPhoto()
        {
            try
            {
                _crashReportingService.RecordAction("EditInspectionViewModel - AddPhoto",
                    nameof(EditInspectionViewModel));

                if (!await ConfirmSaveNewIfNecessary())
                    return;

                // Get the streams for the new image.
                var result = await _imagePickerService.GetImage();
                // A cancelled picker returns quietly. Empty streams without a cancel are treated
                // as a failure, logged as critical and shown to the user.
                if (result.Cancelled)
                    return;

                if (result.ImageStreams.IsNullOrEmpty())
                {
                    await _logService.AddLog(LogLevel.Critical, "EditInspectionViewModel",
                        "Failed to add image, but not cancelled.");
                    _userDialogService.Alert(
                        "We weren't able to add your image.  Please reopen the job and try again.",
                        "Unable to add image");
                    return;
                }

                // Each saved photo is added to Photos through the callback as it is saved. Any
                // exception thrown along the way is logged and shown to the user by the catch
                // below.
                await _photoService.SavePhotos(result.ImageStreams, "Inspection", Inspection._id, Inspection.UniqueID,
                    result.TakenFromCamera, DatabaseValue.PhotoType.Before, async photo => { Photos.Add(photo as Photo); },
                    false, true);
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, "EditInspectionViewModel", "Unable to save image.", e);
                _userDialogService.Alert(
                    "We weren't able to save your image.  Please reopen the job and try again.",
                    "Unable to save image");
            }
        }

        /// <summary>
        /// Returns true when the caller may carry on. It returns false if an asset is required but
        /// none is chosen. An inspection with no Modified value has never been saved: it must pass
        /// validation and the user must agree to start it, which sets its status to Started, clears
        /// Changed and raises StatusChanged. Inspections already saved pass straight through.
        /// </summary>
        public async Task<bool> ConfirmSaveNewIfNecessary()
        {
            if (AssetType != null && SelectedAsset == null)
            {
                await _userDialogService.AlertAsync(
                    $"Please select the {AssetType.Name} first as the {InspectionTypeName ?? "form"} will need to be saved.");
                return false;
            }

            if (!Inspection.Modified.HasValue)
            {
                if (!Validate().Valid)
                    return false;

                // For example, an Asset-category inspection asks "This will start your form first,
                // continue?" under the title "Start first?"; every other category uses "save" and
                // "Save first?".
                var buttonTitle = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset ? "Start" : "Save";

                if (await
                    _userDialogService.ConfirmAsync(
                        $"This will {buttonTitle.ToLower()} your {InspectionTypeName ?? "form"} first, continue?",
                        $"{buttonTitle} first?"))
                {
                    await ChangeStatus(CurrentInspectionStatus, DatabaseValue.InspectionStatus.Started);

                    Changed = false;
                    StatusChanged?.Invoke(this,
                        new StatusChangedEventArgs {Inspection = Inspection, InspectionStatus = _currentInspectionStatus});
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This generates the parent inspection and child inspection for a whole set of inspections
        /// when quick creating an inspection.
        /// </summary>
        /// <param name="inspectionTypeID"></param>
        /// <param name="contractID"></param>
        /// <param name="childInspectionTypeIDs"></param>
        public async Task CreateInspections(int inspectionTypeID, int? contractID, int[] childInspectionTypeIDs)
        {
            // Both flags are set before the inspection is built, because
            // CreateInspectionForInspectionType copies EntireRoad into it. Children are created
            // one at a time, in the given order, each linked to the new parent's ID and unique ID,
            // and only when ChildInspections exists.
            EntireRoad = true;
            ShowEndLocation = true;
            Inspection = await CreateInspectionForInspectionType(inspectionTypeID, contractID, null, null,
                SelectedAsset?.ContractRoadID);
            if (ChildInspections != null)
            {
                ChildInspections.Clear();
                foreach (var id in childInspectionTypeIDs)
                    ChildInspections.Add(await CreateInspectionForInspectionType(id, contractID, Inspection._id,
                        Inspection.UniqueID, SelectedAsset?.ContractRoadID));
            }
        }

        /// <summary>
        /// Builds a new inspection from the view model's current asset, direction, chainage and
        /// selected points, with a fresh GUID. When no asset is selected, it looks up asset ID 0.
        /// </summary>
        private async Task<Inspection> CreateInspectionForInspectionType(
            int inspectionTypeID,
            int? contractID,
            int? parentInspectionID,
            string parentInspectionUniqueID,
            int? contractRoadId)
        {
            var asset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(SelectedAsset?.AssetID ?? 0,
                contractRoadId, false);

            var inspection = new Inspection
            {
                CreatedDate = NormeTix.Extras.TimeUtility.UnixTimeLocal,
                CreatedUserID = App.UserID,
                ActualModified = NormeTix.Extras.TimeUtility.UnixTime,
                ContractID = contractID,
                InspectionTypeID = inspectionTypeID,
                AssetID = asset?.AssetID,
                AssetUniqueID = asset?.AssetUniqueID,
                ContractRoadID = asset?.ContractRoadID,
                ContractRoadUniqueID = asset?.ContractRoadUniqueID,
                RoadID = asset?.RoadID,
                RoadUniqueID = asset?.RoadUniqueID,
                Carriageway = (int?) Direction,
                BothDirections = BothDirections,
                EntireRoad = EntireRoad,
                ChainageFrom = ChainageFrom,
                ChainageTo = ChainageTo,
                StartPointID = SelectedStartPoint?._id,
                EndPointID = SelectedEndPoint?._id,
                StartPointUniqueID = SelectedStartPoint?.UniqueID,
                EndPointUniqueID = SelectedEndPoint?.UniqueID,
                ParentInspectionID = parentInspectionID,
                ParentInspectionUniqueID = parentInspectionUniqueID,
                NotificationSent = false,
                AutoPilot = false,
                UniqueID = Guid.NewGuid().ToString()
            };

            // On first use (counter at 0), the repository assigns the ID and the counter is set to
            // one below it. For example, if the repository gives 500, the counter becomes 499, and
            // the next inspection takes 499 before the counter is decremented again.
            if (NextNewInspectionID.ID == 0)
            {
                await _inspectionService.Repository.SetNewId(inspection);
                NextNewInspectionID.SetID(inspection._id - 1);
            }
            else
            {
                var id = NextNewInspectionID.ID;
                NextNewInspectionID.DecrementID(_newInspectionIdLocker);
                inspection._id = id;
            }

            //Covering the improbable chance that the inspection id is also used on the server database.
            while (await _inspectionStatusRepository.CountAsync(status => status.InspectionID == inspection._id) > 0)
            {
                var id = NextNewInspectionID.ID;
                NextNewInspectionID.DecrementID(_newInspectionIdLocker);
                inspection._id = id;
            }

            return inspection;
        }

        /// <summary>
        /// Creates the one-second clock timer only once. Its Elapsed subscription is stored in
        /// _handlers as an attach and detach pair instead of being made here. The attach action
        /// removes the handler before adding it, so running it more than once still leaves a single
        /// subscription.
        /// </summary>
        private void CreateTimer()
        {
            if (_timer != null) return;

            _timer = new System.Timers.Timer(1000);
            _handlers.Add(new Handler(() => {
                _timer.Elapsed -= CurrentTime_Elapsed;
                _timer.Elapsed += CurrentTime_Elapsed;
            }, () =>{ _timer.Elapsed -= CurrentTime_Elapsed; }));
            _timer.AutoReset = true;
            _timer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so CurrentTime is updated
        /// off the UI thread once every second.
        /// </summary>
        private void CurrentTime_Elapsed(object sender, EventArgs e)
        {
            CurrentTime = DateTime.Now;
        }
    }
}
