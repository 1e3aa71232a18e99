/*
 * Keeps the latest device position from a location watcher, with a map-supplied position as
 * fallback, and republishes whichever applies as a LocationMessage through the messenger. Start
 * and Stop are reference-counted through a static counter shared by every instance. The coverage
 * code runs per position: CalculateInspectionCoverage first has UpdateTrackingForInspection find
 * the chainage along the selected asset's road, then widen or create and save an
 * InspectionTracking row spanning the previous and current chainage. It then merges all active
 * tracking rows of the related inspections, compares covered metres with totals from
 * GetChainageTotalOfAssetLocations, and decides whether coverage is complete. The caller-owned
 * dictionaries previousChainages and inspectionTracking, keyed by inspection UniqueID, carry state
 * from one position to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Models.Composite;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Extras;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Assets;
using static NormeTix.DatabaseValue;
using NormeTix.ViewModels;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using NormeTix.LocalModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace NormeTix.Services
{
    /// <summary>
    /// Implements ILocationTrackingService by combining watcher callbacks, map-coordinate messages
    /// and inspection tracking persistence.
    /// </summary>
    public class LocationTrackingService : ILocationTrackingService
    {
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly ICacheService _cacheService;
        private readonly IWritableRepositoryAsync<InspectionTracking> _inspectionTrackingRepository;
        private readonly ILocationService _locationService;

        private readonly IMvxLocationWatcher _locationWatcher;
        /// <summary>
        /// Static, so the count is shared by every instance: the number of Start calls not yet
        /// balanced by a Stop.
        /// </summary>
        private static int starters;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Held in a field because an MvvmCross messenger subscription lasts only while its token
        /// stays referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _mapCoordinateMessage;

        public MvxGeoLocation CurrentTrackerLocation { get; private set; }

        public MvxGeoLocation CurrentMapLocation { get; private set; }

        /// <summary>
        /// Prefers the watcher fix whenever it has coordinates, otherwise falls back to the map
        /// position, which is null until a map message arrives.
        /// </summary>
        public MvxGeoLocation CurrentLocation => CurrentTrackerLocation?.Coordinates != null ? CurrentTrackerLocation : CurrentMapLocation;

        public MvxLocationAccuracy Accuracy { get; set; }

        public int SecondsBetweenUpdates { get; set; } = 15;
        /// <summary>
        /// Accuracy and MovementThresholdInM are read only when Start actually starts the watcher,
        /// so changing them while it runs has no effect until it is stopped and started again.
        /// </summary>
        public int MovementThresholdInM { get; set; } = 1;

        public LocationTrackingService(IAssetWithContractRoadService assetWithContractRoadService,
            ICacheService cacheService,
            IWritableRepositoryAsync<InspectionTracking> inspectionTrackingRepository,
            ILocationService locationService,
            IMvxLocationWatcher locationWatcher,
            IMvxMessenger messenger
            )
        {
            _assetWithContractRoadService = assetWithContractRoadService;
            _cacheService = cacheService;
            _inspectionTrackingRepository = inspectionTrackingRepository;
            _locationService = locationService;
            _locationWatcher = locationWatcher;
            _messenger = messenger;

            // Subscribed for the lifetime of the service, so map positions are recorded even while
            // the watcher is stopped.
            _mapCoordinateMessage = _messenger.Subscribe<MapCoordinatesMessage>(OnMapCoordinates);
        }

        public void Start()
        {
            // The count rises even when the watcher is already running, so each caller must pair
            // its Start with exactly one Stop.
            starters++;
            if (!_locationWatcher.Started)
            {
                _locationWatcher.Start(
                    new MvxLocationOptions() { Accuracy = Accuracy, MovementThresholdInM = MovementThresholdInM },
                    OnLocation,
                    OnError);
            }
        }

        public void Stop()
        {
            // The watcher keeps running until the last outstanding Start has been matched.
            starters--;
            if (starters <= 0)
            {
                // Clamped so surplus Stop calls cannot push the count negative and make later
                // Starts fail to reach zero again.
                starters = 0;
                _locationWatcher.Stop();
            }
        }

        private void OnLocation(MvxGeoLocation location)
        {
            // Stored before publishing so subscribers reading CurrentLocation during the message
            // already see this fix.
            CurrentTrackerLocation = location;
            var message = new LocationMessage(this) { Location = location };
            _messenger.Publish(message);
        }

        private void OnError(MvxLocationError error)
        {
        }

        #region Map messages

        private void OnMapCoordinates(MapCoordinatesMessage message)
        {
            // Always stored, so CurrentLocation can fall back to it as soon as the watcher loses
            // its fix; the timestamp is local time on arrival.
            CurrentMapLocation = new MvxGeoLocation
            {
                Coordinates = message.Coordinates,
                Timestamp = DateTime.Now
            };

            // Published only while there is no watcher fix, so subscribers never get a map
            // position that would override a real device position.
            if (CurrentTrackerLocation?.Coordinates == null)
            {
                var locationMessage = new LocationMessage(this) { Location = CurrentMapLocation };
                _messenger.Publish(locationMessage);
            }
        }

        #endregion Map messages

        #region Inspection Tracking

        /// <summary>
        /// Message carrying either a watcher fix or a map fallback position, sent with the service
        /// as sender.
        /// </summary>
        public class LocationMessage : MvxMessage
        {
            public MvxGeoLocation Location { get; set; }

            public LocationMessage(object sender) : base(sender)
            {
            }
        }

        /// <summary>
        /// Advances tracking for one inspection from a single position. It resolves the selected
        /// asset, asks the location service for the chainage near the position, and when the
        /// chainage moved since the last call, extends or creates the tracking row and saves it.
        /// The previous chainage is stored at the end so the next call measures movement from here.
        /// </summary>
        private async Task UpdateTrackingForInspection(Inspection inspection, double latitude, double longitude, bool isOtherDirection,
            Dictionary<string, int?> previousChainages, Dictionary<string, InspectionTracking> inspectionTracking,
            MvxObservableCollection<EditInspectionHeaderViewModel> inspectionHeaders,
            MvxObservableCollection<EditInspectionViewModel> inspectionViewModels,
            List<Inspection> allInspectionsInGroup)
        {
            var mainInspectionUniqueID = inspection.UniqueID;
            var mainInspectionID = inspection._id;

            // For an other-direction inspection the selected asset is looked up through the paired
            // inspection's ids, since that is the inspection shown with an asset.
            if (inspection.OtherDirectionInspectionID.HasValue)
            {
                mainInspectionUniqueID = inspection.OtherDirectionInspectionUniqueID;
                mainInspectionID = inspection.OtherDirectionInspectionID ?? mainInspectionID;
            }

            AssetWithContractRoad? selectedAsset;
            // Asset source in order: header view models, then edit view models for non-quick
            // inspections, otherwise a fetch by AssetID, using 0 when AssetID is null.
            if (inspectionHeaders?.Any() == true)
            {
                // Matching by _id only when it is non-zero keeps unsaved inspections, which all
                // have id 0, from matching each other.
                selectedAsset = inspectionHeaders.ToList().Find(i => i.InspectionWithRouteRoad?.Inspection?.UniqueID == mainInspectionUniqueID
                    || (mainInspectionID != 0 && i.InspectionWithRouteRoad?.Inspection?._id == mainInspectionID))?.SelectedAsset;
            }
            else
            {
                if (!inspection.QuickInspectionParentID.HasValue)
                {
                    var dbInspection = inspectionViewModels.ToList().Find(i => i.Inspection.UniqueID == mainInspectionUniqueID
                    || (mainInspectionID != 0 && i.Inspection._id == mainInspectionID));

                    selectedAsset = dbInspection?.SelectedAsset;
                }
                else
                {
                    var assetID = inspection.AssetID ?? 0;
                    var result = await _assetWithContractRoadService.WithAssetId(assetID);

                    selectedAsset = result;
                }
            }

            // Search range 5 for the other direction and 20 otherwise; the same value later
            // rejects results whose Distance exceeds it.
            var distance = isOtherDirection ? 5 : 20;

            // NetTopologySuite coordinates are (x, y), hence longitude first; missing asset type
            // and contract become 0 in the filter.
            var locationFilter = new LocationFilter
            {
                AssetTypeIds = new List<int> { selectedAsset?.AssetTypeID ?? 0 },
                ContractIds = new List<int> { inspection.ContractID ?? 0 },
                Location = new NetTopologySuite.Geometries.Coordinate(longitude, latitude),
                LocationWithinRange = distance,
                ContractRoadIds = selectedAsset?.ContractRoadID == null ? null : new List<int> { selectedAsset.ContractRoadID.Value },
                Carriageway = inspection.Carriageway != null ? (Carriageway?)inspection.Carriageway : null,
                Asset = await _cacheService.GetById<AssetCore>(inspection.AssetID.GetValueOrDefault())
            };

            var locationDetail = await _locationService.GetLocationDetail(locationFilter);

            int? chainage = locationDetail?.Chainage;
            var roadCarriageway = inspection.Carriageway != null ? (Carriageway?)inspection.Carriageway : null;

            // Seeds both dictionaries so the indexer reads below cannot throw KeyNotFoundException
            // on the first call for an inspection.
            if (!previousChainages.ContainsKey(inspection.UniqueID))
            {
                previousChainages.Add(inspection.UniqueID, null);
            }

            if (!inspectionTracking.ContainsKey(inspection.UniqueID))
            {
                inspectionTracking.Add(inspection.UniqueID, null);
            }

            // Off the road or too far from it: both entries are cleared so the next on-road
            // position starts fresh rather than bridging the gap with a tracked range.
            if (locationDetail == null || locationDetail.Distance > distance)
            {
                previousChainages[inspection.UniqueID] = null;
                inspectionTracking[inspection.UniqueID] = null;

                return;
            }

            // Needs a carriageway, a previous and a current chainage, and movement between them;
            // the first position on a road only records its chainage at the end.
            if (roadCarriageway != null && previousChainages[inspection.UniqueID] != null && chainage != null &&
                previousChainages[inspection.UniqueID] != chainage)
            {
                if (inspectionTracking[inspection.UniqueID] == null)
                {
                    // With nothing cached, loads the active row for this inspection whose range
                    // already contains the current chainage.
                    inspectionTracking[inspection.UniqueID] = await _inspectionTrackingRepository.FindAsync(it =>
                        it.InspectionUniqueID == inspection.UniqueID &&
                        it.ChainageFrom <= chainage && it.ChainageTo >= chainage &&
                        it.Status == (int)DatabaseValue.Status.Active);
                }

                // A cached row with a non-positive InspectionID or _id is reloaded by its UniqueID
                // so it carries stored ids; if nothing is found, a new row is built below.
                if (inspectionTracking[inspection.UniqueID] != null &&
                    (inspectionTracking[inspection.UniqueID].InspectionID <= 0 || inspectionTracking[inspection.UniqueID]._id <= 0))
                {
                    var trackingGuid = inspectionTracking[inspection.UniqueID]?.UniqueID;

                    inspectionTracking[inspection.UniqueID] = await _inspectionTrackingRepository
                        .FindAsync(it => it.UniqueID == trackingGuid);
                }

                var rootInspection = allInspectionsInGroup.Find(i => i.UniqueID == inspection.UniqueID);

                if (inspectionTracking[inspection.UniqueID] == null)
                {
                    // Orders the two chainages; e.g. previous 1200 and current 1180 give from 1180
                    // and to 1200.
                    var from = chainage < previousChainages[inspection.UniqueID] ? chainage.Value : previousChainages[inspection.UniqueID].Value;
                    var to = chainage > previousChainages[inspection.UniqueID] ? chainage.Value : previousChainages[inspection.UniqueID].Value;

                    // Returns before the final assignment, so the previous chainage stays at its
                    // older value.
                    if (rootInspection == null || rootInspection.ChainageFrom == null || rootInspection.ChainageTo == null)
                    {
                        return;
                    }

                    // Ends within 100 of the inspection bounds snap to them; with ChainageFrom
                    // 1000, a from of 1080 becomes 1000 while 1150 stays 1150, and the same
                    // applies at ChainageTo.
                    inspectionTracking[rootInspection.UniqueID] = new InspectionTracking()
                    {
                        InspectionID = rootInspection._id,
                        ChainageFrom = from - rootInspection.ChainageFrom < 100 ? rootInspection.ChainageFrom.Value : from,
                        ChainageTo = rootInspection.ChainageTo - to < 100 ? rootInspection.ChainageTo.Value : to,
                        ActualModified = TimeUtility.UnixTime,
                        UniqueID = Guid.NewGuid().ToString(),
                        InspectionUniqueID = rootInspection.UniqueID
                    };
                }
                else
                {
                    // Only grows the range outward; e.g. row 1000–1200 with chainage 1250 becomes
                    // 1000–1250, and a chainage inside the range changes nothing.
                    if (chainage >= inspectionTracking[inspection.UniqueID].ChainageTo)
                    {
                        inspectionTracking[inspection.UniqueID].ChainageTo = chainage.Value;
                    }
                    else if (chainage <= inspectionTracking[inspection.UniqueID].ChainageFrom)
                    {
                        inspectionTracking[inspection.UniqueID].ChainageFrom = chainage.Value;
                    }
                }

                // Fills a missing InspectionID from the group's copy of the inspection, which may
                // hold the saved id.
                if (inspectionTracking[inspection.UniqueID].InspectionID <= 0)
                {
                    inspection = allInspectionsInGroup.Find(i => i.UniqueID == inspection.UniqueID);
                    inspectionTracking[inspection.UniqueID].InspectionID = inspection._id;
                }

                // Saved on every detected movement, even when the bounds did not change.
                await _inspectionTrackingRepository.InsertOrUpdateAsync(inspectionTracking[inspection.UniqueID]);
            }

            // Recorded even when null, so movement is measured only between consecutive on-road
            // positions.
            previousChainages[inspection.UniqueID] = chainage;
        }

        /// <summary>
        /// Returns the length of asset locations that overlap an inspection's chainage range on its
        /// carriageway, minus 100 for the first line geometry and for each later gap wider than 5
        /// between consecutive geometries.
        /// </summary>
        private async Task<int> GetChainageTotalOfAssetLocations(int? carriageway, int? chainageFrom, int? chainageTo,
            List<AssetLocationWithWkb> assetLocations)
        {
            // Missing range, carriageway or locations give 0.
            if (carriageway == null || chainageFrom == null || chainageTo == null ||
                assetLocations.IsNullOrEmpty())
            {
                return 0;
            }

            // Strict comparisons, so a location that only touches the range at an end is excluded.
            var locsFilteredByInspectionLocation = assetLocations.Where(al =>
                al.Carriageway == carriageway && al.ChainageFrom < chainageTo && chainageFrom < al.ChainageTo).OrderBy(
                al => al.ChainageFrom).ToList();

            if (locsFilteredByInspectionLocation.IsNullOrEmpty())
            {
                // Carriageway 0 maps to 1 and any other value maps to 0.
                var otherCarriageway = carriageway == 0 ? 1 : 0;
                var firstLocationChainageFrom = assetLocations.OrderBy(al => al.ChainageFrom).FirstOrDefault()?.ChainageFrom;
                var lastLocationChainageTo = assetLocations.OrderByDescending(al => al.ChainageTo).FirstOrDefault()?.ChainageTo;

                var originalChainageTo = chainageTo;
                // Mirrors the range within the span of all locations: new = first + last − old.
                // With locations spanning 0–1000, range 200–300 becomes 700–800 on the other
                // carriageway.
                chainageTo = lastLocationChainageTo - chainageFrom + firstLocationChainageFrom;
                chainageFrom = lastLocationChainageTo - originalChainageTo + firstLocationChainageFrom;

                locsFilteredByInspectionLocation = assetLocations.Where(al =>
                    al.Carriageway == otherCarriageway && al.ChainageFrom < chainageTo && chainageFrom < al.ChainageTo).OrderBy(
                    al => al.ChainageFrom).ToList();
            }

            var total = 0;
            LineString? previousLine = null;
            foreach (var assetLocation in locsFilteredByInspectionLocation)
            {
                if (assetLocation.ChainageFrom != null && assetLocation.ChainageTo != null)
                {
                    // Adds only the overlapping part; e.g. location 900–1300 against range
                    // 1000–1200 adds 200.
                    total += Math.Min((int)assetLocation.ChainageTo, (int)chainageTo) -
                             Math.Max((int)assetLocation.ChainageFrom, (int)chainageFrom);

                    if (assetLocation.LocationWkb != null)
                    {
                        var reader = new WKBReader();

                        // The geometry is cached under the location's _id, so the WKB is parsed
                        // only on a cache miss.
                        var lineString = await _cacheService.GetByCustomKeyAsync<LineString>(assetLocation._id.ToString(), () =>
                        {
                            return Task.Run(() => reader.Read(assetLocation.LocationWkb) as LineString);
                        }, cacheLinks: new List<CacheLink>
                    {
                        new CacheLink
                        {
                            LinkType = typeof(AssetLocationWithWkb),
                            LinkId = assetLocation._id,
                            LinkUniqueId = assetLocation.UniqueID
                        }
                    });

                        if (lineString != null)
                        {
                            // Only locations whose WKB parses to a LineString take part in the gap
                            // check; others leave previousLine unchanged.
                            if (previousLine == null)
                            {
                                total -= 100;
                                previousLine = lineString;
                            }
                            else
                            {
                                // Locations are sorted by ChainageFrom, so each line is compared
                                // with the one before it along the road.
                                var meters = await NetTopologySuiteUtility.GetDistanceBetweenLines(previousLine, lineString);

                                if (meters != null && meters > 5)
                                {
                                    total -= 100;
                                }

                                previousLine = lineString;
                            }
                        }
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Updates tracking for the running inspection at this position, then reports whether the
        /// running inspection and its other-direction pair are covered closely enough. The answer
        /// also requires at least one linear map item among the related inspections and an active
        /// tracking row for each of them.
        /// </summary>
        public async Task<bool> CalculateInspectionCoverage(string runningInspectionUniqueID,
            List<InspectionMapItemViewModel> inspectionMapItemViewModels, double latitude, double longitude,
            Dictionary<string, int?> previousChainages, Dictionary<string, InspectionTracking> inspectionTracking,
            MvxObservableCollection<EditInspectionHeaderViewModel> inspectionHeaders,
            MvxObservableCollection<EditInspectionViewModel> inspectionViewModels,
            List<Inspection> allInspectionsInGroup, List<AssetLocationWithWkb> allAssetLocations)
        {
            // The running inspection must be in the group; its members are dereferenced below.
            var inspection = allInspectionsInGroup.Find(i => i.UniqueID == runningInspectionUniqueID);

            // Keeps an inspection when any link to the running one holds: it is the same
            // inspection, its child or parent, or paired with it as other direction.
            var allValidInspections =
                allInspectionsInGroup.Where(i => !(i.UniqueID != inspection.UniqueID
                && i._id != inspection._id
                && i.ParentInspectionUniqueID != inspection.UniqueID
                && (i.ParentInspectionID != inspection._id
                && i.UniqueID != inspection.ParentInspectionUniqueID
                && i._id != inspection.ParentInspectionID
                && i.OtherDirectionInspectionUniqueID != inspection.UniqueID
                && i.OtherDirectionInspectionID != inspection._id
                && (inspection.OtherDirectionInspectionUniqueID == null
                || i.UniqueID != inspection.OtherDirectionInspectionUniqueID)
                && i._id != inspection.OtherDirectionInspectionID))).ToList();

            // Awaited first so the row saved for this position is included in the tracking query
            // below.
            await UpdateTrackingForInspection(inspection, latitude, longitude, false, previousChainages, inspectionTracking,
                    inspectionHeaders, inspectionViewModels, allInspectionsInGroup);

            var coveredMetresRunning = 0m;
            var coveredMetresOtherDirection = 0m;
            // With pair ids set, the pair is found by them; otherwise it is an inspection whose
            // OtherDirectionInspectionUniqueID points back at the running one.
            var otherDirectionInspection = inspection.OtherDirectionInspectionID != null
                || inspection.OtherDirectionInspectionUniqueID != null
                ? allInspectionsInGroup.Find(i => (inspection.OtherDirectionInspectionUniqueID != null && i.UniqueID == inspection.OtherDirectionInspectionUniqueID)
                    || (i._id != 0 && i._id == inspection.OtherDirectionInspectionID))
                : (allInspectionsInGroup.Find(i => i.OtherDirectionInspectionUniqueID == runningInspectionUniqueID
                || (inspection.OtherDirectionInspectionID != null && inspection.OtherDirectionInspectionID != 0
                && inspection.OtherDirectionInspectionID != null && i.OtherDirectionInspectionID == inspection.OtherDirectionInspectionID)));


            var inspectionUniqueIDs = allValidInspections.ConvertAll(i => i.UniqueID);

            var allTracking = await _inspectionTrackingRepository.WhereAsync(it =>
                inspectionUniqueIDs.Contains(it.InspectionUniqueID) &&
                it.Status == (int)DatabaseValue.Status.Active);

            var runningInspection = allValidInspections.Find(i => i.UniqueID == runningInspectionUniqueID);

            // Both totals use the running inspection's asset locations.
            var assetLocations = allAssetLocations.Where(al => al.AssetID == runningInspection?.AssetID).ToList();

            var totalMetresRunning = await GetChainageTotalOfAssetLocations(runningInspection.Carriageway,
                runningInspection?.ChainageFrom, runningInspection?.ChainageTo, assetLocations);

            var totalMetresOtherDirection = await GetChainageTotalOfAssetLocations(otherDirectionInspection?.Carriageway,
                otherDirectionInspection?.ChainageFrom, otherDirectionInspection?.ChainageTo, assetLocations);

            // Merges overlapping rows of the same InspectionID into one range so overlap is not
            // counted twice; e.g. 1000–1200 and 1150–1300 become 1000–1300.
            var newTracking = new List<InspectionTracking>();
            foreach (var trackingRow in allTracking)
            {
                var existingTracking = newTracking.Find(s => s.InspectionID == trackingRow.InspectionID
                    && trackingRow.ChainageFrom < s.ChainageTo && s.ChainageFrom < trackingRow.ChainageTo);

                if (existingTracking != null)
                {
                    existingTracking.ChainageFrom = Math.Min(existingTracking.ChainageFrom, trackingRow.ChainageFrom);
                    existingTracking.ChainageTo = Math.Max(existingTracking.ChainageTo, trackingRow.ChainageTo);
                }
                else
                {
                    newTracking.Add(new InspectionTracking()
                    {
                        InspectionID = trackingRow.InspectionID,
                        InspectionUniqueID = trackingRow.InspectionUniqueID,
                        ChainageFrom = trackingRow.ChainageFrom,
                        ChainageTo = trackingRow.ChainageTo
                    });
                }
            }

            // Running rows match by UniqueID and other-direction rows by InspectionID; rows of
            // other related inspections add to neither total.
            foreach (var trackingRow in newTracking)
            {
                if (trackingRow.InspectionUniqueID == runningInspectionUniqueID)
                {
                    coveredMetresRunning += trackingRow.ChainageTo - trackingRow.ChainageFrom;
                }
                else if (otherDirectionInspection != null && trackingRow.InspectionID == otherDirectionInspection._id)
                {
                    coveredMetresOtherDirection += trackingRow.ChainageTo - trackingRow.ChainageFrom;
                }
            }

            var totalMetres = totalMetresRunning + totalMetresOtherDirection;
            var coveredMetres = coveredMetresRunning + coveredMetresOtherDirection;

            var remainingMetres = totalMetres - coveredMetres;
            // Ids of linear map items among the related inspections; the result is false when
            // there are none.
            var linearResults = inspectionMapItemViewModels.Where(i => inspectionUniqueIDs.Contains(i.InspectionUniqueID)
                && i.AssetTypeSpatialType == AssetTypeSpatialType.Linear).Select(i => i.InspectionID.Value).Distinct().ToList();

            var trackedInspectionIDs = allTracking.ConvertAll(t => t.InspectionID).Distinct();
            // Linear inspections that have no active tracking row at all block completion.
            var uncoveredInspections = linearResults.Where(id => !trackedInspectionIDs.Contains(id)).ToList();

            // Tolerance by length: from 500 up, under 100 remaining; from 100 to 499, under 10%;
            // below 100, under 10. E.g. total 400 and covered 370 leave 30, and 30/400 = 0.075
            // passes.
            if (totalMetres >= 500)
            {
                return remainingMetres < 100 && !linearResults.IsNullOrEmpty() && uncoveredInspections.IsNullOrEmpty();
            }
            else if (totalMetres >= 100)
            {
                return remainingMetres/totalMetres < 0.1m && !linearResults.IsNullOrEmpty() && uncoveredInspections.IsNullOrEmpty();
            }
            else
            {
                return remainingMetres < 10 && !linearResults.IsNullOrEmpty() && uncoveredInspections.IsNullOrEmpty();
            }
        }

        #endregion Inspection Tracking
    }
}
