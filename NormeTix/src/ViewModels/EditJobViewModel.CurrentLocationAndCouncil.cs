/*
 * Validates the asset and location part of a job, and fills asset details from the device's fix or
 * from a forced asset. It also sets the job's GPS point from the selected asset and manages
 * council and parent-asset selection. ValidateAssetCard reads the current selections and reports
 * the first failing field through InvalidField and InvalidMessage. SetJobGpsFromAssetDetails is
 * debounced through a shared cancellation source and ends in SetJobGps, which keeps the job's
 * fields, the bound values and the map target in step. Changing the council or the parent asset
 * type clears the lists and selections that depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Location;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using DatabaseValue = NormeTix.DatabaseValue;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Plugin.Permissions.Abstractions;
using MvvmCross.Plugin.Messenger;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {

        private bool ValidateAssetCard()
        {
            // The asset check comes first, and every later check runs only while
            // validationSucceeded is still true, so a missing asset stops all location checks.
            var validationSucceeded = ValidateField(SelectedAsset, Field.Asset, "Please select an asset");

            // The label is fetched once and reused, lower-cased, in several messages below.
            var distancePastDisplayedLabel = _termService.GetTerminology(TerminologyKey.DistancePast);

            // When ShowLocation is false, every location check is skipped, and only the asset and
            // classification checks apply.
            if (ShowLocation)
            {
                // The checks run in order and short-circuit. Only the first failing field sets
                // InvalidField and InvalidMessage.
                validationSucceeded = validationSucceeded &&
                                      (!CarriagewayDisplayed ||
                                       ValidateField(SelectedCarriageway, Field.Carriageway,
                                           "Please select a carriageway"));
                // A field that is not displayed counts as a pass, so it never blocks validation.
                validationSucceeded = validationSucceeded && (!PointDisplayed ||
                                                              ValidateField(SelectedStartPoint,
                                                                  Field.StartPoint,
                                                                  "Please select a Start " +
                                                                  _termService.GetTerminology(TerminologyKey.Point)));
                validationSucceeded = validationSucceeded && (!DistancePastDisplayed
                                                                  ? true
                                                                  : ValidateField<int?>(StartDistancePast,
                                                                      Field.StartDistancePast,
                                                                      "Please enter a Start " +
                                                                      distancePastDisplayedLabel.ToLower()));

                // The end point and end chainage are required only when the end location is shown.
                if (ShowEndLocation)
                {
                    validationSucceeded = validationSucceeded && (!PointDisplayed
                                                                      ? true
                                                                      : ValidateField(SelectedEndPoint,
                                                                          Field.EndPoint,
                                                                          "Please select an End " +
                                                                          _termService.GetTerminology(TerminologyKey
                                                                              .Point)));
                    validationSucceeded = validationSucceeded && (!DistancePastDisplayed
                                                                      ? true
                                                                      : ValidateField<int?>(EndDistancePast,
                                                                          Field.EndDistancePast,
                                                                          "Please enter an End " +
                                                                          distancePastDisplayedLabel.ToLower()));

                    // The final end check fails when ChainageTo ≤ ChainageFrom, so equal start and
                    // end chainages are rejected.
                    validationSucceeded = validationSucceeded &&
                                          ValidateField<int?>(EndDistancePast, Field.EndDistancePast,
                                              "The end " +
                                              _termService.GetTerminology(TerminologyKey.Point).ToLower() +
                                              " and " + distancePastDisplayedLabel.ToLower() +
                                              " must be past the start.", () =>
                                                  ChainageTo <=
                                                  ChainageFrom);
                }

                // The contract range check runs only after every field check has passed, and only
                // for linear asset types with chainage shown.
                if (validationSucceeded)
                {
                    if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                    {
                        if (SelectedAsset != null && DistancePastDisplayed)
                        {
                            // The contract range depends on direction. Forward uses from..to, and
                            // reverse uses the reverse to..from values as min..max.
                            var chainageRange = SelectedCarriageway == DatabaseValue.Carriageway.Forward
                                ? new ChainageRange
                                {
                                    Carriageway = SelectedCarriageway,
                                    MinChainage = SelectedAsset.ChainageFromForward,
                                    MaxChainage = SelectedAsset.ChainageToForward
                                }
                                : new ChainageRange
                                {
                                    Carriageway = SelectedCarriageway,
                                    MinChainage = SelectedAsset.ChainageToReverse,
                                    MaxChainage = SelectedAsset.ChainageFromReverse
                                };

                            // A missing ChainageFrom becomes -1, which is expected to fall outside
                            // the range.
                            if (!chainageRange.IsInRange(ChainageFrom ?? -1))
                            {
                                validationSucceeded = false;

                                // Only ChainageFrom is tested against the range, so this failure
                                // is flagged on the start chainage field.
                                InvalidField = Field.StartDistancePast;
                                InvalidMessage = "Please enter a " +
                                                  distancePastDisplayedLabel.ToLower() +
                                                  " that falls within the " +
                                                  _termService.GetTerminology(TerminologyKey.Contract) +
                                                  " boundaries";
                            }
                        }
                    }
                }

                // Council ranges are checked only when some are loaded; a null or empty list skips
                // this check.
                if (validationSucceeded &&
                    !_applicableCouncilChainageRanges.IsNullOrEmpty())
                {
                    if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear &&
                        DistancePastDisplayed)
                    {
                        var inRange = false;

                        // The ranges are tried in order and the loop stops at the first one that
                        // contains the start chainage. Falling in any one range is enough to pass.
                        foreach (var chainageRange in _applicableCouncilChainageRanges)
                        {
                            if (chainageRange.IsInRange(ChainageFrom ?? -1))
                            {
                                inRange = true;
                                break;
                            }
                        }

                        if (!inRange)
                        {
                            validationSucceeded = false;

                            InvalidField = Field.StartDistancePast;
                            InvalidMessage = "Please enter a " +
                                              distancePastDisplayedLabel.ToLower() +
                                              " that falls within the " +
                                              _termService.GetTerminology(TerminologyKey.Council) +
                                              " boundaries";
                        }
                    }
                }
            }

            // A classification road class is required in every case, including when the location
            // fields are hidden.
            if (validationSucceeded &&
                DeterminedClassification?.RoadClass == null)
            {
                validationSucceeded = false;

                // The message is shown against the start chainage when chainage is displayed, and
                // against the start point otherwise.
                InvalidField = DistancePastDisplayed ? Field.StartDistancePast : Field.StartPoint;
                InvalidMessage = "Could not find a classification at this location";
            }

            return validationSucceeded;
        }

        private async Task UseCurrentLocationCommandAction()
        {
            // The action is recorded for crash reports first. A true argument then asks for an
            // alert when no location is available.
            _crashReportingService.RecordAction("EditJobViewModel - UseCurrentLocationCommandAction",
                "EditJobViewModel");

            await UseCurrentLocation(true);
        }

        private async Task UseCurrentLocation(bool alertOnNoLocation, Asset forceAsset = null,
            List<int> forceContractRoadIds = null, List<int> forceAssetIds = null)
        {
            // Without a contract nothing is looked up, and the form is only validated again.
            if (SelectedContract == null)
            {
                Validate();
                return;
            }

            if (_locationTrackingService.CurrentLocation == null)
            {
                // With no GPS fix, a single forced asset is still applied, using the given road
                // when there is exactly one. An alert is shown afterwards if one was requested.
                if (forceAsset != null || forceAssetIds?.Any() == true && forceAssetIds.Count == 1)
                {
                    // A forced asset is applied only when no asset is selected yet, so an existing
                    // choice is kept.
                    if (SelectedAsset == null)
                    {
                        // forceAsset takes priority. When it is null, the condition above ensures
                        // that forceAssetIds has exactly one entry.
                        var assetId = forceAsset?._id ?? forceAssetIds[0];

                        if (forceContractRoadIds?.Any() == true && forceContractRoadIds.Count == 1)
                        {
                            // With exactly one forced road, the asset is looked up together with
                            // that road.
                            var assetAndRoad = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(assetId, forceContractRoadIds[0], false);

                            SelectedAsset = assetAndRoad;
                        }

                        if (SelectedAsset == null)
                        {
                            // If no asset was found, the asset is looked up on its own. It comes
                            // from the service when Assets is empty, and otherwise from the loaded
                            // list, where an unknown id leaves SelectedAsset null.
                            var assetWithContractRoad = Assets.Count == 0
                                ? await _assetWithContractRoadService.WithAssetId(assetId)
                                : Assets.FirstOrDefault(a => a.AssetID == assetId);

                            SelectedAsset = assetWithContractRoad;
                        }

                        if (SelectedAsset != null)
                        {
                            // The steps after a selection are awaited one at a time, in this
                            // order: the map jump, then classification and due date, then
                            // carriageways for the asset's road, then the parent asset and its
                            // expand setting, and last the task values taken from the asset.
                            await JumpToAsset(null, null, MapMarkerType.Point, false);

                            await SetClassificationResponseAndDueDate(null, null, null, null);

                            await PopulateRoadCarriageways(SelectedAsset.RoadID);

                            var assetForSelectedAsset = await FindParentAssetForSelectedAsset();

                            SelectAndProcessParentAsset(assetForSelectedAsset, false, false);

                            if (SelectedParentAsset != null)
                            {
                                await ExpandParentAssetAccordingToSetting();
                            }

                            await SetTaskValuesFromAsset();
                        }
                    }
                }

                // The alert is shown whether or not a forced asset was applied.
                if (alertOnNoLocation)
                {
                    await _userDialogService.AlertAsync(
                        "We can't currently determine your location, please confirm that you have enabled and permitted location services.",
                        "Location Unknown");
                }

                return;
            }

            // A known end chainage means the result is a line marker instead of a point.
            var markerType = ChainageTo == null ? MapMarkerType.Point : MapMarkerType.LineString;

            // The fix's latitude and longitude are passed on together with any forced asset, road
            // ids and asset ids and the chosen marker type.
            await UseLocationToFillAssetDetails(_locationTrackingService.CurrentLocation.Coordinates.Latitude,
                _locationTrackingService.CurrentLocation.Coordinates.Longitude, true, true, forceAsset,
                forceContractRoadIds, forceAssetIds, markerType);
        }


        /// <summary>
        /// Reads each location's WKB and compares every vertex of the supported geometry types with
        /// the given point, keeping the nearest one across all locations. The ref overload carries
        /// the running best distance and coordinate between calls.
        /// </summary>
        private NetTopologySuite.Geometries.Coordinate GetClosestCoordinate(
            List<AssetLocationWithWkb> assetLocations, double longitude,
            double latitude)
        {
            // One reader is reused for every location in the list.
            WKBReader reader = new WKBReader();
            // Starting at MaxValue means the first vertex always wins. An empty list, or one with
            // no supported geometry, returns null.
            double closestDistance = Double.MaxValue;
            NetTopologySuite.Geometries.Coordinate closestCoordinate = null;

            foreach (var assetLocation in assetLocations)
            {
                // Geometry types other than the five handled below, such as MultiPoint, add
                // nothing to the search.
                var geometry = reader.Read(assetLocation.LocationWkb);

                if (geometry is LineString ls)
                {
                    GetClosestCoordinate(ls.Coordinates, longitude, latitude, ref closestCoordinate,
                        ref closestDistance);
                }
                else if (geometry is Point pt)
                {
                    GetClosestCoordinate(pt.Coordinates, longitude, latitude, ref closestCoordinate,
                        ref closestDistance);
                }
                else if (geometry is MultiLineString mls)
                {
                    foreach (var lineString in mls.Geometries)
                    {
                        GetClosestCoordinate(lineString.Coordinates, longitude, latitude,
                            ref closestCoordinate,
                            ref closestDistance);
                    }
                }
                else if (geometry is Polygon p)
                {
                    // A polygon's Coordinates include the vertices of its outer ring and of any
                    // holes. Only vertices are compared, not edges, so a point inside a polygon
                    // still gets the polygon's nearest vertex.
                    GetClosestCoordinate(p.Coordinates, longitude, latitude, ref closestCoordinate,
                        ref closestDistance);
                }
                else if (geometry is MultiPolygon mp)
                {
                    foreach (var polygon in mp.Geometries)
                    {
                        GetClosestCoordinate(polygon.Coordinates, longitude, latitude, ref closestCoordinate,
                            ref closestDistance);
                    }
                }
            }

            return closestCoordinate;
        }

        /// <summary>
        /// This is a linear scan over every vertex, using planar distance in degrees. A vertex at
        /// exactly the current best distance keeps the earlier match.
        /// </summary>
        private void GetClosestCoordinate(NetTopologySuite.Geometries.Coordinate[] coordinates, double longitude,
            double latitude,
            ref NetTopologySuite.Geometries.Coordinate closestCoordinate, ref double closestDistance)
        {
            foreach (var coordinate in coordinates)
            {
                // The query point takes longitude as X and latitude as Y.
                var distance = coordinate.Distance(
                    new NetTopologySuite.Geometries.Coordinate(longitude, latitude));

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    // A copy is stored, so the returned coordinate is separate from the geometry's
                    // own instance.
                    closestCoordinate = new NetTopologySuite.Geometries.Coordinate(coordinate);
                }
            }
        }

        /// <summary>
        /// Timestamp minus now is negative for past fixes, so an old fix always passes the time
        /// test. For example, a fix 10 minutes old gives about -600 seconds and passes, while one 6
        /// minutes ahead gives 360 and is rejected.
        /// </summary>
        private void OnLocationMessage(LocationTrackingService.LocationMessage locationMessage)
        {
            // A fix is rejected when its accuracy is worse than 100, or when its timestamp lies
            // more than 300 seconds after the current time.
            if (locationMessage.Location == null ||
                locationMessage.Location.Coordinates.Accuracy > 100 ||
                (locationMessage.Location.Timestamp - DateTime.Now).TotalSeconds > 300
            )
            {
                _logService.AddLog(LogLevel.Info, "EditJobViewModel/OnLocationMessage",
                    $"LocationMessage is invalid, {locationMessage?.Location?.Coordinates?.Latitude} {locationMessage?.Location?.Coordinates?.Longitude}, {locationMessage?.Location.Coordinates.Accuracy}, {locationMessage?.Location.Timestamp}");

                return;
            }
        }

        /// <summary>
        /// The delay goes to Task.Delay, so it is given in milliseconds.
        /// </summary>
        private async Task SetJobGpsFromAssetDetails(int delay)
        {
            // Only the most recent call survives. Each call cancels the one before it, waits the
            // debounce delay, and checks for cancellation after every await.
            _setJobGpsCancellationToken?.Cancel();

            // The new source is stored in the shared field before the delay, so a later call can
            // cancel this run while it waits.
            var cancellationToken = new CancellationTokenSource();

            _setJobGpsCancellationToken = cancellationToken;

            // Cancelling does not cut the delay short; the flag is checked once the delay ends.
            await Task.Delay(delay);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The work runs on the thread pool. The token only stops the work from starting if it
            // was already cancelled, which is why the body keeps checking the token itself.
            await Task.Run(async () =>
            {
                LoadingLocation = true;

                if (cancellationToken.Token.IsCancellationRequested)
                {
                    return;
                }

                // Linear assets are located by carriageway, start point and chainage, and other
                // assets by their stored geometry.
                var linearAsset = AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;

                // A linear asset needs carriageway, start point and chainage before a GPS point
                // can be worked out. Without them, the job GPS is cleared.
                if (SelectedAsset == null || (linearAsset &&
                                              (SelectedCarriageway == null || SelectedStartPoint == null ||
                                               ChainageFrom == null)))
                {
                    // These job fields are set directly rather than through SetJobGps, so the
                    // bound values and the map target keep their earlier values in this case.
                    Job.GPSLat = null;
                    Job.GPSLong = null;
                }
                else
                {
                    if (cancellationToken.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (!linearAsset)
                    {
                        // The asset location service is resolved from the IoC container on every
                        // run.
                        var assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();

                        var filter = new AssetLocationFilter
                        {
                            AssetID = SelectedAsset.AssetID
                        };

                        var assetLocations = await assetLocationService.GetAssetLocations(filter, true);

                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (assetLocations != null && assetLocations.Count > 0)
                        {
                            // use the first location
                            var reader = new WKBReader();
                            // Only the first asset location is used. Geometry types with no
                            // handler clear the job GPS.
                            Geometry location = reader.Read(assetLocations[0].LocationWkb);

                            if (location is NetTopologySuite.Geometries.Point point)
                            {
                                // A point asset's latitude is shifted down by 0.000001 degrees
                                // before use.
                                SetJobGps(point.Coordinate.Y - 0.000001, point.Coordinate.X);
                            }
                            else if (location is Polygon polygon)
                            {
                                // The centroid of an empty geometry has no coordinate, and that
                                // gives a null GPS here.
                                var coordinate = polygon.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else if (location is MultiPolygon multiPolygon)
                            {
                                var coordinate = multiPolygon.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else if (location is MultiLineString multiLineString)
                            {
                                var coordinate = multiLineString.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else
                            {
                                SetJobGps(null, null);
                            }
                        }
                        else
                        {
                            SetJobGps(null, null);
                        }
                    }
                    else
                    {
                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        // The full asset record is fetched for the filter. SelectedCarriageway
                        // cannot be null here, because the branch above handles that case.
                        var locationFilter = new LocationFilter
                        {
                            Asset = await _assetService.Repository.FindAsync(SelectedAsset.AssetID),
                            Carriageway = SelectedCarriageway.Value,
                            Chainage = ChainageFrom
                        };

                        // The location detail is worked out from the start point and start
                        // chainage only.
                        var location =
                            await _locationService.GetLocationDetail(locationFilter, null,
                                SelectedStartPoint, false, true);

                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        // When no coordinate comes back, the job GPS keeps its previous value.
                        if (location?.Coordinate != null)
                        {
                            SetJobGps(location.Coordinate.Y, location.Coordinate.X);
                        }
                    }
                }

                LoadingLocation = false;
            }, cancellationToken.Token);
        }
        
        private void SetJobGps(double? latitude, double? longitude)
        {
            // The job stores decimals, while the bound values stay as doubles. The map follows
            // along, and null coordinates clear its target.
            Job.GPSLat = latitude == null ? (decimal?)null : (decimal)latitude;
            Job.GPSLong = longitude == null ? (decimal?)null : (decimal)longitude;
            
            JobGpsLat = latitude;
            JobGpsLong = longitude;
            
            if (latitude != null && longitude != null)
            {
                // MvxCoordinates needs non-null values, so the map is targeted only when both
                // coordinates exist.
                MapViewModel.NavigateToCoordinate = new MvxCoordinates { Latitude = latitude.Value, Longitude = longitude.Value };
            }
            else
            {
                MapViewModel.NavigateToCoordinate = null;
            }
        }

        /// <summary>
        /// Exposes PopulateCouncil without a forced reload, for callers that take a
        /// Func&lt;Task&gt;.
        /// </summary>
        public Func<Task> PopulateCouncilFunction => async () => await PopulateCouncil(false);

        public async Task PopulateCouncil(bool reload)
        {
            // Councils load only when the list is empty, unless reload is requested.
            if (reload || Councils.Count == 0)
            {
                CouncilLoading = true;

                // With no contract selected, the filter uses contract id 0.
                var filter = new CouncilFilter
                {
                    ContractIds = new[] { SelectedContract == null ? 0 : SelectedContract._id },
                    FilterOutNotPreferred = true
                };

                var councils = await _councilService.GetCouncils(filter);

                // A placeholder "No council" with id 0 is always placed first. CouncilSelected
                // treats id 0 the same as null.
                var council = new Council
                {
                    _id = 0,
                    Name = "No " + (_termService.GetTerminology(TerminologyKey.Council) ?? "council")
                };

                // GetCouncils must return a non-null list, because the placeholder is inserted
                // into it in place.
                councils.Insert(0, council);

                Councils = councils;

                // if there isn't still a council that matches the council we have selected, deselect it
                if (SelectedCouncil != null && Councils.All(c => c._id != SelectedCouncil._id))
                {
                    SelectedCouncil = null;
                }

                CouncilLoading = false;
            }
        }

        /// <summary>
        /// A null index clears the selection. An index outside Councils throws from the list
        /// indexer.
        /// </summary>
        public async Task CouncilSelected(int? index)
        {
            // The index refers to Councils, which includes the placeholder at index 0.
            await CouncilSelected(index == null ? null : Councils[index.Value]);
        }

        public async Task CouncilSelected(Council council)
        {
            _crashReportingService.RecordAction(
                $"{nameof(EditJobViewModel)} - {nameof(CouncilSelected)} - {council}",
                nameof(EditJobViewModel));

            // Changed is sticky: once it is set, selecting the same council again does not clear
            // it.
            Changed = Changed || SelectedCouncil != council;

            if (council == null || council?._id == 0)
            {
                SelectedCouncil = null;
            }
            else
            {
                SelectedCouncil = council;
            }

            // Changing council always clears the parent asset and asset lists and selections, even
            // when the same council is picked.
            ParentAssets.Clear();
            SelectedParentAsset = null;

            Assets.Clear();
            SelectedAsset = null;

            // Validation runs after the lists are cleared, so it sees no asset selected.
            Validate();
        }

        public async Task ToggleParentAsset(bool populate = true)
        {
            // Opening the panel can load the parent asset types, and it lines up the selected
            // parent asset with the selected asset's parent.
            ParentAssetAndTypeShowing = !ParentAssetAndTypeShowing;

            if (ParentAssetAndTypeShowing)
            {
                if (populate)
                {
                    await PopulateParentAssetType(false);
                }

                if (SelectedAsset != null)
                {
                    // The parent is looked up again only when the selected asset's parent id
                    // differs from the selected parent asset's id.
                    if (SelectedAsset?.AssetParentAssetID != SelectedParentAsset?.AssetID)
                    {
                        var assetProjectedParent = await FindParentAssetForSelectedAsset();

                        SelectAndProcessParentAsset(assetProjectedParent, false, false);
                    }
                }
            }
        }

        private async Task ExpandParentAssetAccordingToSetting()
        {
            // The stored setting is read, with false passed as the fallback value.
            var isSettingExpanded = await _dbSettingService.GetBooleanValue("Job Parent Asset Expanded", false);

            // The panel is toggled only when it differs from the stored setting, and without
            // repopulating, which avoids calling this method again.
            if (isSettingExpanded != ParentAssetAndTypeShowing)
            {
                await ToggleParentAsset(false);
            }
        }

        public Func<Task> PopulateParentAssetTypeFunction => async () => await PopulateParentAssetType(false);

        private async Task PopulateParentAssetType(bool reload = false)
        {
            // Parent types load only when an asset type is known, and only once unless reload is
            // set.
            if (reload || ParentAssetTypes.Count == 0)
            {
                if (AssetType != null)
                {
                    ParentAssetTypeLoading = true;

                    var types = await _assetTypeService.GetImmediateParentAssetTypes(AssetType._id);
                    // The types are sorted by name, and a null result leaves ParentAssetTypes
                    // null.
                    ParentAssetTypes = types?.OrderBy(at => at.Name)?.ToList();

                    // A single parent type is selected automatically and its picker is hidden.
                    if (ParentAssetTypes?.Count == 1)
                    {
                        await ParentAssetTypeSelected(ParentAssetTypes[0]);
                        ParentAssetTypeShowing = false;
                    }
                    else
                    {
                        ParentAssetTypeShowing = true;
                    }

                    // The expand setting is applied once, on the first population that finds any
                    // parent types.
                    if (!_parentAssetTypeHasBeenPopulated)
                    {
                        if (ParentAssetTypes?.Count > 0)
                        {
                            await ExpandParentAssetAccordingToSetting();
                        }
                    }

                    // The flag is set even when no types were found. In that case a later
                    // population that does find types no longer applies the expand setting.
                    _parentAssetTypeHasBeenPopulated = true;

                    ParentAssetTypeLoading = false;
                }
            }
        }

        public async Task ParentAssetTypeSelected(AssetType assetType)
        {
            _crashReportingService.RecordAction(
                $"{nameof(EditJobViewModel)} - {nameof(ParentAssetTypeSelected)} - {assetType}",
                nameof(EditJobViewModel));

            var changing = SelectedParentAssetType != assetType;
            // Changed can only go from false to true here.
            Changed |= changing;

            // A null type or an id of 0 clears the type and its parent asset list.
            if (assetType == null || assetType?._id == 0)
            {
                SelectedParentAssetType = null;

                ParentAssets.Clear();
                SelectedParentAsset = null;
            }
            else
            {
                SelectedParentAssetType = assetType;
            }

            // The parent assets are cleared again here on any change. This covers the case where
            // the type changes to another non-empty type.
            if (changing)
            {
                ParentAssets.Clear();
                SelectedParentAsset = null;
            }
        }

        /// <summary>
        /// Both delegates call their populate method with reload set to false.
        /// </summary>
        public Func<Task> PopulateParentAssetFunction => async () => await PopulateParentAsset(false);

        public Func<Task> PopulateParentAssetNoProximityFunction => async () => await PopulateParentAssetNoProximity(false);
    }
}
