/*
 * Keeps the map's list of nearby assets current for the device location. LoadNearbyAssets queries
 * a fresh set of assets within NearbyAssetsRange of a point and records where that query was made.
 * ReorderNearbyAssets fetches the already loaded assets again, sorted for a newer point, without
 * running a new range search. Both write _nearbyAssets under _nearbyAssetsLock, and a reload
 * cancels any reorder still running, so a reorder started on the old list cannot overwrite the new
 * one.
 */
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
using Point = NetTopologySuite.Geometries.Point;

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

            // Searches within NearbyAssetsRange of the point and sorts by distance from it. Only
            // linear asset types are included, and assets in the listed stages are left out. When
            // an asset type has been chosen, only that type is returned.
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
                    // A reorder that is still running checks its token under this same lock before
                    // writing, so cancelling it here stops it from replacing the list that was
                    // just loaded.
                    _reorderNearbyAssetsCancel?.Cancel();
                    _nearbyAssets = nearbyAssets;
                }

                // Set only after a successful query, so a null result leaves the previous reload
                // point in place.
                _nearbyAssetsReloadedPoint = currentPoint;
            }
        }

        private async Task ReorderNearbyAssets(Point currentPoint)
        {
            // Tracks whether the wait succeeded, so the finally block releases the semaphore only
            // when this call holds it.
            bool acquired = false;

            try
            {
                CancellationTokenSource thisReorderNearbyAssetsCancel = new CancellationTokenSource();

                // Only one reorder runs at a time. If the running one holds the semaphore for more
                // than 500 ms, this call returns without doing anything.
                if (!await _reorderNearbyAssetsSemaphore.WaitAsync(500))
                    return;

                acquired = true;

                // Installs this call's token as the current one and cancels any earlier token, so
                // only the newest reorder can write its result.
                lock (_reorderNearbyAssetsLock)
                {
                    _reorderNearbyAssetsCancel?.Cancel();
                    _reorderNearbyAssetsCancel = thisReorderNearbyAssetsCancel;
                }

                // A reload can cancel this token as soon as it is installed.
                if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                    return;

                await _logService.AddLog(LogLevel.Debug, LogScope, nameof(ReorderNearbyAssets), LogKeyList);

                if (currentPoint == null || _nearbyAssets == null)
                {
                    await _logService.AddLog(LogLevel.Debug, LogScope, $"Leaving {nameof(ReorderNearbyAssets)} as currentPoint is null ({currentPoint}) or _nearbyAssets is null {_nearbyAssets}", LogKeyList);
                    return;
                }

                // Uses no spatial filter. It returns the same asset IDs as before, now sorted for
                // the new point.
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
                        // Checked under the lock that LoadNearbyAssets uses when it cancels and
                        // replaces the list, so a cancelled reorder never writes.
                        if (thisReorderNearbyAssetsCancel.IsCancellationRequested)
                            return;

                        _nearbyAssets = assetLocations;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // The host that the sync service last used is added to the critical log.
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, LogScope, $"Failed to reorder nearby assets @ {currentPoint.Coordinates}", ex, fullSyncService.LastUsedHost);
            }
            finally
            {
                if (acquired)
                    _reorderNearbyAssetsSemaphore.Release();
            }
        }
    }
}
