using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using MvvmCross;
using MvvmCross.ViewModels;
using DatabaseValue = NormeTix.DatabaseValue;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        private async Task LoadNearbyAssets(Point currentPoint)
        {
            await _logService.AddLog(LogLevel.Debug, LogScope, nameof(LoadNearbyAssets), LogKeyList);

            if (currentPoint == null)
            {
                await _logService.AddLog(LogLevel.Debug, LogScope, $"Leaving {nameof(LoadNearbyAssets)} as currentPoint is null", LogKeyList);
                return;
            }

            AssetFilter filter = new AssetFilter
            {
                SpatialFilter = new SpatialFilter(currentPoint, NearbyAssetsRange),
                LocationToFilterAndSortBy = currentPoint,
                AssetTypeIds = _currentLocationSelectedAssetType == null ? null : new List<int>
                {
                    _currentLocationSelectedAssetType._id
                },
                AssetTypeSpatialType = DatabaseValue.AssetTypeSpatialType.Linear,
                NotStages = new List<int> {3, 4, 1}
            };
            var nearbyAssets = await _assetLocationAssetService.GetAssetLocations(filter);
            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(LoadNearbyAssets)} GetAssetLocations, {nameof(_nearbyAssets)} to be set with {nearbyAssets?.Count.ToString() ?? "null"} assets. Filter join: {filter.Joins()}; where: {filter.Where()}; order by: {filter.OrderBy()}",LogKeyList);

            if (nearbyAssets != null)
            {
                lock (_nearbyAssetsLock)
                {
                    // Cancelling the running reorder under the same lock as the swap stops a
                    // reorder that started from the old list from overwriting the list loaded
                    // here.
                    _reorderNearbyAssetsCancel?.Cancel();
                    _nearbyAssets = nearbyAssets;
                }

                // The point is recorded only when the load returned a list, so a null result keeps
                // the previous reload point.
                _nearbyAssetsReloadedPoint = currentPoint;
            }
        }

        private async Task ReorderNearbyAssets(Point currentPoint)
        {
            bool acquired = false;

            try
            {
                CancellationTokenSource thisReorderNearbyAssetsCancel = new CancellationTokenSource();

                // This waits at most 500 ms. If another reorder still holds the semaphore, this
                // call returns without reordering, so a reorder request can be silently skipped.
                if (!await _reorderNearbyAssetsSemaphore.WaitAsync(500))
                    return;

                acquired = true;

                // The newest reorder cancels the previous token and takes its place. A later
                // reorder, or a reload, can then cancel this one.
                lock (_reorderNearbyAssetsLock)
                {
                    _reorderNearbyAssetsCancel?.Cancel();
                    _reorderNearbyAssetsCancel = thisReorderNearbyAssetsCancel;
                }

                // Cancellation is checked after every await because a reload or a newer reorder
                // may cancel this token while the method is suspended.
                if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                    return;

                await _logService.AddLog(LogLevel.Debug, LogScope, nameof(ReorderNearbyAssets), LogKeyList);

                if (currentPoint == null || _nearbyAssets == null)
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"Leaving {nameof(ReorderNearbyAssets)} as currentPoint is null ({currentPoint}) or _nearbyAssets is null {_nearbyAssets}", LogKeyList);
                    return;
                }

                AssetFilter filter = new AssetFilter {
                    LocationToFilterAndSortBy = currentPoint,
                    AssetIds = new List<int>(_nearbyAssets?.Select(asset => asset.AssetID) ?? new List<int>())
                };

                if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                    return;

                List<AssetLocationAsset> assetLocations = await _assetLocationAssetService.GetAssetLocations(filter);

                if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                    return;

                await _logService.AddLog(LogLevel.Debug, LogScope, $"Found {assetLocations?.Count.ToString() ?? "nothing"} in {nameof(ReorderNearbyAssets)}", LogKeyList);

                if (assetLocations != null)
                {
                    lock (_nearbyAssetsLock)
                    {
                        // This is checked again inside the lock because LoadNearbyAssets cancels
                        // under this same lock. A list it has just stored is therefore never
                        // replaced by this older result.
                        if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                            return;

                        _nearbyAssets = assetLocations;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, LogScope, $"Failed to reorder nearby assets @ {currentPoint.Coordinates}", ex, fullSyncService.LastUsedHost);
            }
            finally
            {
                // The semaphore is released only when WaitAsync succeeded, so a call that timed
                // out never releases a slot it did not take.
                if (acquired)
                    _reorderNearbyAssetsSemaphore.Release();
            }
        }

        /// <summary>
        /// This rebuilds the marker groups from the current nearby assets and assigns their
        /// conditional stylings. When loadedNeedsModel is set, it also loads child and inferred
        /// assets. For a project it then centres the map and picks the highlighted geometries.
        /// Last, it refreshes the tile bounds on the main thread.
        /// </summary>
        private async Task RefreshMarkers(TaskCancel outsideTaskCancel, bool ignoreBoundsCheck = false, bool resetBounds = false)
        {
            bool loadedNeedsModel = false;
            List<int> stagesNeedingModels = new List<int>();
            List<AssetLocationAsset> assetLocations;
            List<string> needsModelLocalIds = new List<string>();
            List<int> assetTypeIds = new List<int>();

            // Unless ignoreBoundsCheck is set, the refresh waits until either a refresh is
            // signalled or the outside task is cancelled.
            if (!ignoreBoundsCheck)
            {
                await _logService.AddLog(LogLevel.Debug, LogScope, $"Waiting signal for {nameof(RefreshMarkers)}; ignoreBoundsCheck {ignoreBoundsCheck}; display name: {CurrentMapItem.GetDisplayName()}", LogKeyList);

                var completeOnOutsideCancelled = Task.Run(outsideTaskCancel.CancelledAsyncSignal.WaitAsync);
                var completeOnAcquiredSignal = Task.Run(_refreshMarkersRequiredSignal.WaitAsync);
                var waitingTask = Task.WhenAny(completeOnOutsideCancelled, completeOnAcquiredSignal);

                await waitingTask;

                await _logService.AddLog(LogLevel.Debug, LogScope, $"Waiting signal done for {nameof(RefreshMarkers)} outside cancel is {(completeOnOutsideCancelled == waitingTask.Result ? "" : "NOT ")}the waiting task result", LogKeyList);

                // The signal is cleared after the wait, so several signals raised during one wait
                // produce a single refresh.
                _refreshMarkersRequiredSignal.Clear();
                await _logService.AddLog(LogLevel.Debug, LogScope, $"_refreshMarkersRequiredSignal.Clear", LogKeyList);
            }

            var sharedAssetTypePermissions = await _assetTypeService.LatestPermissions(LogKeyList);
            var currentLocationAssetTypes = sharedAssetTypePermissions.SpatialTypeFilteredAssetTypes(DatabaseValue.AssetTypeSpatialType.Linear).ToList();

            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} sharedAssetTypePermissions.SpatialTypeFilteredAssetTypes(DatabaseValue.AssetTypeSpatialType.Linear) returned {currentLocationAssetTypes.Count} asset types", LogKeyList);

            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} outsideTaskCancel.IsTaskCancelledAsync", LogKeyList);

            if (await outsideTaskCancel.IsTaskCancelledAsync())
            {
                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} outsideTaskCancel.IsTaskCancelledAsync", LogKeyList);
                return;
            }

            MvxNotifyPropertyChangedEventArgs changeEvent;
            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} acquiring lock to _assetMarkersListLock", LogKeyList);
            lock (_assetMarkersListLock)
            {
                // The change event is created here but fired only after AssetMarkersList has been
                // rebuilt below.
                changeEvent = NotifyPropertyChanged(() => AssetMarkersList);
            }

            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} released lock to _assetMarkersListLock", LogKeyList);

            lock (_lastMarkerRefreshAssetsLock)
            {
                // This keeps a reference, not a copy. The AddRange calls below grow this list, and
                // when _nearbyAssets was not null they grow that same list instance.
                _lastMarkersRefreshedAssets = _nearbyAssets ?? new List<AssetLocationAsset>();
            }

            foreach (var assetLocation in _lastMarkersRefreshedAssets)
            {
                await _logService.AddLog(LogLevel.Debug, LogScope,
                    $"Checking #{assetLocation.AssetID} #{assetLocation.AssetLocationID} {assetLocation.Name}");

                var assetType = currentLocationAssetTypes.FirstOrDefault(item=> item._id == assetLocation.AssetTypeID);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"- type {assetLocation.AssetTypeID} recognised? {assetType != null}");

                // Assets whose type is not among the permitted linear types are skipped. So are
                // assets in the completed, abandoned or scheduled-for-disposal stages. Skipped
                // assets get no full model reload.
                if (assetType == null || (
                        assetLocation.StageInt != Stage.ProposedNotToBeBuilt &&
                        (assetLocation.StageInt == Stage.ConstructionCompleted ||
                         assetLocation.StageInt == Stage.ConstructAbandoned ||
                         assetLocation.StageInt == Stage.ScheduledForDisposal))
                    )
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope,
                        $"- skipped as not in right stage or type not relevant");
                    continue;
                }

                // LocalId is the key of the reload query below, so assets without one cannot be
                // reloaded.
                if (string.IsNullOrEmpty(assetLocation.LocalId))
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"- skipped as local Id isn't set");
                    continue;
                }

                // Each asset type is kept once. The list scopes both the styling query and the
                // model reload.
                if (!assetTypeIds.Contains(assetLocation.AssetTypeID))
                {
                    assetTypeIds.Add(assetLocation.AssetTypeID);
                }

                await _logService.AddLog(LogLevel.Debug, LogScope, $"- added for loading");

                needsModelLocalIds.Add(assetLocation.LocalId);
            }

            List<AssetConditionalStyling> conditionalStylingsByAssets =
                await _assetTypeRepository.GetConditionalStylings(assetTypeIds);

            EnumerableForEachWithFinally(_lastMarkersRefreshedAssets, assetLocation =>
            {
                // A styling matches when the asset's stage lies inside its range, where a missing
                // bound is open. Sorting puts a missing minimum first (as -1) and a missing
                // maximum last (as 10000). Example: ranges [none..2], [1..3], [1..none] sort in
                // that order. Ties fall back to _order.
                var conditionalStylings = conditionalStylingsByAssets
                    .Where(item =>
                        item.AssetTypeID == assetLocation.AssetTypeID && (!item.StageMinInt.HasValue ||
                                                                          item.StageMinInt <= assetLocation.StageInt) &&
                        (!item.StageMaxInt.HasValue || item.StageMaxInt >= assetLocation.StageInt))
                    .OrderBy(item => item.StageMinInt ?? -1).ThenBy(item => item.StageMaxInt ?? 10000).ThenBy(item => item._order).ToList();

                assetLocation.SetMatchingConditionalStyling(conditionalStylings);
            },
            () => _logService.AddLog(LogLevel.Debug, LogScope, "_lastMarkersRefreshedAssets conditional stylings assigned", LogKeyList));

            using (IEnumerator<IGrouping<int, AssetLocationAsset>> enumerator = _lastMarkersRefreshedAssets.GroupBy(item => item.AssetTypeID).GetEnumerator())
            {
                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} aquiring lock to _assetMarkersListLock", LogKeyList);
                lock (_assetMarkersListLock)
                {
                    // A new list instance is assigned rather than clearing the old one.
                    AssetMarkersList = new List<AssetMarkerList>();

                    void processGrouping()
                    {
                        IGrouping<int, AssetLocationAsset> grouping = enumerator.Current;
                        AssetMarkerList markerList = new AssetMarkerList
                        {
                            Name = grouping.FirstOrDefault()?.Name ?? AssetTypes.Unknown
                        };

                        bool addedMatched = false;

                        EnumerableForEach(grouping, groupedAsset =>
                        {
                            // Stages collected here restrict the inferred-asset query further
                            // down.
                            if (groupedAsset.StageInt == Stage.UnconstructionRequested && groupedAsset.StageInt != Stage.PreConstructionWorksCompleted)
                            {
                                stagesNeedingModels.Add(groupedAsset.StageInt);
                            }

                            // Assets in these stages get no marker. They set loadedNeedsModel so
                            // that their child and inferred assets are loaded below.
                            if (groupedAsset.StageInt == Stage.PreConstructionWorksCompleted ||
                                groupedAsset.StageInt == Stage.UnconstructionRequested)
                            {
                                loadedNeedsModel = true;
                                return;
                            }

                            if (AssetMarkersList.Count == 0)
                            {
                                AssetMarkersList.Add(markerList);
                            }

                            // The check avoids adding the same asset twice to a marker list.
                            if (!markerList.Assets.Contains(groupedAsset))
                            {
                                markerList.Assets.Add(groupedAsset);
                            }

                            addedMatched = true;
                        });

                        if (addedMatched)
                        {
                            markerList.LoadAssetTypeIcons(Mvx.IoCProvider);
                        }
                    }
                    // Each asset type grouping is processed in turn while the enumerator can still
                    // advance.
                    EnumerableForEach(CreateAbortableEnumerable(() => enumerator.MoveNext(), processGrouping));

                    changeEvent.Fire();
                }

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} released lock to _assetMarkersListLock", LogKeyList);
            }

            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} RefreshingMap = false", LogKeyList);
            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} loaded; loadedNeedsModel {loadedNeedsModel.ToString()}, resetBounds {resetBounds.ToString()}, _lastMarkersRefreshedAssets count {_lastMarkersRefreshedAssets.Count.ToString()}", LogKeyList);

            // Full models are fetched by LocalId for the assets that passed the checks, and
            // appended to the snapshot.
            if (needsModelLocalIds.Count > 0)
            {
                AssetFilter filter = new AssetFilter { LocalIds = needsModelLocalIds, AssetTypeIds = assetTypeIds };
                List<AssetLocationAsset> locations = await _assetLocationAssetService.GetAssetLocations(filter);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} GetAssetLocations needsModelLocalIds {needsModelLocalIds.Count} and assetTypeIds {assetTypeIds.Count} returned {locations?.Count ?? 0} assets", LogKeyList);

                if (locations != null)
                {
                    lock (_lastMarkerRefreshAssetsLock)
                    {
                        _lastMarkersRefreshedAssets.AddRange(locations);
                    }

                    if (await outsideTaskCancel.IsTaskCancelledAsync())
                    {
                        await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} outsideTaskCancel.IsTaskCancelledAsync", LogKeyList);
                        return;
                    }
                }
            }

            if (loadedNeedsModel)
            {
                // Children are looked up for every asset collected so far, including the reloaded
                // models appended above.
                AssetFilter filter = new AssetFilter { ChildOf = _lastMarkersRefreshedAssets };
                List<AssetLocationAsset> assetLocationAssets = await _assetLocationAssetService.GetAssetLocations(filter);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} GetAssetLocations found {assetLocationAssets?.Count ?? 0} child assets", LogKeyList);

                if (assetLocationAssets != null)
                {
                    lock (_lastMarkerRefreshAssetsLock)
                    {
                        _lastMarkersRefreshedAssets.AddRange(assetLocationAssets);
                    }
                }

                // The inferred query uses the asset types of all collected assets, including the
                // children just added.
                filter = new AssetFilter
                {
                    InferredFromAssetTypeIds = _lastMarkersRefreshedAssets.Select(item=> item.AssetTypeID).Distinct().ToList(),
                    NeedsInferredFromReEval = true,
                    Stages = stagesNeedingModels
                };

                assetLocationAssets = await _assetLocationAssetService.GetAssetLocations(filter);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} GetAssetLocations found {assetLocationAssets?.Count ?? 0} inferred assets", LogKeyList);

                if (assetLocationAssets != null)
                {
                    lock (_lastMarkerRefreshAssetsLock)
                    {
                        _lastMarkersRefreshedAssets.AddRange(assetLocationAssets);
                    }

                    if (await outsideTaskCancel.IsTaskCancelledAsync())
                    {
                        await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} outsideTaskCancel.IsTaskCancelledAsync", LogKeyList);
                        return;
                    }
                }

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} loadedNeedsModel");

                IEnumerable<int> assetIds = _lastMarkersRefreshedAssets.Select(item => item.AssetID);
                List<AssetJoin> directJoins = await _assetLocationAssetService.AssetJoinRepository.GetJoinsForAssetIds(
                    assetIds, AssetJoinType.External, false, LogKeyList);
                List<AssetJoin> alteredJoins = await _assetLocationAssetService.AssetJoinRepository.GetJoinsForAssetIds(
                    assetIds, AssetJoinType.External, true, LogKeyList);

                // Altered joins are keyed by source asset and by the investigation condition
                // applied to them. Direct joins are matched against them using the same key.
                FilteredObservableCollection<AssetJoin, Tuple<int, bool?>> alteredDirectJoins =
                    new FilteredObservableCollection<AssetJoin, Tuple<int, bool?>>(alteredJoins,
                        alteredJoin => new Tuple<int, bool?>(alteredJoin.FromAssetID,
                            alteredJoin.TryGetAppliedAssetConditionID(GetInvestigationConditionID())),
                        direct => new Tuple<int, bool?>(direct.FromAssetID,
                            direct.TryGetAppliedAssetConditionID(GetInvestigationConditionID())), true);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} GetJoinsForAssetIds found {directJoins.Count} direct joins for {assetIds.Count()} assetIds, {alteredJoins.Count} altered joins", LogKeyList);

                IEnumerable<AssetJoinWithAsset> joinsWithAsset = directJoins.WithAssets(alteredDirectJoins);
                // After ConfigureAwait(false) the rest of the method may run off the original
                // context. The tile refresh at the end is therefore preceded by a hop to the main
                // thread.
                await _assetLocationAssetService.CalculateGeometryBoundsForInferred(_lastMarkersRefreshedAssets, joinsWithAsset, outsideTaskCancel)
                    .ConfigureAwait(false);

                assetLocations = _lastMarkersRefreshedAssets;
            }
            else
            {
                assetLocations = _lastMarkersRefreshedAssets;
            }


            // Centring and highlighting happen only for a project, and only when there are assets,
            // permitted types and current map bounds.
            if (assetLocations.Any() && CurrentMapBounds != null && currentLocationAssetTypes.Any() && CurrentMapItem is ProjectSummaryModel projectSummaryModel)
            {
                Point centroid =
                    _assetLocationAssetService.CalculateGeometryCentroid(assetLocations);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} CalculateGeometryCentroid; geometries {assetLocations.Count}; centerLocation {centroid?.Coordinates[0].ToString() ?? "null"}, {centroid?.Coordinates[1].ToString() ?? "null"}", LogKeyList);

                // When no centroid can be calculated, a fixed default position is used.
                ReportPosition centerLocation = centroid == null
                    ? new ReportPosition(new Position(-37.834366, 145.051913), ReportPosition.DefaultMapZoom)
                    : new ReportPosition(new Position(centroid.Coordinates[0].X, centroid.Coordinates[0].Y), ReportPosition.DefaultMapZoom);

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} ReferenceLocation {ReferenceLocation?.ToString()}");

                if (centerLocation != null)
                {
                    CurrentMapBounds.ReportPosition = centerLocation;
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} CurrentMapBounds.ReportPosition = {centerLocation}");
                    ReferenceLocation = centerLocation;
                }

                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} loop largeAssetLayer: assets count {assetLocations.Count}");
                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} CalculateGeometryMinMax");
                // Assets that are proposed-not-to-be-built or construction-completed are left out
                // of the min/max geometries.
                IEnumerable<Geometry> noConstructionProposedNotToBeBuilt =
                    _assetLocationAssetService.CalculateGeometryMinMax(
                        assetLocations.Where(a => a.StageInt != Stage.ProposedNotToBeBuilt && a.StageInt != Stage.ConstructionCompleted), false);
                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} CalculateGeometryMinMax complete");
                // Proposed-not-to-be-built assets are shown as a small disc around their combined
                // centroid. The buffer is 0.0001 in coordinate units, with 32 segments per quarter
                // circle.
                Geometry proposedSection = _assetLocationAssetService.CalculateGeometryCentroid(assetLocations.Where(a => a.StageInt == Stage.ProposedNotToBeBuilt))?.Buffer(0.0001, 32);

                List<Geometry> noConstructionProposedNotToBeBuiltCombined = new List<Geometry>();
                if (proposedSection != null)
                {
                    noConstructionProposedNotToBeBuiltCombined.Add(proposedSection);
                }
                noConstructionProposedNotToBeBuiltCombined.AddRange(noConstructionProposedNotToBeBuilt);

                if (noConstructionProposedNotToBeBuiltCombined.Any())
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} noConstructionProposedNotToBeBuiltCombined.Count {noConstructionProposedNotToBeBuiltCombined.Count}");
                    // If a comparison throws, the error is logged and 1 is returned so that the
                    // sort carries on.
                    noConstructionProposedNotToBeBuiltCombined.Sort((item1, item2) =>
                    {
                        try
                        {
                            Point centroid1 = item1.Centroid;
                            double lat1 = centroid1.Coordinates[0].Y, lon1 = centroid1.Coordinates[0].X;
                            Point centroid2 = item2.Centroid;
                            double lat2 = centroid2.Coordinates[0].Y, lon2 = centroid2.Coordinates[0].X;

                            return GetDistanceBetweenCoordinatesInKM(lat1, lon1, lat2, lon2).CompareTo(
                                   GetDistanceBetweenCoordinatesInKM(item1.Centroid.Coordinates[0].Y, item1.Centroid.Coordinates[0].X,
                                       ReferenceLocation?.Position.Latitude ?? 0,
                                       ReferenceLocation?.Position.Longitude ?? 0));
                        }
                        catch (Exception ex)
                        {
                            //a bug is being caused where centroid is null at the compare, and there is no way to rationalise this, just catch and log and do not sort
                            _logService.AddLog(LogLevel.Critical, LogScope, $"{nameof(RefreshMarkers)} Error sorting proj highlight asset geoms: {ex.ToString()}", LogKeyList);
                            return 1;
                        }
                    });
                    _mapProjectHighlightedGeoms.Clear();
                    // At most MapProjectHighlightedGeomsMaxItems geometries are kept, taken from
                    // the front of the sorted list.
                    _mapProjectHighlightedGeoms.AddRange(noConstructionProposedNotToBeBuiltCombined.Take(MapProjectHighlightedGeomsMaxItems));
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} _mapProjectHighlightedGeoms processed for count {_mapProjectHighlightedGeoms.Count}");
                }
                else
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} noConstructionProposedNotToBeBuiltCombined was empty");
                }
            }
            else
            {
                await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} {nameof(MapViewModel)} loop: assetLocations.Any() {assetLocations.Any().ToString()}; CurrentMapBounds != null {(CurrentMapBounds != null).ToString()}; has asset types; is project summary");
            }

            await _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} waiting for main thread to proceed", LogKeyList);

            // Execution returns to the main thread before the tile bounds are touched.
            await InvokeMain(() => _logService.AddLog(LogLevel.Debug, LogScope, $"{nameof(RefreshMarkers)} main thread proceeded", LogKeyList));

            if (CurrentMapBounds != null)
            {
                CurrentMapBounds.TileBounds.Refresh();

                if (resetBounds)
                {
                    // A reset happens only on request, and only after the refresh.
                    CurrentMapBounds.TileBounds.Reset();
                }
            }
        }
    }
}
