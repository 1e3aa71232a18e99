/*
 * Handles the job editor's linked-asset and links card state: choosing, removing and saving the
 * assets linked to a job, and turning chainage values into map markers and line geometry.
 * LinkedAssets is the working list that the selection handlers change, and SaveJobAssets later
 * reconciles it against the job's stored JobAsset rows. DisplayedLinkedAssets is the collection
 * the card counts and shows. Property setters raise change notifications for the derived text and
 * Show flags, so bindings refresh whenever an input changes. UseChainageToDetermineLocation
 * debounces repeated chainage edits, and GetMapItemsForRanges builds map geometry for chainage
 * ranges in either carriageway direction.
 */
using NormeTix.ViewLogic.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NormeTix.Extensions;
using StringUtility = NormeTix.Extras.StringUtility;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Acr.UserDialogs;
using NetTopologySuite.Geometries;
using NormeTix.LocalModels;
using MvvmCross;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Jobs;
using Carriageway = NormeTix.DatabaseValue.Carriageway;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Reconciles LinkedAssets with the job's active JobAsset rows and returns false, after
        /// logging, if anything throws. Every existing row is first flagged Deleted in memory. A
        /// matching row with unchanged chainage is then dropped from the list, changed ones are
        /// revived with the new chainage, and unmatched links are added. Example: stored rows A
        /// (100–200) and B, with links A (100–200) and C: A is not written, B is written as Deleted
        /// and C is inserted.
        /// </summary>
        private async Task<bool> SaveJobAssets()
        {
            try
            {
                // An empty list is only logged and the save carries on, so every existing active
                // row ends up written as Deleted.
                if (LinkedAssets.Count == 0)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"There are no linked assets for Job ID: {Job._id}", fullSyncService.LastUsedHost);
                }

                List<JobAsset> existingJobAssets = await _jobAssetRepository.WhereAsync(ja => ja.JobID == Job._id && ja.Status == (int)DatabaseValue.Status.Active);
                
                // The flag only changes the in-memory objects; a row reaches the database only if
                // it is still in this list when the final loop runs.
                existingJobAssets.ForEach(ja => ja.Status = (int)DatabaseValue.Status.Deleted);

                Carriageway? requestedCarriageway = SelectedCarriageway;
                // A null SelectedCarriageway is not Forward, so the other direction becomes
                // Forward in that case.
                Carriageway? otherCarriageway = requestedCarriageway == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;

                foreach (LinkedAssetViewModel currentLinkedAsset in LinkedAssets)
                {
                    // The comparison is on nullable ints, so a null requested carriageway matches
                    // only rows whose Carriageway is null.
                    JobAsset currentJobAsset = existingJobAssets.Find(ja => ja.AssetID == currentLinkedAsset.Asset._id &&
                                                                            ja.Carriageway == (int?) requestedCarriageway);

                    if (currentJobAsset != null)
                    {
                        // Substitute with the same if the chainage hasn't changed
                        if (currentJobAsset.ChainageFrom == currentLinkedAsset.JobAsset.ChainageFrom &&
                            currentJobAsset.ChainageTo == currentLinkedAsset.JobAsset.ChainageTo)
                        {
                            // Taking the row out of the list keeps it out of InsertOrUpdateAsync,
                            // so its stored state, still Active, is left as it is.
                            existingJobAssets.Remove(currentJobAsset);
                        }
                        else
                        {
                            currentJobAsset.Status = (int)DatabaseValue.Status.Active;
                            currentJobAsset.ChainageFrom = currentLinkedAsset.JobAsset.ChainageFrom;
                            currentJobAsset.ChainageTo = currentLinkedAsset.JobAsset.ChainageTo;
                        }
                    }
                    else if (currentLinkedAsset.JobAsset != null)
                    {
                        // When there is no match and JobAsset is null, nothing is added for this
                        // direction.
                        existingJobAssets.Add(currentLinkedAsset.JobAsset);
                    }

                    if (currentLinkedAsset.OtherDirectionJobAsset != null)
                    {
                        // The search covers rows added earlier in this loop as well as the stored
                        // ones.
                        var matchingJobAssetInOtherDirection = existingJobAssets.Find(ja => ja.AssetID == currentLinkedAsset.Asset._id &&
                                                                                            ja.Carriageway == (int?)otherCarriageway);

                        if (matchingJobAssetInOtherDirection != null)
                        {
                            if (matchingJobAssetInOtherDirection.ChainageFrom == currentLinkedAsset.OtherDirectionJobAsset.ChainageFrom &&
                                matchingJobAssetInOtherDirection.ChainageTo == currentLinkedAsset.OtherDirectionJobAsset.ChainageTo)
                            {
                                existingJobAssets.Remove(matchingJobAssetInOtherDirection);
                            }
                            else
                            {
                                matchingJobAssetInOtherDirection.Status = (int)DatabaseValue.Status.Active;
                                matchingJobAssetInOtherDirection.ChainageFrom = currentLinkedAsset.OtherDirectionJobAsset.ChainageFrom;
                                matchingJobAssetInOtherDirection.ChainageTo = currentLinkedAsset.OtherDirectionJobAsset.ChainageTo;
                            }
                        }
                        else
                        {
                            existingJobAssets.Add(currentLinkedAsset.OtherDirectionJobAsset);
                        }
                    }
                }

                foreach (JobAsset jobAsset in existingJobAssets)
                {
                    // New JobAsset objects get their job ID here, just before they are written.
                    jobAsset.JobID = Job._id;

                    // Writes run one at a time. If one throws, the rows already written stay
                    // written and the method returns false.
                    await _jobAssetRepository.InsertOrUpdateAsync(jobAsset);
                }

                return true;
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), "Failed to save job assets",
                    ex, fullSyncService.LastUsedHost);
                return false;
            }
        }

        /// <summary>
        /// The two busy states take priority over the count. The count includes only displayed
        /// entries that have a JobAsset in at least one direction. A count of 0 is shown as the
        /// word "no".
        /// </summary>
        public string LinkedAssetCountString
        {
            get
            {
                int count = DisplayedLinkedAssets.Count(ass => ass.JobAsset != null || ass.OtherDirectionJobAsset != null);

                if (GeneratingAssetLinks)
                {
                    return "Generating asset links";
                }

                if (SearchingForNearbyAssets)
                {
                    return "Searching for nearby assets";
                }

                StringUtility.Words words = StringUtility.WordsForNumber(count, "asset", "s");

                return $"There {words.Verb} {(count == 0 ? "no" : count.ToString())} {words.Noun} selected";
            }
        }

        /// <summary>
        /// The setter also raises LinkedAssetCountString because that getter reads this flag.
        /// </summary>
        private bool GeneratingAssetLinks
        {
            get { return _generatingAssetLinks; }
            set
            {
                SetProperty(ref _generatingAssetLinks, value);
                RaisePropertyChanged(() => LinkedAssetCountString);
            }
        }
        /// <summary>
        /// Raises LinkedAssetCountString for the same reason as GeneratingAssetLinks.
        /// </summary>
        private bool SearchingForNearbyAssets
        {
            get { return _searchingForNearbyAssets; }
            set
            {
                SetProperty(ref _searchingForNearbyAssets, value);
                RaisePropertyChanged(() => LinkedAssetCountString);
            }
        }
        private int NearbyAssetCount
        {
            get { return _nearbyAssetCount; }
            set
            {
                SetProperty(ref _nearbyAssetCount, value);
                RaisePropertyChanged(() => LinkedAssetCountString);
            }
        }

        public ThreadSafeObservableCollection<LinkedAssetViewModel> DisplayedLinkedAssets
        {
            get { return _displayedLinkedAssets; }
            set
            {
                SetProperty(ref _displayedLinkedAssets, value);
            }
        }

        public List<AssetCore> NearbyLinkableAssets
        {
            get { return _nearbyLinkableAssets; }
            set
            {
                SetProperty(ref _nearbyLinkableAssets, value);
                // The array is derived from this list, so its binding is refreshed whenever the
                // list is replaced.
                RaisePropertyChanged(() => NearbyLinkableAssetArray);
            }
        }
        /// <summary>
        /// Builds a new array on every read. NearbyLinkableAssets must be non-null when this is
        /// read, because ToArray throws on null.
        /// </summary>
        public AssetCore[] NearbyLinkableAssetArray => NearbyLinkableAssets.ToArray();

        public List<LinkedAssetViewModel> LinkedAssets
        {
            get { return _linkedAssets; }
            set
            {
                SetProperty(ref _linkedAssets, value);
            }
        }

        public List<ContractAsset> LinkedContractAssets
        {
            get { return _linkedContractAssets; }
            set
            {
                SetProperty(ref _linkedContractAssets, value);
            }
        }

        /// <summary>
        /// A new command object is created on each read of the property.
        /// </summary>
        public ICommand LinkedAssetSelectedCommand => new MvxAsyncCommand<LinkedAssetViewModel>(LinkedAssetSelected);
        /// <summary>
        /// Opens the tapped asset directly, or offers a sheet to open or remove it. Any failure,
        /// including one from OpenAsset, is logged and shown as an alert.
        /// </summary>
        public async Task LinkedAssetSelected(LinkedAssetViewModel linkedAsset)
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(LinkedAssetSelected)} - {linkedAsset?.AssetCode}", nameof(EditJobViewModel));

                // Uses the forward JobAsset and falls back to the other-direction one when it is
                // absent.
                JobAsset jobAsset = linkedAsset.JobAsset ?? linkedAsset.OtherDirectionJobAsset;

                // Because && binds tighter than ||, a generated link or a disabled card opens the
                // asset straight away, with no remove option.
                if (jobAsset != null && jobAsset.Generated || LinkedAssetsDisabled)
                {
                    await OpenAsset(linkedAsset.Asset._id, linkedAsset.Asset.UniqueID, linkedAsset.Asset.ParentAssetID, 
                        linkedAsset.Asset.AssetTypeID, linkedAsset.Asset.Name);
                    return;
                }

                // The result is compared with the sheet's button strings. Cancel matches neither
                // branch, so nothing happens.
                string sheetResult = await _userDialogService.ActionSheetAsync("Linked Asset Selected", ActionSheetCancel, null, null,
                    ActionSheetOpen, ActionSheetRemove);

                if (sheetResult == ActionSheetOpen)
                {
                    await OpenAsset(linkedAsset.Asset._id, linkedAsset.Asset.UniqueID, linkedAsset.Asset.ParentAssetID, 
                        linkedAsset.Asset.AssetTypeID, linkedAsset.Asset.Name);
                }
                else if (sheetResult == ActionSheetRemove)
                {
                    // Removal only changes the in-memory lists. The stored JobAsset rows change
                    // when SaveJobAssets runs, which marks them Deleted.
                    LinkedAssets.Remove(linkedAsset);
                    DisplayedLinkedAssets.Remove(linkedAsset);

                    await RaisePropertyChanged(() => LinkedAssetCountString);

                    Changed = true;
                }
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to open linked asset {linkedAsset?.Asset?._id} in job {Job?._id}", ex);

                _userDialogService.Alert("We weren't able to open that assets/resources.  Please report this issue using the support option from the menu.", "Unable to link");
            }
        }

        /// <summary>
        /// For each chosen asset, calls SelectLinkedAsset and then works on the LinkedAssets entry
        /// with the same ID. When the job has GPS coordinates, it also sets chainage and
        /// carriageway from the job's position. Alert notes from all assets are gathered and shown
        /// in one dialog at the end.
        /// </summary>
        public async Task LinkedAssetsSelected(List<AssetCore> selectedAssetItems)
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(LinkedAssetsSelected)} - {string.Join<ICheckableViewModel>(", ", selectedAssetItems ?? new List<AssetCore>())}", nameof(EditJobViewModel));

                int countBefore = LinkedAssets.Count;

                List<string> allAlertNotes = new List<string>();

                foreach (AssetCore selectedAsset in selectedAssetItems)
                {
                    // Each asset gets its own token source, and none of them is cancelled here.
                    CancellationTokenSource taskToken = new CancellationTokenSource();
                    // Pass null into distance and gpsCoords that were intended to calculate distance from and picked up different link types
                    await SelectLinkedAsset(selectedAsset, false, null, null, null, taskToken.Token);

                    // Looked up by ID so the steps below act on the entry held in LinkedAssets.
                    LinkedAssetViewModel foundLinkedAsset = LinkedAssets.FirstOrDefault(la => la.Asset._id == selectedAsset._id);
                    if (JobGpsLat != null && JobGpsLong != null)
                    {
                        var gpsLat = JobGpsLat.GetValueOrDefault();
                        var gpsLong = JobGpsLong.GetValueOrDefault();

                        // The lookup is limited to the allowed linked asset types and to the
                        // selected contract when there is one. The coordinate is built longitude
                        // first, as X then Y.
                        LocationFilter filter = new LocationFilter
                        {
                            AssetTypeIds = _allowedLinkedAssetTypes.ConvertAll(at => at._id).ToList(),
                            Location = new Coordinate(gpsLong, gpsLat),
                            LocationWithinRange = 100,
                            ContractIds = SelectedContract != null ? new List<int> {SelectedContract._id} : null,
                            Asset = selectedAsset,
                        };
                        LocationDetail locationDetail = await _locationService.GetLocationDetail(filter);
                        // Only ChainageFrom and Carriageway are overwritten from the location
                        // detail. ChainageTo keeps whatever SelectLinkedAsset set.
                        foundLinkedAsset.JobAsset.ChainageFrom = locationDetail.Chainage;
                        foundLinkedAsset.JobAsset.Carriageway = (int) locationDetail.Carriageway;
                    }

                    List<string> alertNotes = GetAlertNotesForLinkedAsset(foundLinkedAsset.Asset._id,
                        foundLinkedAsset.Asset.AlertNotes);
                    if (alertNotes.Any())
                    {
                        // The job's selected asset is the parent, so its notes are listed without
                        // the asset-type prefix.
                        var isParentAsset = foundLinkedAsset?.Asset._id == SelectedAsset.AssetID;
                        var alertNotesIntroAssetTypeAndName = isParentAsset ? string.Empty : $"{foundLinkedAsset.AssetTypeName} - ";
                        // Produces a block like "Type - Asset", a blank line, then each note
                        // indented by three spaces, with a blank line between notes.
                        allAlertNotes.Add($"{alertNotesIntroAssetTypeAndName}{foundLinkedAsset.Asset?.ToString()}\n\n   " +
                                          $"{string.Join("\n\n   ", alertNotes)}");
                    }
                }

                var message = string.Empty;
                if (allAlertNotes.Count > 0)
                {
                    message += string.Join("\n\n", allAlertNotes);
                }

                // Show alert notes to user
                if (!string.IsNullOrWhiteSpace(message))
                {
                    await _userDialogService.AlertAsync(message);
                }

                // Changed never goes back to false here. Picking only assets that were already
                // linked leaves the count, and so the flag, unchanged.
                Changed = Changed || (countBefore != LinkedAssets.Count);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to link assets {string.Join(", ", selectedAssetItems?.ConvertAll(a => a._id))} to job {Job?._id}", ex);

                _userDialogService.Alert("We weren't able to link those assets/resources.  Please report this issue using the support option from the menu.", "Unable to link");
            }
        }

        /// <summary>
        /// The card is shown when any one of its five sections has content. Each section's setter
        /// raises this property too.
        /// </summary>
        public bool ShowLinksCard => ShowPreviousSimilarJobs || ShowFromInspection || ShowJobInspections 
            || ShowLinkedJobs || ShowParentJob;

        /// <summary>
        /// Reads the IsNullOrEmpty extension on the string, so an empty value hides the section.
        /// </summary>
        public bool ShowPreviousSimilarJobs => !PreviousSimilarJobs.IsNullOrEmpty();
        public string PreviousSimilarJobs
        {
            get { return _previousSimilarJobs; }
            set
            {
                SetProperty(ref _previousSimilarJobs, value);
                RaisePropertyChanged(() => ShowPreviousSimilarJobs);
                RaisePropertyChanged(() => ShowLinksCard);
            }
        }

        public bool ShowFromInspection => !FromInspection.IsNullOrEmpty();
        public string FromInspection
        {
            get { return _fromInspection; }
            set
            {
                SetProperty(ref _fromInspection, value);
                RaisePropertyChanged(() => ShowFromInspection);
                RaisePropertyChanged(() => ShowLinksCard);
            }
        }

        public bool ShowJobInspections => !JobInspections.IsNullOrEmpty();
        public string JobInspections
        {
            get { return _jobInspections; }
            set
            {
                SetProperty(ref _jobInspections, value);
                RaisePropertyChanged(() => ShowJobInspections);
                RaisePropertyChanged(() => ShowLinksCard);
            }
        }

        public bool ShowLinkedJobs => !LinkedJobs.IsNullOrEmpty();
        /// <summary>
        /// Replacing the collection refreshes its Show flag, the card flag and the title. Only a
        /// whole replacement raises these notifications, not adding or removing jobs.
        /// </summary>
        public MvxObservableCollection<JobListItem> LinkedJobs
        {
            get { return _linkedJobs; }
            set
            {
                SetProperty(ref _linkedJobs, value);
                RaisePropertyChanged(() => ShowLinkedJobs);
                RaisePropertyChanged(() => ShowLinksCard);
                RaisePropertyChanged(() => LinkedJobTitle);
            }
        }
        /// <summary>
        /// Pluralises on the count, for example 1 gives "Parent to 1 Job" and 3 gives "Parent to 3
        /// Jobs".
        /// </summary>
        public string LinkedJobTitle => $"Parent to {LinkedJobs.Count} Job{(LinkedJobs.Count == 1 ? "" : "s")}";

        /// <summary>
        /// Unlike the other sections, a whitespace-only ParentJob also hides this section.
        /// </summary>
        public bool ShowParentJob => !string.IsNullOrWhiteSpace(ParentJob);
        public string ParentJobTitle => $"Parent Job";

        public string ParentJob
        {
            get { return _parentJob; }
            set
            {
                SetProperty(ref _parentJob, value);
                RaisePropertyChanged(() => ShowParentJob);
                RaisePropertyChanged(() => ShowLinksCard);
            }
        }

        public string ParentIntervention
        {
            get { return _parentIntervention; }
            set
            {
                SetProperty(ref _parentIntervention, value);
            }
        }

        /// <summary>
        /// Builds a draggable end-point marker that cannot be tapped. The point takes longitude as
        /// X and latitude as Y, and AssetTypeId falls back to 0 when AssetType is null.
        /// </summary>
        private AssetMapItemViewModel CreateLineEndPointForGPS(double latitude, double longitude, MapMarkerType markerType)
        {
            var mapItem = new AssetMapItemViewModel
            {
                LocationGeometry = new NetTopologySuite.Geometries.Point(longitude, latitude),
                AssetTypeId = AssetType?._id ?? 0,
                Draggable = true,
                MarkerType = markerType,
                TappableOnMap = false,
            };

            return mapItem;
        }

        /// <summary>
        /// Debounced lookup: each call cancels the previous call's TaskCancel, waits 500 ms and
        /// continues only if no newer call arrived. For example, edits 200 ms apart leave only the
        /// last one running. A start marker moves the job marker to the resolved coordinate, while
        /// other markers redraw the job line. Errors are logged and rethrown.
        /// </summary>
        private async Task UseChainageToDetermineLocation(int assetID, int chainage, MapMarkerType markerType)
        {
            try
            {
                // Without a selected asset there is no contract road to resolve the chainage
                // against, so the call does nothing.
                if (SelectedAsset == null)
                {
                    return;
                }

                _cancelLocationChangeAction?.Cancel();

                var thisChangeLocationCall = new TaskCancel();
                // Kept in a field so the next call can cancel this one.
                _cancelLocationChangeAction = thisChangeLocationCall;

                await Task.Delay(500);
                if (thisChangeLocationCall.Cancelled)
                {
                    return;
                }

                using (_userDialogService.LoadingWithCatch("Updating location"))
                {
                    Asset asset = await _assetService.Repository.FindAsync(a => a._id == assetID);

                    LocationFilter locationFilterCartesian = new LocationFilter
                    {
                        Asset = asset,
                        ContractIds = new List<int> { SelectedContract?._id ?? 0 },
                        ContractRoadIds = new List<int> { SelectedAsset?.ContractRoadID ?? 0 },
                        ChainageRanges = null,
                        Carriageway = SelectedCarriageway,
                        Location = null,
                        Chainage = chainage,
                    };

                    int jobMarkersCount = _jobLocations.Count;

                    var locationDetail = await _locationService.GetLocationDetail(locationFilterCartesian, snapToContractRoadChainageRange: true);

                    // Checked again after the slow lookup, because a newer edit may have arrived
                    // while it ran.
                    if (thisChangeLocationCall.Cancelled)
                    {
                        return;
                    }

                    if (locationDetail?.Coordinate != null)
                    {
                        if (markerType == MapMarkerType.Start)
                        {
                            // Coordinate Y is latitude and X is longitude, matching the order
                            // AddJobMarkerToMap takes.
                            await AddJobMarkerToMap(locationDetail.Coordinate.Y, locationDetail.Coordinate.X, false);
                        }
                        else
                        {
                            // The line needs both ends of the chainage and a selected asset, so
                            // without them only the classification step below runs.
                            if (ChainageFrom.HasValue && ChainageTo.HasValue && SelectedAsset != null)
                            {
                                // Need to re-draw line
                                await LoadJobLinesOnMap(false);
                            }
                        }
                    }

                    // Runs whenever the lookup finishes without being superseded, even when no
                    // coordinate was found.
                    await SetClassificationResponseAndDueDate(null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Failed {nameof(UseChainageToDetermineLocation)}, asset id {assetID}, chainage {chainage}, marker type {markerType}", ex, fullSyncService.LastUsedHost);
                throw ex;
            }
        }

        /// <summary>
        /// Builds map line items for each chainage range from the asset's stored location geometry.
        /// A null location result gives an empty list. Items cannot be tapped or dragged and share
        /// the given zIndex. Any failure to flip geometry leads to one alert after all ranges have
        /// been processed.
        /// </summary>
        private async Task<List<EditJobMapItemViewModel>> GetMapItemsForRanges(int assetID, List<ChainageRange> ranges, int zIndex = 0)
        {
            List<AssetLocationWithWkb> assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = assetID });

            List<EditJobMapItemViewModel> mapItems = new List<EditJobMapItemViewModel>();

            if (assetLocations == null)
            {
                return mapItems;
            }

            bool failed = false;
            // ToList so that it doesn't modify the original list
            foreach (ChainageRange range in ranges)
            {
                bool flippedAssetLocations = false;

                // Only the geometry recorded for the range's own carriageway is used at first.
                List<AssetLocationWithWkb> assetLocationsInDirection = assetLocations.Where(assetLocation => assetLocation.Carriageway == (int?) range.Carriageway).ToList();
                if (assetLocationsInDirection.Count == 0)
                {
                    // This may happen if an asset passed through different roads, each with their own road geometry data
                    // i.e. some chainages on the asset goes from A to B, and some from C to D
                    // In this case, the carriageway flippage needs to be done in the road geometry too

                    // Do the opposite
                    Carriageway oppositeDirection = range.Carriageway == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;
                    // When the range's direction has no geometry, the opposite direction's
                    // geometry is used instead. A null range carriageway makes the opposite
                    // direction Forward.
                    assetLocationsInDirection = assetLocations.Where(assetLocation => assetLocation.Carriageway == (int?) oppositeDirection).ToList();

                    // Flipping is tried only when the range has a carriageway. A null one uses the
                    // opposite geometry unflipped.
                    if (range.Carriageway != null)
                    {
                        Road road = await _roadRepository.FindAsync(road => road.AssetID == assetID);

                        // Fails when the asset has no road record or the flip reports false.
                        if (road == null || await _locationService.FlipAssetLocationDirections(assetLocationsInDirection, road._id, range.Carriageway.Value) == false)
                        {
                            failed = true;
                        }

                        // Set even when the flip failed, so the substring below is still requested
                        // with the "R" flag.
                        flippedAssetLocations = true;
                    }
                }
                
                // A missing minimum or maximum chainage is passed as 0.
                var outputGeometries = await _assetLocationService.GetSubstringsForChainage(assetLocationsInDirection, range.MinChainage.GetValueOrDefault(), range.MaxChainage.GetValueOrDefault(), flippedAssetLocations ? "R" : null);

                foreach (Geometry geometry in outputGeometries)
                {
                    var mapItem = new EditJobMapItemViewModel
                    {
                        TappableOnMap = false,
                        LocationGeometry = geometry,
                        Draggable = false,
                        Carriageway = range.Carriageway,
                        ZIndex = zIndex
                    };
                    mapItems.Add(mapItem);
                }
            }

            // The items built so far are still returned after the alert, and a single alert covers
            // every failed range.
            if (failed)
            {
                _userDialogService.Alert(
                    "Due to some unexpected data, the map could not be populated properly, please check the location details are accurate before continuing", null, null);
            }

            return mapItems;
        }
    }
}
