/*
 * Switches the inspection map between showing all work and showing only one user's work, and draws
 * inspection tracking lines. PopulateMapForCurrentUser loads that user's open jobs and today's
 * inspections when filtering is on. It fills each inspection's geometry through concurrent
 * AddInspectionLocationToList calls that share one lock, then redraws the job layers with disabled
 * markers for jobs held by others. The two tracking methods reuse the shared
 * _inspectionTrackingViewModelList: one replaces the whole tracking layer, the other reloads each
 * item in place. HasDualCarriagewaysAndChainagesReversed pairs items on the same asset across
 * carriageways and compares the direction of their closest lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Distance;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        /// <summary>
        /// With forCurrentUser true, the assigned-jobs and assigned-inspections layers are rebuilt;
        /// with false, they are removed. In both cases the inspection-job and non-inspection-job
        /// layers are cleared and set again.
        /// </summary>
        public async Task PopulateMapForCurrentUser(bool forCurrentUser)
        {
            // When a RoleID setting is stored, its value replaces App.UserID as the user whose
            // assignments are shown and compared against below.
            int? roleID = await _dbSettingsService.GetIntValue("RoleID");
            int currentUserID = App.UserID;
            
            if (roleID != null)
                currentUserID = roleID.Value;

            // Both job layers are emptied first and only set again at the end, after their
            // disabled-marker flags have been recomputed for the new mode.
            MapViewModel.RemoveItems(InspectionJobsMapKey);
            MapViewModel.RemoveItems(NonInspectionJobsMapKey);

            if (forCurrentUser)
            {
                List<JobTypeSubFilter> jobTypeFilters = await GetJobTypeFilters();
                // Restricts jobs to open ones assigned to the chosen user that also match the
                // job-type filters currently in effect.
                var jobFilter = new JobAndCapitalWorkFilter
                {
                    JobAssignedToUserId = currentUserID,
                    JobTypeFilters = jobTypeFilters,
                    JobCompletedStatuses = new List<DatabaseValue.JobCompleteStatus>
                    {
                        DatabaseValue.JobCompleteStatus.Open
                    }
                };

                // The tablet flag is the inverse of IsSmallDevice and is passed to every job item
                // view model.
                bool isTablet = !await Mvx.IoCProvider.Resolve<IAppInfoService>().IsSmallDevice();
                List<JobListItem> jobs = await _jobForListService.GetListData(jobFilter,
                    JobForListSortOrder.ModifiedDate);
                // Priority is shown unless the contract has an entry in _showPriorityForContract
                // set to false; a contract missing from the dictionary shows priority, and a null
                // ContractID is looked up as 0. The conversion runs through Task.Run so that it
                // happens off the calling thread.
                _assignedJobsOutsideAssets =
                    await Task.Run(() => jobs.ConvertAll(jobListItem => new JobListItemViewModel(jobListItem,
                        _locationTrackingService,
                        !_showPriorityForContract.ContainsKey(jobListItem.ContractID.GetValueOrDefault()) ||
                        _showPriorityForContract[jobListItem.ContractID.GetValueOrDefault()], isTablet)));
                await MapViewModel.AddItemsForKey(AssignedJobsOutsideAssetsMapKey, _assignedJobsOutsideAssets);

                //now load the regular inspections and other direction inspections
                var inspectionFilter = new InspectionFilter
                {
                    AllAssetTypes = true,
                    AssignedUserID = currentUserID,
                    IncludeOtherDirectionInspections = true,
                    IncludeQuickInspections = false
                };
                // Completed is included with the active statuses, so inspections finished today
                // stay on the map.
                inspectionFilter.InspectionStatuses = new List<int>
                {
                    (int) InspectionStatus.NewInspection,
                    (int) InspectionStatus.Running,
                    (int) InspectionStatus.Paused,
                    (int) InspectionStatus.Completed
                };
                // The planned-date window covers exactly today: from midnight to one millisecond
                // before the next midnight, so a call at 14:30 matches from 00:00:00.000 to
                // 23:59:59.999 of that day.
                inspectionFilter.PlannedDateFrom = TimeUtility.UnixTimeFromDate(DateTime.Now.Date);
                DateTime temp = DateTime.Now;
                temp = temp.Date;
                temp = temp.AddDays(1);
                inspectionFilter.PlannedDateTo = TimeUtility.UnixTimeFromDate(temp.AddMilliseconds(-1));

                List<InspectionListItem> inspectionListItems =
                    await _inspectionForListService.GetSingleInspections(inspectionFilter, false);

                // Only the inspection types referenced by the loaded items are fetched, in a
                // single repository query.
                var inspectionTypeIDs = inspectionListItems.Select(i => i.InspectionTypeID).Distinct().ToList();

                var inspectionTypesForList = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>()
                    .WhereAsync(it => inspectionTypeIDs.Contains(it._id));

                // MapId is set to InspectionID because AddInspectionLocationToList matches
                // locations to items on MapId. AssetName adds a space only when both parts exist:
                // code "A1" with name "Main" gives "A1 Main", while code alone gives "A1". A null
                // InspectionGroupID becomes 0.
                _assignedOtherInspections = inspectionListItems.ConvertAll(i => new InspectionMapItemViewModel
                {
                    InspectionID = i.InspectionID,
                    InspectionUniqueID = i.InspectionUniqueID,
                    OtherDirectionInspectionID = i.OtherDirectionInspectionID,
                    OtherDirectionInspectionUniqueID = i.OtherDirectionInspectionUniqueID,
                    AssetTypePrefix = i.AssetTypePrefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?) i.AssetTypeSpatialType,
                    MapId = i.InspectionID,
                    AssetTypeId = i.AssetTypeID ?? 0,
                    InspectionStatus =
                        GetUIStatus((DatabaseValue.InspectionStatus?) i.CurrentInspectionStatus),
                    AssetName = i.AssetCode + (i.AssetCode != null && i.AssetName != null ? " " : "") + i.AssetName,
                    QuickInspectionParentID = i.QuickInspectionParentID,
                    AssetId = i.AssetID,
                    AssetUniqueId = i.AssetUniqueID,
                    Carriageway = (DatabaseValue.Carriageway?) i.Carriageway,
                    Inspection = Inspections.Find(im => im._id == i.InspectionID),
                    InspectionGroupID = i.InspectionGroupID ?? 0,
                    InspectionGroupUniqueID = i.InspectionGroupUniqueID,
                    ContractID = i.ContractID,
                    RegionID = i.RegionID,
                    InspectionType = inspectionTypesForList.Find(it => it._id == i.InspectionTypeID)
                });

                // Items without an InspectionID contribute their group id, and items with one
                // contribute the inspection id; both lists go into one location query.
                List<int> allInspectionGroupIds = _assignedOtherInspections.Where(i => i.InspectionID == null)
                    .ToList()
                    .ConvertAll(i => i.InspectionGroupID);

                List<int> allInspectionIds = _assignedOtherInspections.Where(i => i.InspectionID != null)
                    .ToList()
                    .ConvertAll(i => i.InspectionID ?? 0);

                List<InspectionLocation> inspectionLocations =
                    await _inspectionForListService.GetInspectionLocations(allInspectionGroupIds, allInspectionIds);

                List<Point> allPoints = null;
                // Road points are queried only when there are locations; otherwise allPoints stays
                // null and is passed on as null. Locations with no RoadID are left out of the
                // point filter.
                if (!inspectionLocations.IsNullOrEmpty())
                {
                    var allRoadIds = inspectionLocations.Where(l => l.RoadID != null).Select(l => l.RoadID ?? 0).ToList();
                    allPoints = await _pointService.GetPoints(new PointFilter {RoadIds = allRoadIds});
                }

                // Every location task is started at once and awaited together. They all share this
                // lock object so that concurrent additions to the same item's Locations list are
                // not interleaved.
                var locationLock = new object();
                await Task.WhenAll(inspectionLocations.Select(inspectionLocation =>
                    AddInspectionLocationToList(_assignedOtherInspections, inspectionLocation, allPoints,
                        locationLock)));

                // The layer is added only after every location task has finished, so items already
                // carry their geometries when drawn.
                await MapViewModel.AddItemsForKey(AssignedOtherInspectionsMapKey, _assignedOtherInspections);
            }
            else
            {
                // With the filter off, only the two user-specific layers are removed; the general
                // job lists are redrawn below.
                MapViewModel.RemoveItems(AssignedJobsOutsideAssetsMapKey);
                MapViewModel.RemoveItems(AssignedOtherInspectionsMapKey);
            }

            // A marker is disabled only while filtering is on and the job is not assigned to the
            // chosen user. Inspection jobs are updated in parallel; non-inspection jobs are
            // updated sequentially below.
            _inspectionJobs.AsParallel().ForAll(j =>
                j.UseDisabledMapMarker =
                    forCurrentUser &&
                    !(j.AssignedUserID == currentUserID));
            
            await MapViewModel.SetItemsForKey(InspectionJobsMapKey, _inspectionJobs);

            _nonInspectionJobs.ForEach(j =>
                j.UseDisabledMapMarker =
                    forCurrentUser && !(j.AssignedUserID == currentUserID));
            
            await MapViewModel.SetItemsForKey(NonInspectionJobsMapKey, _nonInspectionJobs);
        }

        /// <summary>
        /// Maps stored statuses to UI statuses: null and Planned become NewInspection, Started and
        /// Recommenced both become Running, and any unlisted value becomes Unknown.
        /// </summary>
        private static InspectionStatus GetUIStatus(DatabaseValue.InspectionStatus? inspectionStatus)
        {
            if (inspectionStatus == null)
                return InspectionStatus.NewInspection;
            switch (inspectionStatus)
            {
                case DatabaseValue.InspectionStatus.Planned: return InspectionStatus.NewInspection;
                case DatabaseValue.InspectionStatus.Started: return InspectionStatus.Running;
                case DatabaseValue.InspectionStatus.Recommenced: return InspectionStatus.Running;
                case DatabaseValue.InspectionStatus.Paused: return InspectionStatus.Paused;
                case DatabaseValue.InspectionStatus.Completed: return InspectionStatus.Completed;
                default: return InspectionStatus.Unknown;
            }
        }

        /// <summary>
        /// Empties the Locations of the existing tracking items and loads locations for the whole
        /// inspection group, including quick and other-direction inspections. The tracking service
        /// then merges each tracking entity into the shared list, and the entire tracking layer is
        /// replaced at the end.
        /// </summary>
        public async Task RenderAllTrackingLinesOnMap(List<InspectionTracking> trackingEntities, List<Point> allPoints,
            int? inspectionGroupID)
        {
            // The Where skips items whose Locations is null, so Clear is never called on a null
            // list.
            _inspectionTrackingViewModelList.Where(it => it.Locations != null).ToList().ForEach(it => it.Locations.Clear()); // Required to remove old data from memory. 

            var inspectionFilter = new InspectionFilter
            {
                AllAssetTypes = true,
                InspectionGroupID = inspectionGroupID,
                IncludeOtherDirectionInspections = true,
                IncludeQuickInspections = true
            };
            List<InspectionLocation> inspectionLocations =
                await _inspectionForListService.GetInspectionLocations(inspectionFilter);

            trackingEntities.ForEach(
                inspectionTracking => _inspectionTrackingService.AddInspectionTrackingToList(
                    _inspectionTrackingViewModelList, inspectionLocations,
                    inspectionTracking, allPoints));

            await MapViewModel.SetItemsForKey(InspectionTrackingMapKey, _inspectionTrackingViewModelList);
        }

        /// <summary>
        /// Works like RenderAllTrackingLinesOnMap but runs synchronously. It takes locations from
        /// the preloaded list instead of querying, and it reloads items in place instead of
        /// replacing the layer.
        /// </summary>
        public void UpdateTrackingLinesForInspection(List<InspectionLocation> allInspectionLocations, List<InspectionTracking> trackingEntities, List<Point> allPoints, int? inspectionID)
        {
            _inspectionTrackingViewModelList.Where(it => it.Locations != null).ToList()
                .ForEach(it => it.Locations.Clear()); // Required to remove old data from memory.

            var inspectionFilter = new InspectionFilter
            {
                AllAssetTypes = true,
                InspectionID = inspectionID,
                IncludeOtherDirectionInspections = true,
                IncludeQuickInspections = true
            };

            // Only locations belonging to the given inspection are passed to the tracking service.
            var inspectionLocations =
                allInspectionLocations.Where(il => il.InspectionID == inspectionID).ToList();

            trackingEntities.ForEach(
                inspectionTracking => _inspectionTrackingService.AddInspectionTrackingToList(
                    _inspectionTrackingViewModelList, inspectionLocations,
                    inspectionTracking, allPoints));
            
            // Every tracking item is reloaded, not only those for this inspection, because all of
            // their Locations were cleared above.
            foreach (var it in _inspectionTrackingViewModelList)
            {
                MapViewModel.ReloadItem(InspectionTrackingMapKey, it);
            }
        }

        /// <summary>
        /// Attaches one location geometry to the map item whose MapId matches the location's
        /// InspectionID. Nothing is added when there is no matching item, no WKB, or no geometry.
        /// Exceptions are logged rather than rethrown, so one failing location does not fault the
        /// Task.WhenAll in PopulateMapForCurrentUser.
        /// </summary>
        private async Task AddInspectionLocationToList(List<InspectionMapItemViewModel> inspectionViewModelList,
            InspectionLocation inspectionLocation, List<Point> allPoints, object locationLock)
        {
            const string _logKey = "InspectionViewModel";
            try
            {
                var foundInspection = inspectionViewModelList.Find(i => i.MapId == inspectionLocation.InspectionID);
                if (foundInspection != null && inspectionLocation.LocationWkb != null)
                {
                    NetTopologySuite.Geometries.Geometry geometry =
                        await _inspectionLocationService.GetGeometry(inspectionLocation, allPoints);

                    if (geometry == null)
                        return;

                    // Only the list creation and the Add run under the lock; the geometry is
                    // fetched outside it so that the concurrent tasks are not serialised.
                    lock (locationLock)
                    {
                        if (foundInspection.Locations == null)
                            foundInspection.Locations = new List<MapLocation>();

                        // Each added location gets a fresh GUID as its UniqueID.
                        foundInspection.Locations.Add(new MapLocation
                            {
                                Geometry = geometry,
                                ChainageFrom = inspectionLocation.ChainageFrom,
                                ChainageTo = inspectionLocation.ChainageTo,
                                UniqueID = Guid.NewGuid().ToString()
                            }
                        );
                    }

                    // Styling and the tap action are reapplied after every location is added, so
                    // an item with several locations is configured once per location.
                    SetColourAndStyleForInspectionLocations(foundInspection);

                    // Tapping forwards the item's MapId, or 0 when it is null, together with its
                    // MapUniqueId to InspectionTapped.
                    foundInspection.TapActionAsync = async () =>
                    {
                        InspectionTapped(foundInspection.MapId.GetValueOrDefault(), foundInspection.MapUniqueId);
                    };
                }
            }
            catch (Exception e)
            {
                // The log entry includes the host last used by the full sync service.
                IFullSyncService syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical,
                    _logKey, "Exception in AddInspectionLocationToList",
                    e, syncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Returns true when, for some non-quick inspection item with an asset, the closest line
        /// pair it forms with the opposite carriageway within the given range runs in reverse
        /// chainage order. It returns false when no items have an asset, without querying asset
        /// locations.
        /// </summary>
        private async Task<bool> HasDualCarriagewaysAndChainagesReversed(int range)
        {
            var mapItems = InspectionViewModelList.Where(vm => vm.QuickInspectionParentID == null && vm.AssetId != null);
            var assetIDs =  mapItems.Select(i => i.AssetId.Value).ToList();

            if (assetIDs.IsNullOrEmpty())
                return false;
            
            var assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter {AssetIDs = assetIDs}, true);
            
            // Items already used as a comparison partner are skipped as primary items, so each
            // carriageway pair is checked only once.
            var usedInComparison = new List<InspectionMapItemViewModel>();
            
            foreach (var mapItem in mapItems)
            {
                if (usedInComparison.Contains(mapItem))
                    continue;
                
                var firstLocationsToCompare = new List<MapLocation>();
                var secondLocationsToCompare = new List<MapLocation>();
            
                // Partners are items on the same asset, matched by unique id when the item has one
                // or by AssetId, that lie on a different carriageway. This search runs over the
                // full list, so quick inspections can also be partners.
                var mapItemsToCompare = InspectionViewModelList
                    .Where(i => (mapItem.AssetUniqueId != null && i.AssetUniqueId == mapItem.AssetUniqueId ||
                                          i.AssetId == mapItem.AssetId) && i.Carriageway != mapItem.Carriageway ).ToList();
            
                // A single LocationGeometry takes precedence over the Locations list, both for the
                // item and for each of its partners.
                if (mapItem.LocationGeometry != null)
                {
                    firstLocationsToCompare.Add(new MapLocation{Geometry = mapItem.LocationGeometry});
                }
                else if (!mapItem.Locations.IsNullOrEmpty())
                {
                    firstLocationsToCompare.AddRange(mapItem.Locations);
                }

                foreach (var itemToCompare in mapItemsToCompare)
                {
                    if (itemToCompare.LocationGeometry != null)
                    {
                        secondLocationsToCompare.Add(new MapLocation{Geometry = itemToCompare.LocationGeometry});
                    }
                    else if (!itemToCompare.Locations.IsNullOrEmpty())
                    {
                        secondLocationsToCompare.AddRange(itemToCompare.Locations);
                    }
                    
                    usedInComparison.Add(itemToCompare);
                }
                
                // When no inspection covers the other carriageway, the asset's stored locations
                // for other carriageways are decoded from WKB and used instead.
                if (mapItemsToCompare.IsNullOrEmpty())
                {
                    secondLocationsToCompare.AddRange(assetLocations
                        .Where(al =>
                            al.AssetID == mapItem.AssetId &&
                            al.Carriageway != (int?) mapItem.Carriageway)
                        .Select(al =>
                        {
                            var geom = new WKBReader().Read(al.LocationWkb);
                            return new MapLocation {Geometry = geom};
                        }));
                }

                // Only LineString pairs are scored. The score adds the start-to-nearest-end
                // distance and the end-to-nearest-end distance. For a line from (0,0) to (100,0)
                // and another from (100,10) to (0,10), this gives 10 + 10 = 20. The lowest score
                // below range wins, and pairs scoring at or above range are ignored.
                double shortestDistance = double.MaxValue;
                NetTopologySuite.Geometries.LineString firstLineToCompare = null;
                NetTopologySuite.Geometries.LineString secondLineToCompare = null;
                foreach (var firstLocation in firstLocationsToCompare)
                {
                    if (firstLocation.Geometry is NetTopologySuite.Geometries.LineString firstLine)
                    {
                        foreach (var secondLocation in secondLocationsToCompare)
                        {
                            if (secondLocation.Geometry is NetTopologySuite.Geometries.LineString secondLine)
                            {
                                //Distance between start of first line and whichever end of second line is closest + distance between end of first line and whichever end of second line is closest
                                var distance = Math.Min(firstLine[0].Distance(secondLine[0]), firstLine[0].Distance(secondLine[secondLine.NumPoints - 1])) +
                                               Math.Min(firstLine[firstLine.NumPoints - 1].Distance(secondLine[0]), firstLine[firstLine.NumPoints - 1].Distance(secondLine[secondLine.NumPoints - 1]));
                                
                                if (distance < shortestDistance && distance < range)
                                {
                                    shortestDistance = distance;
                                    firstLineToCompare = firstLine;
                                    secondLineToCompare = secondLine;
                                }
                            }
                        }
                    }
                }

                // Both ends of the first line are measured along the second line; if the end's
                // value is lower than the start's, the lines run in opposite directions and the
                // method returns true at once.
                if (firstLineToCompare != null && secondLineToCompare != null)
                {
                    var secondLineChainageForStartOfFirstLine = await _assetLocationService.GetMetresForPointOnLineString(secondLineToCompare, new NetTopologySuite.Geometries.Point(firstLineToCompare[0]));
                    var secondLineChainageForEndOfFirstLine = await _assetLocationService.GetMetresForPointOnLineString(secondLineToCompare, new NetTopologySuite.Geometries.Point(firstLineToCompare[firstLineToCompare.NumPoints - 1]));

                    if (secondLineChainageForEndOfFirstLine < secondLineChainageForStartOfFirstLine)
                    {
                        return true;
                    }
                }

                firstLineToCompare = null;
                secondLineToCompare = null;
            }
            
            return false;
        }
    }
}
