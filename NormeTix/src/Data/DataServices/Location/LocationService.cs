/*
 * Resolves an asset and one of its located segments into a LocationDetail holding a coordinate,
 * chainage, carriageway and distance, and turns chainage ranges into map items. GetLocationDetail
 * takes the asset from the filter or from a search, can add contract-road chainage ranges for the
 * asset's road, and loads the asset locations allowed by the carriageway, chainage and ranges. If
 * nothing is found, it can retry on the opposite carriageway, then fills the result according to
 * the asset type's spatial type. GetLocationDetail writes back to the LocationFilter it is given
 * by changing Chainage and Carriageway, so callers should not reuse a filter and expect the same
 * values. GetClosestChainageRangeForOtherDirection calls GetLocationDetail at the ends of a run of
 * map items, and GetMapItemsForRanges mirrors opposite-carriageway locations through
 * FlipAssetLocationDirections when a range has none of its own.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels;
using MvvmCross;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.Data.DataServices.Location
{
    /// <summary>
    /// Most collaborators are injected, but GetMapItemsForRanges and the failure path of
    /// FlipAssetLocationDirections resolve further services from the MvvmCross container when they
    /// run.
    /// </summary>
    public class LocationService : ILocationService
    {
        private readonly IAssetService _assetService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly ICacheService _cacheService;
        private readonly IReadableRepositoryAsync<ContractRoad> _contractRoadRepository;
        private readonly ILogService _logService;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        private readonly IPointService _pointService;
        private readonly IPointAndChainageService _pointAndChainageService;

        public LocationService(IAssetService assetService, IAssetLocationService assetLocationService, IReadableRepositoryAsync<AssetType> assetTypeRepository, ICacheService cacheService, IReadableRepositoryAsync<ContractRoad> contractRoadRepository, ILogService logService, IReadableRepositoryAsync<Road> roadRepository, IPointService pointService, IPointAndChainageService pointAndChainageService)
        {
            _assetService = assetService;
            _assetLocationService = assetLocationService;
            _assetTypeRepository = assetTypeRepository;
            _cacheService = cacheService;
            _contractRoadRepository = contractRoadRepository;
            _logService = logService;
            _roadRepository = roadRepository;
            _pointService = pointService;
            _pointAndChainageService = pointAndChainageService;
        }

        /// <summary>
        /// Returns null when no asset is found and also when any step throws, so a caller cannot
        /// tell a failure from a miss. preloadedPoints and nearbyPoint are only passed through to
        /// the chainage and point lookups for linear assets. snapToContractRoadChainageRange loads
        /// the road and its contract-road ranges. allowCheckOtherDirection enables the
        /// opposite-carriageway retry. The filter's Chainage and Carriageway can be overwritten
        /// along the way.
        /// </summary>
        public async Task<LocationDetail> GetLocationDetail(LocationFilter filter, List<NormeTix.Models.Point> preloadedPoints = null, NormeTix.Models.Point nearbyPoint = null, bool snapToContractRoadChainageRange = false, bool allowCheckOtherDirection = false)
        {
            try
            {
                // A null location makes every later step that needs a point skip it: the spatial
                // asset search, the ordering of asset locations, the chainage derived from a
                // point, and the distance.
                var locationPoint = filter.Location == null ? null : new Point(filter.Location);
                // An asset supplied on the filter is used as it is, and the search in GetAsset
                // runs only when none is given.
                var asset = filter.Asset ?? await GetAsset(filter, locationPoint);

                if (asset != null)
                {
                    var chainageRanges = new List<ChainageRange>();
                    Road road = null;

                    // The road is loaded only in this branch. Without snapping, result.Road stays
                    // null, which later turns off the preloaded-point lookups and the conversion
                    // back to the selected carriageway in FillLinearAssetResult.
                    if (snapToContractRoadChainageRange)
                    {
                        // The road is found by the asset's id and cached under "A" followed by
                        // that id. The link entry ties the cached road to its Road id and
                        // UniqueID.
                        road = await _cacheService.GetByCustomKeyAsync(
                            $"A{asset._id}",
                            () => _roadRepository.FindAsync(r => r.AssetID == asset._id),
                            new List<CacheLinkByAction<Road>> { 
                            new CacheLinkByAction<Road>{
                                LinkType = typeof(Road),
                                GetLinkId = r => r._id,
                                GetLinkUniqueId = r => r.UniqueID
                            }
                        });
                        if (road != null)
                        {
                            // This stays null when the filter names no contract roads, so no
                            // contract-road ranges are added and only the filter's own ranges
                            // apply.
                            List<ContractRoad> contractRoads = null; 
                            
                            if (!filter.ContractRoadIds.IsNullOrEmpty())
                            {
                                var allCachedContractRoads = _cacheService.GetAllCached<ContractRoad>();
                                // The cache is used only when every requested id is among the
                                // cached contract roads. Otherwise the repository is queried. Like
                                // the repository query, this cache path filters by road.
                                if (filter.ContractRoadIds.All(id => allCachedContractRoads.Any(cr => cr._id == id)))
                                {
                                    contractRoads = allCachedContractRoads.Where(cr => filter.ContractRoadIds.Contains(cr._id) && cr.RoadID == road._id).ToList();
                                }
                                else
                                {
                                    contractRoads = await _contractRoadRepository.WhereAsync(cr => filter.ContractRoadIds.Contains(cr._id) && cr.RoadID == road._id);
                                    // Contract roads fetched here are cached one by one by id,
                                    // which lets a later call with the same ids take the cached
                                    // path.
                                    contractRoads.ForEach(cr => _cacheService.CacheForId(cr._id, cr));
                                }
                            }

                            if (contractRoads != null)
                            {
                                foreach (var contractRoad in contractRoads)
                                {
                                    // Passing the contract road's id makes
                                    // FillChainageRangesFromContractRoad re-read that exact row
                                    // instead of searching by road and contract.
                                    await FillChainageRangesFromContractRoad(chainageRanges, contractRoad._id, contractRoad.ContractID, contractRoad.RoadID);
                                }
                            }
                        }
                    }

                    var result = new LocationDetail
                    {
                        Asset = asset,
                        Road = road
                    };

                    // Ranges supplied by the caller are appended after the contract-road ranges.
                    // The combined list limits which asset locations are kept.
                    if (!filter.ChainageRanges.IsNullOrEmpty())
                    {
                        chainageRanges.AddRange(filter.ChainageRanges);
                    }

                    // This captures the carriageway before the opposite-direction retry can
                    // overwrite filter.Carriageway. FillLinearAssetResult can then convert the
                    // chainage back to the carriageway the caller asked for.
                    var selectedCarriageway = filter.Carriageway;

                    // The point goes to the asset location query as OrderByRelativeTo, which
                    // controls the order of the results and therefore which location ends up
                    // first.
                    var relativeTo = locationPoint;
                    var assetLocations = await GetAssetLocationsAndAdjustFilterChainage(asset, filter, chainageRanges, road, relativeTo);

                    // The retry runs only when the caller allows it, nothing was found, and a
                    // carriageway was given, since the other direction is defined only relative to
                    // a known carriageway.
                    if (allowCheckOtherDirection && assetLocations.IsNullOrEmpty() && filter.Carriageway != null)
                    {
                        var originalCarriageway = filter.Carriageway.Value;
                        // This flipped carriageway is used only in the branch without a chainage.
                        // The branch with a chainage gets its own flipped carriageway from
                        // GetAssetLocationsForOtherDirection.
                        var carriageway = filter.Carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                        if (filter.Chainage != null)
                        {
                            var singleChainage = filter.Chainage.Value;
                            // A single chainage does not carry over between carriageways, so it is
                            // translated for the opposite carriageway and searched there without
                            // any chainage ranges.
                            var assetLocationsForOtherDirection = await GetAssetLocationsForOtherDirection(asset._id, road, originalCarriageway, singleChainage, relativeTo);
                            if (assetLocationsForOtherDirection != null && !assetLocationsForOtherDirection.AssetLocations.IsNullOrEmpty())
                            {
                                assetLocations = assetLocationsForOtherDirection.AssetLocations;
                                // On success, the filter is rewritten to the opposite carriageway
                                // and the translated chainage, and FillLinearAssetResult then
                                // works from these values.
                                filter.Carriageway = assetLocationsForOtherDirection.Carriageway;
                                filter.Chainage = assetLocationsForOtherDirection.Chainage;
                            }

                        }
                        else
                        {
                            // The same chainage ranges are reused. GetAssetLocations keeps only
                            // locations whose carriageway matches a range's carriageway, so with a
                            // non-empty list this finds something only if the list holds ranges
                            // for the flipped carriageway.
                            assetLocations = await GetAssetLocations(asset._id, carriageway, null, chainageRanges, relativeTo);
                            if (!assetLocations.IsNullOrEmpty())
                            {
                                filter.Carriageway = carriageway;
                            }

                        }
                    }

                    if (!assetLocations.IsNullOrEmpty())
                    {
                        // Only the first location in the returned order is used for the result,
                        // and any others are ignored.
                        var assetLocation = assetLocations[0];

                        result.AssetLocation = assetLocation;

                        // If the asset type is missing or has no spatial type, the result keeps
                        // only Asset, Road and AssetLocation, with no coordinate or chainage.
                        AssetType assetType = await _assetTypeRepository.FindAsync(asset.AssetTypeID);
                        if (assetType?.SpatialType != null)
                        {
                            // Spatial types not listed here fall through and also leave the
                            // coordinate unset.
                            switch ((DatabaseValue.AssetTypeSpatialType)assetType.SpatialType)
                            {
                                case DatabaseValue.AssetTypeSpatialType.Linear:
                                    await FillLinearAssetResult(filter, result, chainageRanges, snapToContractRoadChainageRange, nearbyPoint, relativeTo, preloadedPoints, road, selectedCarriageway);
                                    break;
                                case DatabaseValue.AssetTypeSpatialType.Point:
                                    FillPointAssetResult(assetLocations[0], result);
                                    break;
                                case DatabaseValue.AssetTypeSpatialType.Polygon:
                                    FillPolygonAssetResult(assetLocations[0], result);
                                    break;
                                case DatabaseValue.AssetTypeSpatialType.MultiLineString:
                                    FillMultiLineStringResult(assetLocations[0], result);
                                    break;
                            }
                        }
                    }

                    return result;
                }

                return null;
            }
            catch (Exception ex)
            {
                // The log records the filter values in effect at the time of failure, which may
                // already have been rewritten. A count of -1 means ChainageRanges was null. The
                // exception is swallowed here.
                await _logService.AddLog(LogLevel.Critical, "LocationService",
                    $"{nameof(GetLocationDetail)} failed. Filter carriageway {filter?.Carriageway}, filter chainage {filter?.Chainage}, filter chainage ranges {filter?.ChainageRanges?.Count ?? -1}. Snap to {snapToContractRoadChainageRange}. Nearby point {nearbyPoint}. Allow check other direction {allowCheckOtherDirection}", ex);
                return null;
            }
        }

        /// <summary>
        /// The first query asks for locations at the exact chainage. If none are found, and the
        /// chainage, carriageway and road are all known, it loads every location on the carriageway
        /// within the ranges and snaps filter.Chainage to the nearest location edge. Example:
        /// locations 0–100 and 150–300 with chainage 120 give distances 30 to the next and 20 to
        /// the current, so the chainage snaps to 100. A chainage of 140 snaps to 150, and 350 snaps
        /// to 300 via the last location. A chainage before the first location's start matches
        /// nothing, and the empty list is returned.
        /// </summary>
        private async Task<List<AssetLocationWithWkb>> GetAssetLocationsAndAdjustFilterChainage(IAssetCore asset, LocationFilter filter, List<ChainageRange> chainageRanges, Road road, Point locationPoint)
        {
            var assetLocations = await GetAssetLocations(asset._id, filter.Carriageway, filter.Chainage, chainageRanges, locationPoint);
            if (assetLocations.Count == 0 && filter.Chainage != null &&
                filter.Carriageway != null && road != null)
            {
                var locations = await GetAssetLocations(asset._id, filter.Carriageway, null, chainageRanges, locationPoint);
                AssetLocationWithWkb closest = null;
                // The walk compares each location with the next one in list order, so it relies on
                // that order. filter.Chainage is updated inside the loop, so later iterations
                // compare against the snapped value.
                for (var i = 0; i < locations.Count; i++)
                {
                    var location = locations[i];
                    if (locations.Count > i + 1)
                    {
                        var nextLocation = locations[i + 1];
                        if (location.ChainageTo <= filter.Chainage && nextLocation.ChainageFrom >= filter.Chainage)
                        {
                            var calculateToNext = nextLocation.ChainageFrom - filter.Chainage;
                            var calculateToCurrent = filter.Chainage - location.ChainageTo;
                            // A tie goes to the current location's end because the comparison is
                            // strict.
                            closest = calculateToNext <
                                      calculateToCurrent
                                ? nextLocation
                                : location;
                            filter.Chainage =
                                calculateToNext <
                                calculateToCurrent
                                    ? nextLocation.ChainageFrom
                                    : location.ChainageTo;
                        }
                    }
                    else if (location.ChainageTo <= filter.Chainage)
                    {
                        closest = location;
                        filter.Chainage = location.ChainageTo;
                    }
                }

                if (closest != null)
                {
                    assetLocations = new List<AssetLocationWithWkb> { closest };
                }
            }

            return assetLocations;
        }

        /// <summary>
        /// Mirrors asset locations in place onto the given carriageway. It reverses the list order,
        /// maps each chainage c to end − c + start using the road's start and end chainages for
        /// that carriageway, and reverses each line's geometry. Example: with start 0 and end 1000,
        /// a segment 100–300 becomes 700–900. It returns false when the road's end points or their
        /// chainages for the carriageway are missing. The list has already been reversed by then,
        /// and any exception is logged and also gives false.
        /// </summary>
        public async Task<bool> FlipAssetLocationDirections(List<AssetLocationWithWkb> assetLocations, int roadID, DatabaseValue.Carriageway carriageway)
        {
            try
            {
                // The list is reversed first so that, after mirroring, its order still follows
                // increasing chainage along the new carriageway.
                assetLocations.Reverse();

                var startPoint = await _pointService.GetStartPoint(roadID, carriageway);
                var endPoint = await _pointService.GetEndPoint(roadID, carriageway);
                if (startPoint == null || endPoint == null)
                    return false;

                var startChainage = (carriageway == DatabaseValue.Carriageway.Forward) ? startPoint.Forward : startPoint.Reverse;
                var endChainage = (carriageway == DatabaseValue.Carriageway.Forward) ? endPoint.Forward : endPoint.Reverse;

                if (!startChainage.HasValue || !endChainage.HasValue)
                    return false;

                var reader = new WKBReader();
                var writer = new WKBWriter();
                foreach (var assetLocation in assetLocations)
                {
                    var newChainageTo = endChainage - assetLocation.ChainageTo + startChainage;
                    var newChainageFrom = endChainage - assetLocation.ChainageFrom + startChainage;
                    // From and To are swapped because mirroring reverses the order, which keeps
                    // ChainageFrom below ChainageTo.
                    assetLocation.ChainageTo = newChainageFrom; //reversed!
                    assetLocation.ChainageFrom = newChainageTo; //reversed!
                    assetLocation.Carriageway = (int)carriageway; //switched!
                    // The parsed LineString is cached under the asset location's id, with a link
                    // to its id and UniqueID, and parsing runs off the calling thread. WKB that is
                    // not a LineString gives null, and that location's WKB is left as it was.
                    var lineString = await _cacheService.GetByCustomKeyAsync(assetLocation._id.ToString(), () => Task.Run(() => reader.Read(assetLocation.LocationWkb) as LineString), new List<CacheLink>
                    {
                        new CacheLink
                        {
                            LinkType = typeof(AssetLocationWithWkb),
                            LinkId = assetLocation._id,
                            LinkUniqueId = assetLocation.UniqueID
                        }
                    });
                    // Reversing the point order makes the line run in the direction of the new
                    // carriageway, and the reversed line is written back as WKB.
                    var geometry = await Task.Run(() => lineString?.Reverse());
                    if (lineString != null)
                    {
                        assetLocation.LocationWkb = writer.Write(geometry);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The sync service is resolved only here so that its last used host can be
                // attached to the server and local log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(LogLevel.Critical, "LocationService", $"{nameof(FlipAssetLocationDirections)} failed for road {roadID}, carriageway {carriageway}, no. of asset locations {assetLocations.Count}", ex, fullSyncService.LastUsedHost);
                return false;
            }
        }

        /// <summary>
        /// Builds an asset search from the location filter, taking the first match or null when
        /// nothing matches. With a location, the search is limited to LocationWithinRange around
        /// the point, and the point is also passed for sorting. Distinct is set to false.
        /// </summary>
        private async Task<AssetCore> GetAsset(LocationFilter filter, Point locationPoint)
        {
            var assetFilter = new AssetFilter
            {
                AssetTypeIds = filter.AssetTypeIds,
                AssetIds = filter.AssetIds,
                CouncilId = filter.CouncilId,
                ContractIds = filter.ContractIds,
                Distinct = false,
                NotAssetIds = filter.NotAssetIds,
                NotStages = filter.NotStages
            };

            if (filter.Location != null)
            {
                assetFilter.SpatialFilter = new SpatialFilter(locationPoint, filter.LocationWithinRange);
                assetFilter.LocationToFilterAndSortBy = new Point(filter.Location);
            }

            var assets = await _assetService.GetAssetCores(assetFilter, filter.AllowArchived);
            if (assets == null || assets.Count == 0)
            {
                return null;
            }

            return assets[0];
        }

        /// <summary>
        /// Adds up to two ranges for each matching contract road, one for each carriageway, and
        /// only when at least one bound is set for that carriageway. With an id, exactly that
        /// contract road is read. Otherwise, the active contract roads for the road and contract
        /// are read.
        /// </summary>
        private async Task FillChainageRangesFromContractRoad(List<ChainageRange> chainageRanges, int? contractRoadId, int? contractId, int roadId)
        {
            List<ContractRoad> contractRoads;
            if (contractRoadId != null)
            {
                contractRoads = await _contractRoadRepository.WhereAsync(cr => cr._id == contractRoadId);
            }
            else
            {
                contractRoads = await _contractRoadRepository.WhereAsync(cr =>
                    cr.RoadID == roadId &&
                    cr.ContractID == contractId &&
                    cr.Status == (int)DatabaseValue.Status.Active);
            }

            foreach (var contractRoad in contractRoads)
            {
                if (contractRoad.ChainageFromForward != null || contractRoad.ChainageToForward != null)
                {
                    chainageRanges.Add(
                        new ChainageRange
                        {
                            Carriageway = DatabaseValue.Carriageway.Forward,
                            MinChainage = contractRoad.ChainageFromForward,
                            MaxChainage = contractRoad.ChainageToForward
                        });
                }

                if (contractRoad.ChainageFromReverse != null || contractRoad.ChainageToReverse != null)
                {
                    // The reverse bounds are swapped, with ChainageToReverse as the minimum and
                    // ChainageFromReverse as the maximum. Example: FromReverse 800 and ToReverse
                    // 200 give the range 200–800.
                    chainageRanges.Add(
                        new ChainageRange
                        {
                            Carriageway = DatabaseValue.Carriageway.Reverse,
                            MinChainage = contractRoad.ChainageToReverse,
                            MaxChainage = contractRoad.ChainageFromReverse
                        });
                }
            }
        }

        /// <summary>
        /// Queries the asset location service, then filters the results in memory when ranges are
        /// given. A location is kept if its carriageway equals a range's carriageway and it
        /// strictly overlaps that range. Example: a location at 100–200 against a range at 200–300
        /// fails because 200 &lt; 200 is false, so touching ends do not count. A range with a null
        /// bound never matches here, because comparisons with a null int? are false. The service
        /// order is kept, and a null or empty range list returns the service result unchanged.
        /// </summary>
        private async Task<List<AssetLocationWithWkb>> GetAssetLocations(int assetId, DatabaseValue.Carriageway? carriageway, int? chainage, List<ChainageRange> chainageRanges, Geometry relativeTo)
        {
            var assetLocationFilter = new AssetLocationFilter
            {
                AssetID = assetId,
                Carriageway = carriageway,
                Chainage = chainage,
                ChainageRanges = chainageRanges,
                OrderByRelativeTo = relativeTo
            };

            var assetLocations = await _assetLocationService.GetAssetLocations(assetLocationFilter);
                
            if (!chainageRanges.IsNullOrEmpty())
            {
                var assetLocationsToInclude = new List<AssetLocationWithWkb>();
                foreach (var assetLocation in assetLocations)
                {
                    foreach (var range in chainageRanges)
                    {
                        if (assetLocation.Carriageway == (int?)range.Carriageway
                            && assetLocation.ChainageFrom < range.MaxChainage
                            && range.MinChainage < assetLocation.ChainageTo)
                        {
                            // Matching is checked by id, so a location that overlaps several
                            // ranges is added only once.
                            if (!assetLocationsToInclude.ConvertAll(al => al._id).Contains(assetLocation._id))
                            {
                                assetLocationsToInclude.Add(assetLocation);
                            }
                        }
                    }
                }

                return assetLocationsToInclude;

            }
            else
            {
                return assetLocations;
            }
        }

        /// <summary>
        /// Carries the carriageway and translated chainage back to GetLocationDetail, which writes
        /// them into the filter when the list of locations is not empty.
        /// </summary>
        private class AssetLocationsForOtherDirection
        {
            public DatabaseValue.Carriageway Carriageway { get; set; }

            public int Chainage { get; set; }

            public List<AssetLocationWithWkb> AssetLocations { get; set; }
        }

        /// <summary>
        /// If no road is passed, the first road linked to the asset is looked up. Returns null when
        /// there is no road or the chainage cannot be translated. A non-null result can still hold
        /// an empty list, which the caller checks.
        /// </summary>
        private async Task<AssetLocationsForOtherDirection> GetAssetLocationsForOtherDirection(int assetId, Road road, DatabaseValue.Carriageway carriageway, int chainage, Geometry relativeTo)
        {
            var otherCarriageway = carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
            if (road == null)
            {
                road = (await _roadRepository.WhereAsync(r => r.AssetID == assetId))?.FirstOrDefault();
            }

            if (road != null)
            {
                var otherChainage = await _pointAndChainageService.GetOppositeCarriagewayChainage(road._id, carriageway, chainage);
                if (otherChainage.HasValue)
                {
                    // Ranges are not used here because they were built for the original
                    // carriageway's chainages.
                    List<AssetLocationWithWkb> assetLocations = await GetAssetLocations(assetId, otherCarriageway, otherChainage.Value, null, relativeTo);
                    return new AssetLocationsForOtherDirection
                    {
                        AssetLocations = assetLocations,
                        Carriageway = otherCarriageway,
                        Chainage = otherChainage.Value
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no location or no WKB. Otherwise it parses the geometry and
        /// measures the distance from the point to it.
        /// </summary>
        private static async Task<double?> GetDistanceToAssetLocation(AssetLocationWithWkb assetLocation, Point point)
        {
            if (assetLocation?.LocationWkb == null)
            {
                return null;
            }

            var reader = new WKBReader();
            var geometry = reader.Read(assetLocation.LocationWkb);
            return await NetTopologySuiteUtility.GetDistanceToGeometry(point, geometry);
        }

        /// <summary>
        /// Sets the carriageway from the filter, or else from the asset location. The chainage
        /// comes from the filter, or, when missing, from the location point, and stays null if
        /// neither exists. The preloaded-points overloads are used only when points are passed and
        /// the road was loaded, which happens only when snapping. The result can then be clamped
        /// into the chainage ranges, given a coordinate and distance, and converted back to the
        /// selected carriageway.
        /// </summary>
        private async Task FillLinearAssetResult(LocationFilter filter, LocationDetail result, List<ChainageRange> chainageRanges, bool snapToContractRoadChainageRange, NormeTix.Models.Point nearbyPoint, Point locationPoint, List<NormeTix.Models.Point> loadedPoints, Road road, DatabaseValue.Carriageway? selectedCarriageway)
        {
            if (filter.Carriageway != null)
            {
                result.Carriageway = filter.Carriageway.Value;
            }
            else if (result.AssetLocation?.Carriageway != null)
            {
                result.Carriageway = (DatabaseValue.Carriageway)result.AssetLocation.Carriageway.Value;
            }

            if (loadedPoints != null && result.Road != null)
            {
                result.Chainage = filter.Chainage ?? (locationPoint != null ? await _assetLocationService.GetChainageForPoint(result.AssetLocation, loadedPoints, result.Road._id, locationPoint, nearbyPoint) : null);
            }
            else
            {
                result.Chainage = filter.Chainage ?? (locationPoint != null ? await _assetLocationService.GetChainageForPoint(result.AssetLocation, locationPoint, nearbyPoint) : null);
            }

                
            // The clamp runs only when the caller supplied its own ranges in the filter.
            // Contract-road ranges alone never trigger it, although they are included in the list
            // that is clamped against once it runs.
            if (snapToContractRoadChainageRange && !filter.ChainageRanges.IsNullOrEmpty())
            {
                if (!chainageRanges.IsNullOrEmpty())
                {
                    if (result.Chainage != null)
                    {
                        // Only ranges on the result's carriageway are considered, so a chainage is
                        // never snapped to a bound measured on the other carriageway.
                        if (result.Carriageway == DatabaseValue.Carriageway.Forward)
                        {
                            var forwardChainageRanges = chainageRanges
                                .Where(range => range.Carriageway == DatabaseValue.Carriageway.Forward).ToList();
                            SetChainageToClosestWithinRanges(result, forwardChainageRanges);
                        }
                        else if (result.Carriageway == DatabaseValue.Carriageway.Reverse)
                        {
                            var reverseChainageRanges = chainageRanges
                                .Where(range => range.Carriageway == DatabaseValue.Carriageway.Reverse).ToList();
                            SetChainageToClosestWithinRanges(result, reverseChainageRanges);
                        }
                    }
                }
            }

            // The coordinate is computed on the current carriageway before any conversion, so it
            // matches the asset location that was found.
            if (result.Chainage != null)
            {
                if (loadedPoints != null && result.Road != null)
                {
                    result.Coordinate = (await _assetLocationService.GetPointForChainage(result.AssetLocation, loadedPoints, result.Road._id, result.Chainage.Value, nearbyPoint))?.Coordinate;
                }
                else
                {
                    result.Coordinate = (await _assetLocationService.GetPointForChainage(result.AssetLocation, result.Chainage.Value, nearbyPoint))?.Coordinate;
                }

                if (locationPoint != null)
                {
                    result.Distance = await GetDistanceToAssetLocation(result.AssetLocation, locationPoint);
                }
                    
                // The road is non-null only when snapping was requested, so the conversion back to
                // the selected carriageway happens only in that mode.
                if (result.Chainage != null && road?._id != null)
                {
                    var chainage = result.Chainage.Value;
                    var roadID = road._id;
                    // This triggers when the opposite-direction retry moved the result to the
                    // other carriageway. The chainage is translated back and the carriageway reset
                    // to the one requested. The translation may give null, which leaves the result
                    // with no chainage.
                    if (selectedCarriageway != null && result.Carriageway != selectedCarriageway.Value)
                    {
                        result.Chainage =
                            await _pointAndChainageService.GetOppositeCarriagewayChainage(roadID, result.Carriageway, chainage);
                        result.Carriageway = selectedCarriageway.Value;
                    }
                }
            }
        }

        /// <summary>
        /// A geometry that is not a Point leaves the coordinate null.
        /// </summary>
        private void FillPointAssetResult(AssetLocationWithWkb assetLocation, LocationDetail result)
        {
            if (assetLocation.LocationWkb != null)
            {
                var reader = new WKBReader();
                result.Coordinate = (reader.Read(assetLocation.LocationWkb) as Point)?.Coordinate;
            }
        }

        /// <summary>
        /// A polygon is represented by its centroid, which for a concave shape can fall outside the
        /// polygon itself.
        /// </summary>
        private void FillPolygonAssetResult(AssetLocationWithWkb assetLocation, LocationDetail result)
        {
            if (assetLocation.LocationWkb != null)
            {
                var reader = new WKBReader();
                var geometry = reader.Read(assetLocation.LocationWkb);
                result.Coordinate = geometry?.Centroid?.Coordinate;
            }
        }

        /// <summary>
        /// A multi-line string is also reduced to its centroid, which need not lie on any of its
        /// lines.
        /// </summary>
        private void FillMultiLineStringResult(AssetLocationWithWkb assetLocation, LocationDetail result)
        {
            if (assetLocation.LocationWkb != null)
            {
                var reader = new WKBReader();
                var geometry = reader.Read(assetLocation.LocationWkb);
                result.Coordinate = geometry?.Centroid?.Coordinate;
            }
        }

        /// <summary>
        /// Expects locationDetail.Chainage to be non-null, which the caller checks. Each range is
        /// reduced to its nearer bound, with ties going to the maximum, and then the nearest of
        /// these across all ranges wins, with ties keeping the earlier range. Example: chainage 500
        /// with ranges 100–300 and 600–900 gives candidates 300 at distance 200 and 600 at distance
        /// 100, so the chainage becomes 600. An empty list leaves the chainage unchanged.
        /// </summary>
        private void SetChainageToClosestWithinRanges(LocationDetail locationDetail, List<ChainageRange> chainageRanges)
        {
            // Both ends are compared inclusively, and no change is made when the chainage is
            // already inside a range. A null bound leaves that side of the range open.
            var insideChainageRanges = chainageRanges.Any(range => range.IsInRange(locationDetail.Chainage.Value));

            if (!insideChainageRanges)
            {
                int? newChainage = null;
                foreach (var range in chainageRanges)
                {
                    int? rangeChainage = null;
                    // A range with one null bound snaps to its other bound, and a range with no
                    // bounds is skipped.
                    if (range.MinChainage == null || range.MaxChainage == null)
                    {
                        rangeChainage = range.MinChainage ?? range.MaxChainage;
                        if (rangeChainage == null)
                        {
                            continue;
                        }
                    }
                    else if (Math.Abs(range.MinChainage.Value - locationDetail.Chainage.Value) <
                        Math.Abs(range.MaxChainage.Value - locationDetail.Chainage.Value))
                    {
                        rangeChainage = range.MinChainage.Value;
                    }
                    else
                    {
                        rangeChainage = range.MaxChainage.Value;
                    }

                    if (newChainage != null)
                    {
                        if (Math.Abs(rangeChainage.Value - locationDetail.Chainage.Value) >= Math.Abs(newChainage.Value - locationDetail.Chainage.Value))
                        {
                            continue;
                        }
                    }

                    newChainage = rangeChainage;
                }

                if (newChainage != null)
                {
                    locationDetail.Chainage = newChainage;
                }
            }
        }

        /// <summary>
        /// Wraps the single contract and contract-road ids into lists and delegates to the overload
        /// that takes lists.
        /// </summary>
        public async Task<ChainageRange> GetClosestChainageRangeForOtherDirection(
            IEnumerable<ILinearMapItemViewModel> mapItems,
            DatabaseValue.Carriageway carriageway, int assetID, int? roadID,
            int assetTypeID, int rangeForNearbyAsset, int contractID, int contractRoadID)
        {
            return await GetClosestChainageRangeForOtherDirection(mapItems, carriageway, assetID, roadID,
                assetTypeID, rangeForNearbyAsset, new List<int> { contractID }, new List<int> { contractRoadID });
        }

        /// <summary>
        /// Finds where a run of map items lies on the given carriageway as a chainage range. The
        /// start is the first item's point or first vertex, and the end is the last item's last
        /// vertex when that item is a line. Each end is located with GetLocationDetail, using
        /// snapping and the opposite-direction retry. Returns a closed range when both ends
        /// resolve, a range with only a minimum when only the start resolves, and null otherwise.
        /// </summary>
        public async Task<ChainageRange> GetClosestChainageRangeForOtherDirection(
            IEnumerable<ILinearMapItemViewModel> mapItems,
            DatabaseValue.Carriageway carriageway, int assetID, int? roadID,
            int assetTypeID, int rangeForNearbyAsset, List<int> contractIDs, List<int> contractRoadIDs)
        {
            // Despite its name, this holds the carriageway opposite the one passed in. Items on
            // that carriageway are preferred, and items on the passed carriageway are the
            // fallback.
            var originalCarriageway = carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
            var assetMapItemViewModelsForOtherDirection = mapItems
                .Where(il => il.Carriageway == originalCarriageway)
                .ToList();

            if (assetMapItemViewModelsForOtherDirection.IsNullOrEmpty())
            {
                assetMapItemViewModelsForOtherDirection = mapItems
                    .Where(il => il.Carriageway == carriageway)
                    .ToList();
            }

            if (assetMapItemViewModelsForOtherDirection.IsNullOrEmpty())
            {
                return null;
            }

            var assetMapItemViewModel = assetMapItemViewModelsForOtherDirection[0];

            Coordinate startCoordinate = null;
            Coordinate endCoordinate = null;

            // A first item that is a Point leaves the end coordinate null, so the result becomes a
            // range with only a minimum. GetMapItemsForRanges draws such a range as a single
            // point.
            if (assetMapItemViewModel.LocationGeometry is Point point)
            {
                startCoordinate = new Coordinate(point.Coordinate.X, point.Coordinate.Y);
            }
            else
            {
                if (assetMapItemViewModel.LocationGeometry is LineString startLineString)
                {
                    startCoordinate = new Coordinate(startLineString[0].X, startLineString[0].Y);
                }

                if (assetMapItemViewModelsForOtherDirection[assetMapItemViewModelsForOtherDirection.Count - 1].LocationGeometry is LineString endLineString)
                {
                    endCoordinate = new Coordinate(endLineString[endLineString.Coordinates.Length - 1].X, endLineString[endLineString.Coordinates.Length - 1].Y);
                }
            }

            if (startCoordinate == null || roadID == null)
            {
                return null;
            }

            // The asset is loaded once and set on both filters, so GetLocationDetail skips its
            // spatial asset search. The filters carry no ChainageRanges, so the clamp in
            // FillLinearAssetResult is skipped and the contract-road ranges only limit which
            // locations are found. With no chainage set, any opposite-direction retry takes the
            // branch that uses ranges only.
            var asset = await _assetService.Repository.FindAsync(a => a._id == assetID);
            var startPoint = await _pointService.GetNearbyPoint(roadID.Value, startCoordinate.Y, startCoordinate.X, carriageway);
            var locationDetailAssetStart = await GetLocationDetail(new LocationFilter
            {
                AssetTypeIds = new List<int> { assetTypeID },
                Location = startCoordinate,
                LocationWithinRange = rangeForNearbyAsset,
                Asset = asset,
                ContractIds = contractIDs,
                ContractRoadIds = contractRoadIDs,
                Carriageway = carriageway
            }, null, startPoint, true, true);

            LocationDetail locationDetailAssetEnd = null;
            if (endCoordinate != null)
            {
                var endPoint = await _pointService.GetNearbyPoint(roadID.Value, endCoordinate.Y, endCoordinate.X, carriageway);
                locationDetailAssetEnd = await GetLocationDetail(new LocationFilter
                {
                    AssetTypeIds = new List<int> { assetTypeID },
                    Location = endCoordinate,
                    LocationWithinRange = rangeForNearbyAsset,
                    Asset = asset,
                    ContractIds = contractIDs,
                    ContractRoadIds = contractRoadIDs,
                    Carriageway = carriageway
                }, null, endPoint, true, true);
            }

            if (locationDetailAssetStart != null && locationDetailAssetStart.Chainage != null &&
                locationDetailAssetEnd != null && locationDetailAssetEnd.Chainage != null)
            {
                // Min and Max are taken because the two ends can resolve in either order. Example:
                // 900 at the start and 400 at the end give 400–900.
                return new ChainageRange
                {
                    Carriageway = carriageway,
                    MinChainage = Math.Min(locationDetailAssetEnd.Chainage.Value, locationDetailAssetStart.Chainage.Value),
                    MaxChainage = Math.Max(locationDetailAssetEnd.Chainage.Value, locationDetailAssetStart.Chainage.Value)
                };
            }
            else if (locationDetailAssetStart != null && locationDetailAssetStart.Chainage != null)
            {
                return new ChainageRange
                {
                    Carriageway = carriageway,
                    MinChainage = locationDetailAssetStart.Chainage.Value
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads every location of the asset on both carriageways, plus the asset, its road and its
        /// asset type, then builds map items for each range. A range with no minimum produces no
        /// items. A range with only a minimum becomes one point, and a full range becomes line
        /// substrings. A range with no locations on its carriageway uses the opposite carriageway's
        /// locations, mirrored onto it. Any mirroring failure raises one alert after the loop, and
        /// the items built are still returned.
        /// </summary>
        public async Task<List<T>> GetMapItemsForRanges<T>(int assetID, List<ChainageRange> ranges, bool allowDraggablePoints, Color? colour = null, int zIndex = 0) where T : AssetMapItemViewModel, new()
        {
            var assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
            var assetTypeService = Mvx.IoCProvider.Resolve<IAssetTypeService>();
            
            var assetLocations = await assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = assetID });
            var asset = await _assetService.Repository.FindAsync(assetID);
            var road = await _roadRepository.FindAsync(road => road.AssetID == assetID);
            AssetType assetType = await assetTypeService.Repository.FindAsync(asset.AssetTypeID);
            var mapItems = new List<T>();
            var flipFailed = false;
            foreach (var seg in ranges)
            {
                List<Geometry> geometries;
                if (seg.MinChainage != null)
                {
                    geometries = null;
                    if (seg.MaxChainage == null)
                    {
                        // This looks for a location on the range's own carriageway whose span
                        // contains the chainage, counting both ends.
                        var assetLocationToReverse = assetLocations.Find(assetLocation =>
                            assetLocation.ChainageFrom <= seg.MinChainage &&
                            assetLocation.ChainageTo >= seg.MinChainage &&
                            assetLocation.Carriageway == (int?)seg.Carriageway);
                        var singleChainage = seg.MinChainage;
                        if (assetLocationToReverse == null && seg.Carriageway != null)
                        {
                            var otherCarriageway = seg.Carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                            var startPoint = await _pointService.GetStartPoint(road._id, otherCarriageway);
                            var endPoint = await _pointService.GetEndPoint(road._id, otherCarriageway);
                            var startChainage = (otherCarriageway == DatabaseValue.Carriageway.Forward) ? startPoint.Forward : startPoint.Reverse;
                            var endChainage = (otherCarriageway == DatabaseValue.Carriageway.Forward) ? endPoint.Forward : endPoint.Reverse;
                            // The chainage is mirrored onto the opposite carriageway with the same
                            // end − c + start formula as FlipAssetLocationDirections. Example:
                            // with start 0 and end 1000 there, a chainage of 300 becomes 700.
                            singleChainage = endChainage - seg.MinChainage + startChainage;
                            assetLocationToReverse = assetLocations.Find(assetLocation =>
                                assetLocation.ChainageFrom <= singleChainage &&
                                assetLocation.ChainageTo >= singleChainage &&
                                assetLocation.Carriageway == (int)otherCarriageway);
                        }

                        var geometry = await assetLocationService.GetPointForChainage(assetLocationToReverse, singleChainage.GetValueOrDefault(), null);
                        geometries = new List<Geometry> { geometry };
                    }
                    else // an actual line; directions
                    {
                        var reverse = false;
                        var assetLocationsForThisRange = assetLocations.Where(assetLocation =>
                            assetLocation.Carriageway == (int?)seg.Carriageway).ToList();
                        if (assetLocationsForThisRange.Count == 0)
                        {
                            var oppositeDirection = seg.Carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                            assetLocationsForThisRange = assetLocations.Where(assetLocation =>
                                assetLocation.Carriageway == (int?)oppositeDirection)
                                .ToList();

                            // Flipping changes these location objects in place, and they are the
                            // same objects held in assetLocations. Later ranges in the loop
                            // therefore see them on the new carriageway with mirrored chainages.
                            if (seg.Carriageway != null)
                            {
                                if (!await FlipAssetLocationDirections(assetLocationsForThisRange, road._id, seg.Carriageway.Value))
                                {
                                    flipFailed = true;
                                }

                                reverse = true;
                            }
                        }

                        // The "R" flag is passed only when the locations were mirrored. A missing
                        // minimum cannot reach here, and the maximum is non-null in this branch.
                        geometries =  (await assetLocationService.GetSubstringsForChainage(assetLocationsForThisRange, seg.MinChainage.GetValueOrDefault(), seg.MaxChainage.GetValueOrDefault(), reverse ? "R" : null))
                            .ConvertAll(lineString => (Geometry)lineString);
                    }

                    // Each geometry becomes its own map item. Only single-point ranges can be
                    // draggable, and a colour passed in overrides the asset type's background
                    // colour.
                    foreach (var geometry in geometries)
                    {
                        var mapItem = new T
                        {
                            TappableOnMap = false,
                            LocationGeometry = geometry,
                            AssetTypeBackgroundColour = colour ?? (assetType?.BackgroundColour != null ? ColorConverters.FromHex(assetType.BackgroundColour) : (Color?)null),
                            AssetTypeForegroundColour = assetType?.ForegroundColour != null ? ColorConverters.FromHex(assetType.ForegroundColour) : (Color?)null,
                            AssetTypePrefix = assetType?.Prefix,
                            AssetTypeSpatialType = assetType?.SpatialType != null ? (DatabaseValue.AssetTypeSpatialType)assetType.SpatialType : (DatabaseValue.AssetTypeSpatialType?)null,
                            AssetTypeId = assetType?._id ?? 0,
                            Draggable = seg.MaxChainage == null && allowDraggablePoints,
                            Carriageway = seg.Carriageway,
                            ZIndex = zIndex
                        };
                        mapItems.Add(mapItem);
                    }
                }
            }

            if (flipFailed)
            {
                // The alert is shown once, however many ranges failed to mirror, and the map items
                // built are still returned.
                Mvx.IoCProvider.Resolve<IUserDialogs>().Alert("Due to some unexpected data, the map could not be populated properly, please check the location details are accurate before continuing");
            }

            return mapItems;
        }
    }
}
