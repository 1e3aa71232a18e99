/*
 * Loads jobs for the map and for a paged list. LoadJobsForMap skips work while the current map
 * view still sits inside a slightly shrunk buffer around the last loaded bounds. Otherwise it
 * cancels any earlier map load and buffers the bounds in UTM metres. When a cap is set it checks
 * the job count, then fetches jobs, their locations and road points, and hands marker view models
 * to MapViewModel. LoadJobs resets paging and fetches the first page plus a total count, and
 * LoadMoreJobs appends the page at ListPage onto JobsList. Shared state is the loaded and pending
 * bounds, the cancel tokens for both paths and the cached UTM transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NetTopologySuite.Geometries;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Settings;
using NormeTix.Services;
using NormeTix.ViewLogic;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using ProjNet.CoordinateSystems.Transformations;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels 
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        /// <summary>
        /// Any overlapping call or the caller's outsideTaskCancel can abandon a run; after every
        /// await both tokens are checked, and a cancelled run returns without touching counts or
        /// markers.
        /// </summary>
        public async Task LoadJobsForMap(JobAndCapitalWorkFilter filter, bool resetBounds = false, bool ignoreBoundsCheck = false, TaskCancel outsideTaskCancel = null)
        {
            lock (_loadJobsCancelLocker)
            {
                // If the view has only moved a little, the current bounds are kept as pending and
                // nothing loads; pending bounds only trigger a reload later in the too-many-jobs
                // branch.
                if (!ignoreBoundsCheck && _jobsLoadedForBounds != null && PreviousJobBoundsContainsCurrentBounds())
                {
                    _pendingLoadForBounds = MapViewModel.CurrentBounds;
                    return;
                }
                if (_jobsLoadedForBounds == null) _jobsLoadedForBounds = MapViewModel.CurrentBounds;
                // This call is about to load for the current bounds, so any earlier pending
                // request is dropped.
                _pendingLoadForBounds = null;
            }

            JobCountForMap = null;
            LoadingJobsForMap = true;
            TaskCancel taskCancel = null;
            lock (_loadJobsCancelLocker)
            {
                // taskCancel is always null at this point, so each call gets a fresh token, and
                // the previous run's token is cancelled under the same lock.
                _loadJobsCancel?.Cancel();
                taskCancel ??= new TaskCancel();
                _loadJobsCancel = taskCancel;
            }


            if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;


            _jobsLoadedForBounds = MapViewModel.CurrentBounds;
            
            if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;

            // A deep clone keeps the buffered LocationBounds and IncludeAllLinearJobs off the
            // caller's filter.
            var mapFilter = filter.DeepClone() as JobAndCapitalWorkFilter;
            mapFilter.LocationBounds = BufferRectangularPolygon(_jobsLoadedForBounds, _jobBoundsBufferPercentage, _jobBoundsBufferMetresMinimum, _jobBoundsBufferMetresMaximum);
            // Null comes back when the bounds are not a five-coordinate ring or span more than 42
            // degrees of longitude; the map then shows no count and flags that bounds can't be
            // built.
            if(mapFilter.LocationBounds == null)
            {
                LoadingJobsForMap = false;
                MapTooManyJobs = false;
                JobCountForMap = null;
                JobBoundsCantBeCreated = true;
                return;
            }

            JobBoundsCantBeCreated = false;
            if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;
            
            // The count query only runs when a job cap is configured.
            if(_maxJobsToLoad < int.MaxValue)
            {
                // Measures from the corner with the smallest latitude and longitude to the corner
                // with the largest ones, that is, the diagonal of the unbuffered bounds.
                var boundsWidth = _jobsLoadedForBounds == null ? 0 : new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = _jobsLoadedForBounds.ExteriorRing.Coordinates.Min(c => c.Y), Longitude = _jobsLoadedForBounds.ExteriorRing.Coordinates.Min(c => c.X) } }.DistanceTo(new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = _jobsLoadedForBounds.ExteriorRing.Coordinates.Max(c => c.Y), Longitude = _jobsLoadedForBounds.ExteriorRing.Coordinates.Max(c => c.X) } });
                if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;
                
                // Views this small skip the count query and load directly.
                if(boundsWidth > 1000) { //One kilometre
                    var count = await _jobForListService.GetCount(mapFilter);

                    if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;

                    // Clearing _jobsLoadedForBounds stops the next call from being skipped by the
                    // bounds check, and the last good count is shown again. If a load was queued
                    // while this one ran, it is retried; the retry rebuilds LocationBounds from
                    // the current bounds.
                    if(count > _maxJobsToLoad) {
                        LoadingJobsForMap = false;
                        MapTooManyJobs = true;
                        _jobsLoadedForBounds = null;
                        await ShowTooManyJobsAlertIfNotAlreadyShown();
                        JobCountForMap = _lastSuccessfulJobCount;
                        if(_pendingLoadForBounds != null)
                        {
                            await LoadJobsForMap(mapFilter);
                        }
                        return;
                    }
                }
            }
            MapTooManyJobs = false;
            // Set on the map filter only; the list paths below do not set it.
            mapFilter.IncludeAllLinearJobs = true;
            List<JobListItem> jobs;

            jobs = await _jobForListService.GetListData(mapFilter, _sortOrder);
            

            if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;

            var jobViewModels = new List<JobListItemViewModel>();
            
            
            if(jobs != null && jobs.Count > 0)
            {
                if((outsideTaskCancel?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false)) return;

                // Only active point-type asset types are used to decide which asset markers to
                // hide.
                var pointAssetTypes = await _assetTypeService.WhereAsync(at =>
                    at.Status == (int)DatabaseValue.Status.Active && at.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point);
                var pointAssetTypeIDs = pointAssetTypes.ConvertAll(at => at._id);
                // The priority flag comes from _showPriorityForContract, keyed by ContractID with
                // null mapped to the type's default, and is true when the contract has no entry.
                jobViewModels = jobs.ConvertAll(j => new JobListItemViewModel(j, _locationTrackingService,
                    _showPriorityForContract.ContainsKey(j.ContractID ?? default)
                        ? _showPriorityForContract[j.ContractID ?? default]
                        : true,
                    listItem => ShowJobMenu(listItem),
                    _allowViewInspectionsOnAsset,
                    _allowViewJobsOnAsset,
                    allowContainerAdd: true,
                    isTablet: IsTablet) { ShowMarkerOnMap = true })
                    .ToList();

                // Collects distinct job positions (X = longitude, Y = latitude) for jobs on point
                // assets that have GPS. These are handed to the map as CoordinatesOfAssetsToHide.
                var coordinatesOfAssetsToHide = jobs.Where(job => job.AssetID != null && job.AssetTypeID != null && pointAssetTypeIDs.Contains(job.AssetTypeID.Value) && job.JobGpsLat != null && job.JobGpsLong != null)
                    .Select(job => new Point(new Coordinate(job.JobGpsLong.Value, job.JobGpsLat.Value))).Distinct().ToList();

                // Jobs without a JobID are left out of the location lookup.
                var jobIds = jobs.Where(j => j.JobID != null).ToList().ConvertAll(j => j.JobID.GetValueOrDefault());
                var jobLocations = await _jobForListService.GetJobLocations(jobIds);

                List<NormeTix.Models.Point> allPoints = null;
                
                if (jobLocations.IsNullOrEmpty() == false)
                {
                    // Null road IDs are filtered out first, so the ?? 0 fallback is never taken.
                    var roadsToLoad = jobLocations.Where(l => l.RoadID != null).Select(l => l.RoadID ?? 0).ToList();
                    var points = await _pointService.GetPoints(new PointFilter { RoadIds = roadsToLoad});
                    allPoints = points;
                    // Every location is added concurrently against the shared point list and the
                    // buffered bounds, and the whole set is awaited before markers are set.
                    await Task.WhenAll(jobLocations.Select(jobLocation => AddJobLocationToList(jobViewModels, jobLocation, allPoints, mapFilter.LocationBounds)));
                }
                
                MapViewModel.CoordinatesOfAssetsToHide = new MultiPoint(coordinatesOfAssetsToHide.ToArray());
                // Asset markers are redrawn only if they are visible, so the new hide list takes
                // effect.
                if (MapViewModel.ShowingAssets) await MapViewModel.ShowAssets(false, true);

                // Markers are set without awaiting; resetBounds decides whether the map refits to
                // them.
                MapViewModel.SetItemsForKey(MapJobMarkersKey, jobViewModels, true, resetBounds, null, null, false, _cancelPrepare).DoNotAwait();
            }
            else
            {
                // An empty result clears the job markers.
                MapViewModel.RemoveItems(MapJobMarkersKey);
            }

            // The map count includes jobs without a JobID plus any whose view model is a capital
            // work, has locations or has geometry. Example: three jobs, one without JobID, one
            // with locations, one with neither, gives 2.
            var idsToInclude = jobViewModels.Where(j =>
                    j.ItemType == ListItemType.CapitalWork || j.Locations.IsNullOrEmpty() == false ||
                    j.LocationGeometry != null).Select(j => j.ID)
                .ToList();
            JobCountForMap = jobs?.Where(j => j.JobID == null || idsToInclude.Contains(j.JobID.Value)).Count() ?? 0;
            // Kept so the too-many-jobs branch can show the last good count.
            _lastSuccessfulJobCount = JobCountForMap;
            LoadingJobsForMap = false;
        }

        /// <summary>
        /// The shown flag lives in settings, so the alert appears at most once until that setting
        /// is reset.
        /// </summary>
        private async Task ShowTooManyJobsAlertIfNotAlreadyShown()
        {
            if (_settingsService.ShownTooManyJobsAlert) return;
            await ShowTooManyJobsAlert();
        }

        private async Task ShowTooManyJobsAlert()
        {
            await _userDialogService.AlertAsync("There are too many jobs to show on the map in this location. \u00A0Please pan or zoom on the map to "
                                                + "reduce the number of jobs that would be shown.");
            // The flag is set only after the alert has been dismissed.
            _settingsService.ShownTooManyJobsAlert = true;
        }

        /// <summary>
        /// Needs a closed five-coordinate ring and rebuilds it as an axis-aligned rectangle from
        /// min/max latitude and longitude. The buffer is the diagonal length in metres times
        /// percentageBuffer/100, clamped to the minimum and then capped at the maximum. Example: a
        /// 4000 m diagonal at 10% gives 400, which a 500 minimum raises to 500.
        /// </summary>
        private Polygon BufferRectangularPolygon(Polygon polygon, int percentageBuffer, int minimumBufferMetres, int maximumBufferMetres)
        {
            if (polygon?.Coordinates?.Length != 5)
            {
                return null;
            }
            // Min and max are taken over all five coordinates, including the repeated closing one.
            double firstLatitude = polygon.Coordinates.Min(c => c.Y), firstLongitude = polygon.Coordinates.Min(c => c.X), secondLatitude = polygon.Coordinates.Max(c => c.Y), secondLongitude = polygon.Coordinates.Max(c => c.X);
            var coordinate1 = new Coordinate(firstLongitude, secondLatitude);
            var coordinate2 = new Coordinate(secondLongitude, secondLatitude);
            var coordinate3 = new Coordinate(firstLongitude, firstLatitude);
            var coordinate4 = new Coordinate(secondLongitude, firstLatitude);

            // Rectangles wider than 42 degrees of longitude are rejected before projecting.
            if (Math.Abs(coordinate1.X - coordinate2.X) > 42)
            {
                return null;
            }
            
            // The UTM zone comes from the western edge's longitude.
            var utmZone = NetTopologySuiteUtility.MapProjectionExposer.CalcUtmZone(coordinate1.X);

            // Transforms are cached and rebuilt only when the zone changes or they are missing.
            if (_transformFromUtm == null || _transformToUtm == null || utmZone != _utmZone)
            {
                _utmZone = utmZone;
                _transformToUtm = coordinate1.X.GetTransformationToUtmForLongitude();
                _transformFromUtm = _transformToUtm.TargetCS.GetTransformationFromUtm();    
            }
            

            var coordinate1InUtm = new Point(coordinate1).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
            var coordinate2InUtm = new Point(coordinate2).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
            var coordinate3InUtm = new Point(coordinate3).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
            var coordinate4InUtm = new Point(coordinate4).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
            
            // Distance from the north-west to the south-east corner in UTM metres, used as the
            // diagonal.
            var distance = coordinate1InUtm.Distance(coordinate4InUtm);

            // The rectangle ring runs NW, NE, SE, SW and closes on NW. It is buffered in metres
            // and then every vertex is projected back from UTM.
            var buffer = Math.Min(maximumBufferMetres, Math.Max(distance * (percentageBuffer / 100d), minimumBufferMetres));
            //BUFFER
            var polygonWithBuffer = new Polygon(new LinearRing(new Polygon(new LinearRing(new[]
                {
                        coordinate1InUtm.Coordinate, coordinate2InUtm.Coordinate, coordinate4InUtm.Coordinate, coordinate3InUtm.Coordinate, coordinate1InUtm.Coordinate
                    }))
                .Buffer(buffer).Coordinates.Select(c => new Point(c)
                    .TransformPointIntoAnotherCoordinateSystem(_transformFromUtm.MathTransform)).Select(p => p.Coordinate).ToArray()));
            
            return polygonWithBuffer;
        }

        /// <summary>
        /// Returns true only when both bounds exist and the whole current view lies inside the
        /// reload polygon built around the previously loaded bounds.
        /// </summary>
        private bool PreviousJobBoundsContainsCurrentBounds()
        {
            if (_jobsLoadedForBounds is { } previousBounds && MapViewModel.CurrentBounds is {} currentBounds)
            {
                //Subtract 300 to make sure we don't miss a load.  Don't need the whole buffer.
                var minimumBufferMetresForReload = _jobBoundsBufferMetresMinimum - 300;
                var maximumBufferMetresForReload = _jobBoundsBufferMetresMaximum - 300;
                // Uses the reload percentage rather than the load percentage, so the check polygon
                // stays inside the area that was actually loaded.
                var polygonForLoadCheck = BufferRectangularPolygon(previousBounds, _jobBoundsReloadDistancePercentage, minimumBufferMetresForReload, maximumBufferMetresForReload);

                if (polygonForLoadCheck == null)
                {
                    return false;
                }
                // A null check polygon counts as not contained, which forces a reload.
                return polygonForLoadCheck.Contains(currentBounds);
            }
            return false;
        }

        public async Task LoadMoreJobs(bool saveFilter = true)
        {
            // The flag, set under the lock, makes overlapping calls return at once instead of
            // fetching the same page twice.
            lock (_loadingMoreJobsLock)
            {
                if(_loadingMoreJobs) return;
                _loadingMoreJobs = true;
            }

            try
            {
                // Uses the filter last applied by LoadJobs and the current ListPage.
                var ac = await _jobForListService.GetListData(_listAppliedFilter, _sortOrder, ListPage, _listPageSize);
                JobsList ??= new List<JobListItemViewModel>();

                var jobListData = ac.ConvertAll(j =>
                    new JobListItemViewModel(j, _locationTrackingService,
                        _showPriorityForContract.ContainsKey(j.ContractID.GetValueOrDefault())
                            ? _showPriorityForContract[j.ContractID.GetValueOrDefault()]
                            : true,
                        listItem => ShowJobMenu(listItem),
                        _allowViewInspectionsOnAsset,
                        _allowViewJobsOnAsset,
                        allowContainerAdd: true,
                        isTablet: IsTablet) { ShowMarkerOnMap = true });
                // An empty page leaves JobsList untouched; the finally block still clears the
                // flag.
                if (jobListData.Count == 0) return;
                // A new list is built and assigned rather than appended in place, so the JobsList
                // setter runs.
                var jobsList = JobsList.ToList();
                jobsList.AddRange(jobListData);

                JobsList = jobsList;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers never see an exception from this
                // method.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetViewModel),
                    "Failed in LoadMoreJobs", ex, _fullSyncService.LastUsedHost);
            }
            finally
            {
                lock (_loadingMoreJobsLock)
                {
                    _loadingMoreJobs = false;
                }
            }
        }

        public async Task LoadJobs(JobAndCapitalWorkFilter filter, string loadingMessage = "Loading jobs...", bool saveFilter = true)
        {
            InfoText = "Loading...";

            // Marks the previous load as cancelled; its local function checks the flag after each
            // await and drops its results.
            if (_currentLoadJobs != null) _currentLoadJobs.Cancelled = true;

            var thisLoadJobsCall = new TaskCancel();
            _currentLoadJobs = thisLoadJobsCall;
            _listAppliedFilter = filter;

            if (saveFilter)
            {
                _filter = _listAppliedFilter;
            }
            
            // Paging and results reset before the fetch, so the list shows empty while loading.
            ListPage = 0;
            JobsList = null;
            JobCount = null;
            // The current location is written onto the caller's filter object itself, not a copy.
            filter.CurrentLatitude = _locationTrackingService.CurrentLocation?.Coordinates?.Latitude;
            filter.CurrentLongitude = _locationTrackingService.CurrentLocation?.Coordinates?.Longitude;

            // Fetches page ListPage and the total count, and assigns both only if this call is
            // still the latest.
            async Task LoadJobsAction()
            {
                var ac = await _jobForListService.GetListData(filter, _sortOrder, ListPage, _listPageSize);

                if (thisLoadJobsCall.Cancelled) return;
                var jobListFormsInspections = ac.ConvertAll(j =>
                    new JobListItemViewModel(j, _locationTrackingService,
                        _showPriorityForContract.ContainsKey(j.ContractID.GetValueOrDefault())
                            ? _showPriorityForContract[j.ContractID.GetValueOrDefault()]
                            : true,
                        listItem => ShowJobMenu(listItem),
                        _allowViewInspectionsOnAsset,
                        _allowViewJobsOnAsset,
                        allowContainerAdd: true,
                        isTablet: IsTablet));
                if (thisLoadJobsCall.Cancelled) return;
                var jobCountResult = await _jobForListService.GetCount(filter);

                if (thisLoadJobsCall.Cancelled) return;
                JobsList = jobListFormsInspections.ToList();
                JobCount = jobCountResult;
            }

            // The loading dialog appears only when the view is visible; the load runs either way.
            if (IsVisible)
            {
                using (_userDialogService.LoadingWithCatch(loadingMessage))
                {
                    await LoadJobsAction();
                }
            }
            else
            {
                await LoadJobsAction();
            }

            // The token is cleared only if no newer call has replaced it.
            if (_currentLoadJobs == thisLoadJobsCall) _currentLoadJobs = null;
        }
    }    
}
