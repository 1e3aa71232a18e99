/*
 * Finds which linear inspection on the map the user is near, and builds the map's inspection items
 * from stored data. PopulateMap loads assets, asset types and roads and turns each inspection into
 * a map item. It stores those items in InspectionViewModelList and sets
 * _useChainageHistoryToDetermineDirection, and GetNearbyIncompleteLinearInspection later reads
 * both. The nearby search measures the distance from a position to each item's geometry. When
 * direction matters, it keeps a list of chainages per item in _chainageHistory, so an item only
 * matches while its successive readings do not decrease. A running inspection is preferred when
 * its distance is within a small margin of the closest one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static NormeTix.Constants;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.Repository;
using static NormeTix.DatabaseValue;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NormeTix.Extensions;
using NormeTix.Extras;
using MvvmCross.Plugin.Location;
using NetTopologySuite.Geometries;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        /// <summary>
        /// Returns the nearest item that is not completed, has a linear asset type, lies within
        /// range of location and passes the direction check. Returns null when location or
        /// InspectionViewModelList is null or when no item qualifies.
        /// </summary>
        public async Task<InspectionMapItemViewModel> GetNearbyIncompleteLinearInspection(MvxCoordinates location, int range)
        {
            if (location is null)
            {
                return null;
            }

            // Passed by value to each per-item check, which overwrites only its own copy, so it
            // stays at double.MaxValue here and does not narrow across items.
            var closestDistance = double.MaxValue;
            var point = new Point(new Coordinate(location.Longitude, location.Latitude));
            if (InspectionViewModelList == null)
            {
                return null;
            }

            // If several items are running, the first one in list order is taken.
            var runningMapItem = InspectionViewModelList.FirstOrDefault(mapItem => mapItem.InspectionStatus == InspectionStatus.Running);
            // When direction is not tracked, a running item with any location within range is
            // returned at once, without searching the other items.
            if (!_useChainageHistoryToDetermineDirection && runningMapItem != null) //the closest inspection might already be running, in which case we don't care about direction
            {
                var closestLocationDistance = double.MaxValue;
                // Distances to every location of the running item are computed together, null
                // distances are dropped and the smallest is kept; for example, [null, 30, 12]
                // gives 12.
                var closestDistanceForRunning =
                    (await Task.WhenAll((GetMapLocationsFromInspectionMapItemViewModel(runningMapItem)).Select(
                        mapLocation =>
                        {
                            return NetTopologySuiteUtility.GetDistanceToGeometry(point, mapLocation.Geometry, _cacheService,
                                mapLocation.UniqueID == null ? null : new CacheIdAndLinks { Identifier = mapLocation.UniqueID });
                        }))).Select((d, i) => new { Distance = d, Index = i }).Where(d => d.Distance.HasValue)
                    .OrderBy(d => d.Distance).FirstOrDefault()?.Distance;
                if (closestDistanceForRunning.HasValue)
                {
                    closestLocationDistance = closestDistanceForRunning.Value;
                }

                // If no distance was found, closestLocationDistance is still double.MaxValue, so
                // the running item is not returned here and the full search follows.
                if (closestLocationDistance < range)
                {
                    return runningMapItem;
                }
            }

            // Each item is checked on its own thread-pool task. Task.WhenAll keeps the order of
            // InspectionViewModelList, so an index into distances is an index into that list.
            // Completed, non-linear, out-of-range and wrong-direction items give null.
            var distances = await Task.WhenAll(InspectionViewModelList.Select(mapItem =>
                Task.Run(async () =>
                {
                    if (mapItem.InspectionStatus == InspectionStatus.Completed)
                    {
                        return null;
                    }

                    if (mapItem.AssetTypeSpatialType != DatabaseValue.AssetTypeSpatialType.Linear)
                    {
                        return null;
                    }

                    var mapLocations = GetMapLocationsFromInspectionMapItemViewModel(mapItem);
                    return await DetermineIfClosestInspectionAndCorrectDirection(closestDistance, point, mapItem, mapLocations, range);
                })
            ));

            // Keeps the smallest non-null distance together with its index; OrderBy is stable, so
            // a tie keeps the earlier item.
            var closestIndex = distances.Select((d, i) => new{Distance = d, Index = i})
                .Where(d => d.Distance.HasValue).OrderBy(d => d.Distance).FirstOrDefault();

            if (runningMapItem != null && closestIndex != null)
            {
                // If the running item itself gave null, diff is null and the comparison below is
                // false, so the closest item is used.
                var runningDistance = distances[InspectionViewModelList.IndexOf(runningMapItem)];
                var diff = runningDistance - closestIndex.Distance;
                const double wiggleRoom = 2;
                // The running item wins when it is less than 2 farther away than the closest. A
                // running item at 10.5 against a closest item at 9 gives 1.5, so the running item
                // is returned; at 12 it gives 3, so the closest item is returned.
                if (diff < wiggleRoom)
                {
                    return runningMapItem;
                }
            }

            if (closestIndex != null)
            {
                return InspectionViewModelList[closestIndex.Index];
            }

            return null;
        }

        /// <summary>
        /// A set LocationGeometry replaces the Locations list with a single MapLocation that has no
        /// UniqueID, so its distance is measured with no cache identifier. With neither value set,
        /// the list is empty and the item yields no distance.
        /// </summary>
        private static List<MapLocation> GetMapLocationsFromInspectionMapItemViewModel(InspectionMapItemViewModel mapItem)
        {
            var mapLocations = new List<MapLocation>();
            if (mapItem.LocationGeometry != null)
            {
                mapLocations.Add(new MapLocation {Geometry = mapItem.LocationGeometry});
            }
            else
            if (!mapItem.Locations.IsNullOrEmpty())
            {
                mapLocations.AddRange(mapItem.Locations);
            }

            return mapLocations;
        }

        /// <summary>
        /// Returns the distance to the item's nearest location when that location is within range,
        /// is a LineString and passes the direction check; otherwise returns null. As a side
        /// effect, it records a chainage for the item or clears the item's history.
        /// </summary>
        private async Task<double?> DetermineIfClosestInspectionAndCorrectDirection(double closestDistance, Point point, InspectionMapItemViewModel mapItem, List<MapLocation> mapLocations, int range)
        {
            if (mapLocations.IsNullOrEmpty())
            {
                return null;
            }

            var chainageHistoryKey = mapItem.MapUniqueId ?? "";
            MapLocation closestLocation = null;
            var closestIndex = 
                (await Task.WhenAll((mapLocations).Select(
                    mapLocation =>
                    {
                        // A cache identifier is passed only when the location has a UniqueID.
                        return NetTopologySuiteUtility.GetDistanceToGeometry(point, mapLocation.Geometry, _cacheService,
                            mapLocation.UniqueID == null ? null : new CacheIdAndLinks { Identifier = mapLocation.UniqueID });
                    }))).Select((d, i) => new { Distance = d, Index = i }).Where(d => d.Distance.HasValue)
                .OrderBy(d => d.Distance).FirstOrDefault();
            var distance = closestIndex?.Distance;
            if (distance.HasValue)
            {
                closestDistance = distance.Value;
                closestLocation = mapLocations[closestIndex.Index];
            }

            // When there is no measurable location or it is out of range, the history is removed,
            // so a later approach starts again with an empty history.
            if (closestLocation != null && closestDistance < range)
            {
                // A nearest location that is not a LineString gives null even within range,
                // because chainage can only be measured along a line.
                if (closestLocation.Geometry is LineString lineString)
                {
                    // Without direction tracking this is already true. With tracking, only the
                    // comparison below can set it, so an item's first reading, made with an empty
                    // history, never matches but is still recorded.
                    var correctDirection = !_useChainageHistoryToDetermineDirection;
                    if (!_chainageHistory.TryGetValue(chainageHistoryKey, out var chainageHistory))
                    {
                        chainageHistory = new List<int>();
                        _chainageHistory[chainageHistoryKey] = chainageHistory;
                    }

                    // The distance along the line string to the point, in metres; if it is null,
                    // nothing is recorded and correctDirection keeps its starting value.
                    var chainage = await _assetLocationService.GetMetresForPointOnLineString(lineString, point,
                        closestLocation.UniqueID == null ? null : new CacheIdAndLinks { Identifier = closestLocation.UniqueID });
                    if (chainage != null)
                    {
                        // For example, 40 along the line with ChainageFrom 1000 gives 1040; a null
                        // ChainageFrom adds 0.
                        chainage +=
                            closestLocation?
                                .ChainageFrom ?? 0; //Make it relative to the start of the road rather than the start of the carriageway
                        if (!chainageHistory.IsNullOrEmpty())
                        {
                            // The direction is right when chainage has not decreased since the
                            // last reading: 1040 after 1025 passes, and 1010 after 1025 fails. The
                            // reading is appended either way, so the next comparison uses it.
                            correctDirection |= chainageHistory.Last() <=
                                                chainage.Value;
                        }

                        chainageHistory.Add(chainage.Value);
                    }

                    if (correctDirection)
                    {
                        return closestDistance;
                    }
                }
            }
            else
            {
                _chainageHistory.TryRemove(chainageHistoryKey, out var history);
            }

            return null;
        }

        /// <summary>
        /// Builds one map item per inspection whose asset is found in assets, in input order, with
        /// ids, asset type details, UI status, name, carriageway and chainage-based locations.
        /// </summary>
        private async Task<List<InspectionMapItemViewModel>> ConvertToInspectionMapViewModels(List<InspectionWithStatus> inspections, List<AssetType> allAssetTypes, List<Asset> assets)
        {
            var mapViewModels = new List<InspectionMapItemViewModel>();
            foreach (var inspectionWithStatus in inspections)
            {
                var asset = assets.Find(a => a._id == inspectionWithStatus.Inspection.AssetID);
                // An inspection whose asset is missing is skipped, so the map still shows the
                // other inspections.
                if (asset == null)
                {
                    continue;
                }
                var assetType = allAssetTypes.Find(at => at._id == asset.AssetTypeID);
                var mapItem = new InspectionMapItemViewModel
                {

                    Inspection = inspectionWithStatus.Inspection,
                    MapId = inspectionWithStatus.Inspection._id,
                    InspectionID = inspectionWithStatus.Inspection._id,
                    InspectionUniqueID = inspectionWithStatus.Inspection.UniqueID,
                    AssetTypePrefix = assetType.Prefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType)assetType.SpatialType,
                    Locations = new List<MapLocation>(),
                    AssetTypeId = assetType._id,
                    TapActionAsync = async () =>
                    {
                        // Tapping the item passes the inspection's id and unique id to
                        // InspectionTapped.
                        InspectionTapped(inspectionWithStatus.Inspection._id, inspectionWithStatus.Inspection.UniqueID);
                    },
                    InspectionStatus = GetUIStatus(inspectionWithStatus.InspectionStatus)
                };
                // Code and Name are joined by a space only when both are present: "A1" and "North"
                // give "A1 North", and a null Code gives "North".
                mapItem.AssetName = asset.Code + (asset.Code != null && asset.Name != null ? " " : "") + asset.Name;
                var carriageway = inspectionWithStatus.Inspection.Carriageway;
                // A null carriageway stays null; otherwise it is cast to the nullable Carriageway
                // enum.
                mapItem.Carriageway = carriageway.HasValue
                    ? (NormeTix.DatabaseValue.Carriageway?)carriageway.Value
                    : null;
                mapItem.QuickInspectionParentID = inspectionWithStatus.Inspection.QuickInspectionParentID;
                mapItem.OtherDirectionInspectionID = inspectionWithStatus.Inspection.OtherDirectionInspectionID;
                mapItem.OtherDirectionInspectionUniqueID = inspectionWithStatus.Inspection.OtherDirectionInspectionUniqueID;
                mapItem.AssetId = asset?._id;
                mapItem.AssetUniqueId = asset?.UniqueID;
                
                mapItem.Locations.AddRange(await GetLocationsForChainages(inspectionWithStatus.Inspection));
                // Must follow the AddRange above, because colouring only touches locations already
                // in the list.
                SetColourAndStyleForInspectionLocations(mapItem);
                mapViewModels.Add(mapItem);
            }

            return mapViewModels;
        }

        /// <summary>
        /// Loads the data for the inspections, builds and shows the map items, and then loads road
        /// carriageways and job asset types. Cancellation is checked at the start and between
        /// stages; an early return leaves PopulationComplete unset. Any exception shows an alert
        /// and is logged as critical.
        /// </summary>
        public async Task PopulateMap(List<InspectionWithStatus> inspections, CancellationToken cancellationToken, bool disableLocationLoadingOverlay = false)
        {
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // The overlay is shown unless disabled and is disposed when the try block exits,
                // including on an early return or an exception.
                using var loading = !disableLocationLoadingOverlay ? _userDialogService.Loading("Loading locations...") : null;
                var roadIDs = inspections.Where(i => i.Inspection.RoadID != null).Select(i => (int)i.Inspection.RoadID).ToList();
                var assetIDs = inspections.Where(i => i.Inspection.AssetID != null).Select(i => (int)i.Inspection.AssetID).ToList();
                var assetTypes = await _assetTypeService.GetList(ContractId);
                var assets = await _assetRepository.WhereAsync(a => assetIDs.Contains(a._id));
                var roads = await _roadRepository.WhereAsync(a => roadIDs.Contains(a._id));

                // assets and assetTypes are passed in, so MatchInspectionsWithAssetTypes does not
                // load them again.
                var inspectionAssetTypes = await MatchInspectionsWithAssetTypes(inspections, i => i.Inspection.UniqueID, i => i.Inspection.AssetID.GetValueOrDefault(), assets, assetTypes);
                var mapViewModels = await ConvertToInspectionMapViewModels(inspections, assetTypes, assets);
                // Converting a second time gives the tracking list its own item objects, separate
                // from the displayed ones.
                var inspectionTrackingViewModels = await ConvertToInspectionMapViewModels(inspections, assetTypes, assets);
                InspectionViewModelList = mapViewModels;
                //These inspections are kept as they were first loaded and will not be updated when a user change the contract-filter selection.
                _inspectionTrackingViewModelList = inspectionTrackingViewModels;
                // The search in GetNearbyIncompleteLinearInspection reads this flag; it is set
                // only after the new list is stored.
                _useChainageHistoryToDetermineDirection = await HasDualCarriagewaysAndChainagesReversed(50);
                await LoadAssetsAndJobs(inspectionAssetTypes);
                await RaisePropertyChanged(() => ShowAddButton);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Items are added to the map under InspectionsMapKey only once the cancellation
                // check has passed.
                await MapViewModel.AddItemsForKey(InspectionsMapKey, InspectionViewModelList);
                foreach (var road in roads)
                {
                    // Keyed by road id, with the road's AssetID as the value, or 0 when it has
                    // none.
                    _assetIdsToRoadIds[road._id] = road.AssetID.GetValueOrDefault();
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                await LoadRoadCarriageways(roads.ToList().ConvertAll(r => r._id));
                await LoadJobAssetTypes();
                // Listeners run before PopulationComplete is set, and ShowAddButton is raised
                // again so bindings see the new state.
                PopulateMapFinished?.Invoke();
                PopulationComplete = true;
                await RaisePropertyChanged(() => ShowAddButton);
                // Not awaited, so PopulateMap finishes without waiting for the custom layers.
                MapViewModel.LoadCustomLayers().DoNotAwait();
            }
            catch (Exception ex)
            {
                await _userDialogService.AlertAsync("We were unable to show your locations on the map, please reopen/restart the inspection or use the list view.","Something went wrong");
                // The sync service is resolved only to include its LastUsedHost in the log entry.
                var _fullSyncService = MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionTabViewModel),
                    "Failed to populate inspection map for new inspections.", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Maps each inspection's unique id to the asset type of its asset, or to null when the
        /// asset or type is not found. Assets and asset types are queried only when passed as null,
        /// and the type query is limited to the types of the assets found.
        /// </summary>
        private async Task<Dictionary<string, AssetType>> MatchInspectionsWithAssetTypes<TInspection>(List<TInspection> inspections,
            Func<TInspection, string> getInspectionUniqueId,
            Func<TInspection, int> getAssetId, List<Asset> assets, List<AssetType> assetTypes)
        {
            var assetIds = inspections.Select(i => getAssetId.Invoke(i)).ToList();
            assets ??= await _assetRepository.WhereAsync(a => assetIds.Contains(a._id));
            var assetTypeIds = assets.Select(a => a.AssetTypeID).ToList();
            assetTypes ??= await _assetTypeService.Repository.WhereAsync(at => assetTypeIds.Contains(at._id));
            var dict = new Dictionary<string, AssetType>();
            // For each inspection, the asset is found by id and then the type by the asset's
            // AssetTypeID, both by linear scans.
            dict.AddRange(inspections.Select(i => new KeyValuePair<string, AssetType>(getInspectionUniqueId.Invoke(i),
                assetTypes.FirstOrDefault(at =>
                    at._id == assets.FirstOrDefault(a => a._id == getAssetId.Invoke(i))?.AssetTypeID))));
            return dict;
        }

        /// <summary>
        /// Copies StatusColour onto every location of the item; nothing changes when the item, its
        /// locations or its colour is null.
        /// </summary>
        private void SetColourAndStyleForInspectionLocations(InspectionMapItemViewModel mapItem, InspectionStatus? inspectionStatus = null)
        {
            if (mapItem?.Locations == null || mapItem?.StatusColour == null)
            {
                return;
            }
            mapItem.Locations.ForEach(location =>
            {
                location.Colour = mapItem.StatusColour;
            });
        }

        private async Task LoadRoadCarriageways(List<int> roadIds)
        {
            // The collection is cleared before reloading, so it holds only the active carriageways
            // of the current roads.
            _roadCarriagewaysForInspectionAssets.Clear();
            _roadCarriagewaysForInspectionAssets.AddRange(await _roadCarriagewayRepository.WhereAsync(rc => roadIds.Contains(rc.RoadID) && rc.Status == (int)Status.Active));
        }
    }
}
