/*
 * Draws the inspection being edited on the map and keeps those map items in step with its
 * chainages, status and tracking. Chainage ranges for a carriageway become line items through the
 * location service; these build up in the shared `_inspectionLocations` list and go to
 * `MapViewModel` under keys. A redraw runs in a set order: the current direction's lines replace
 * the list, the other direction's uncovered section is appended, the map is re-centred on the
 * first item, start/end markers are added or removed, and tracking lines are rebuilt.
 * `RecalculateChainages` snaps `ChainageFrom`/`ChainageTo` to the drawn geometry, and
 * `RefreshInspection` restyles existing items when the status changes.
 */
using System;

using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.Linq;
using MvvmCross.Plugin.Location;
using NormeTix.Services;
using System.Drawing;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.Models;
using System.Collections.Generic;
using NormeTix.LocalModels;
using NetTopologySuite.Geometries;
using DatabaseValue = NormeTix.DatabaseValue;
using Point = NetTopologySuite.Geometries.Point;
using AutoMapper;
using NormeTix.Extensions;
using MvvmCross.IoC;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Roads;
using MvvmCross;
using System.Drawing.Imaging;
using System.Linq.Expressions;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Points;
using NormeTix.Models.Composite;
using static NormeTix.ViewModels.InspectionMapViewModel;
using System.Collections.Concurrent;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Sets the start chainage from the device's current position on the selected asset.
        /// `DeterminingClosestChainageFrom` is true only while `UseLocationToDetermineChainage`
        /// runs, so bound views can show progress. The marker type passed is `End` only when
        /// `ShowEndLocation` is set, otherwise `None`.
        /// </summary>
        private async Task DetermineClosestChainageFromOnSelectedAsset()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - DetermineClosestChainageFromOnSelectedAsset", nameof(EditInspectionViewModel));

            // The null-conditional chain gives null when the tracking service, its current
            // location or its coordinates are missing; the method then returns without touching
            // the busy flag.
            var coordinates = _locationTrackingService?.CurrentLocation?.Coordinates;
            if (coordinates == null)
            {
                return;
            }

            DeterminingClosestChainageFrom = true;

            await UseLocationToDetermineChainage(coordinates.Latitude, coordinates.Longitude, true, ShowEndLocation ? MapMarkerType.End : MapMarkerType.None, SelectedAsset, AssetType._id);
            DeterminingClosestChainageFrom = false;
        }

        /// <summary>
        /// Counterpart of the start-chainage method for the end chainage: it sets
        /// `DeterminingClosestChainageTo` around the call and always passes
        /// `MapMarkerType.LineEnd`.
        /// </summary>
        private async Task DetermineClosestChainageToOnSelectedAsset()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - DetermineClosestChainageToOnSelectedAsset", nameof(EditInspectionViewModel));

            var coordinates = _locationTrackingService?.CurrentLocation?.Coordinates;
            if (coordinates == null)
            {
                return;
            }

            DeterminingClosestChainageTo = true;
            await UseLocationToDetermineChainage(coordinates.Latitude, coordinates.Longitude, true, MapMarkerType.LineEnd, SelectedAsset, AssetType._id);
            DeterminingClosestChainageTo = false;
        }

        /// <summary>
        /// Turns one carriageway's chainage range into inspection line items and adds them to the
        /// map. A missing `chainageFrom` draws nothing, while a null `chainageTo` is passed on
        /// unchanged as the range maximum. The colour comes from `IsNewInspection` and
        /// `CurrentInspectionStatus`, not from the `inspectionStatus` parameter; that parameter is
        /// only stamped onto the items.
        /// </summary>
        private async Task AddInspectionToMapForDirectionByChainage(int assetID, int? inspectionID, string inspectionUniqueID, int inspectionGroupID, InspectionStatus inspectionStatus, DatabaseValue.Carriageway carriageway, int? chainageFrom, int? chainageTo,
            bool clearInspectionLines, bool resetBounds)
        {
            if (!chainageFrom.HasValue)
            {
                return;
            }

            var colour = IsNewInspection ? Colour.NormeTixGreen : GetStatusColour(CurrentInspectionStatus);
            // The list holds a single range, so every item returned belongs to `carriageway`;
            // `CanEditLocation`, the colour and `DefaultLengthForNewAsset` are forwarded as they
            // are.
            var inspectionLocations = await _locationService.GetMapItemsForRanges<InspectionMapItemViewModel>(assetID,
                new List<ChainageRange>()
                {
                    new ChainageRange() { Carriageway = carriageway, MinChainage = chainageFrom, MaxChainage = chainageTo }
                },
                CanEditLocation, colour, DefaultLengthForNewAsset);
            // Each item gets the inspection's IDs and status, so `RefreshInspection` can later
            // find it by `UniqueID` or `_id`.
            inspectionLocations.ForEach(mapItem =>
            {
                mapItem.InspectionID = inspectionID;
                mapItem.InspectionUniqueID = inspectionUniqueID;
                mapItem.InspectionGroupID = inspectionGroupID;
                mapItem.InspectionStatus = inspectionStatus;
            });

            await AddInspectionMapItems(inspectionLocations, resetBounds, clearInspectionLines);
        }

        /// <summary>
        /// Accumulates line items in `_inspectionLocations` and pushes the whole list to the map.
        /// When `clearInspectionLines` is true, the new items replace everything drawn before; when
        /// false, they are appended. This is how the other direction's section joins the current
        /// direction's lines under one key.
        /// </summary>
        private async Task AddInspectionMapItems(List<InspectionMapItemViewModel> mapItems, bool resetBounds, bool clearInspectionLines)
        {
            if (clearInspectionLines)
            {
                _inspectionLocations.Clear();
            }
            // After a clear, the current direction's items come first, so `SetNavigationLocation`,
            // which reads index 0, centres on them.
            _inspectionLocations.AddRange(mapItems);

            // The full accumulated list is sent each time, not only the new items, so the map key
            // always reflects the whole of `_inspectionLocations`.
            await MapViewModel.SetItemsForKey(InspectionLocationsMapKey, _inspectionLocations, resetBounds: resetBounds);

            SetNavigationLocation();
        }

        /// <summary>
        /// Restyles the map after an inspection's status changes. An unchanged status returns at
        /// once. A null incoming status is not copied into `CurrentInspectionStatus`, but the
        /// matching items are still updated. If no drawn item belongs to the inspection, nothing is
        /// redrawn.
        /// </summary>
        public async Task RefreshInspection(InspectionMapViewModel.InspectionWithStatus inspectionWithStatus, bool refreshAll)
        {
            if (inspectionWithStatus.InspectionStatus == CurrentInspectionStatus)
            {
                return;
            }

            if (inspectionWithStatus.InspectionStatus.HasValue)
            {
                CurrentInspectionStatus = inspectionWithStatus.InspectionStatus;
            }

            // Matches on `UniqueID` only when the item has one, so items without a `UniqueID` can
            // still match by numeric `_id`.
            var inspectionMapItems = _inspectionLocations.Where(i => (i.InspectionUniqueID != null && i.InspectionUniqueID == inspectionWithStatus.Inspection.UniqueID)
                                || i.InspectionID == inspectionWithStatus.Inspection._id).ToList();

            if (inspectionMapItems.Any())
            {
                foreach (var inspectionMapItem in inspectionMapItems)
                {
                    // Stores the UI form of the status; for example, `Recommenced` becomes
                    // `Running`.
                    inspectionMapItem.InspectionStatus = GetUIStatus(inspectionWithStatus.InspectionStatus);
                    inspectionMapItem.InspectionID = inspectionWithStatus?.Inspection?._id;
                    inspectionMapItem.OtherDirectionInspectionID = inspectionWithStatus?.Inspection?.OtherDirectionInspectionID;
                }

                // Only linear asset types are redrawn from chainages; any other spatial type,
                // including a null `AssetType`, goes to `LoadNonLinearAsset`.
                if (AssetType?.SpatialType != null && AssetType.SpatialType == (int?)DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    // `refreshAll` redraws both directions, the end markers and the tracking lines
                    // through `UpdateInspectionLinesOnMap`, keeping the current map bounds.
                    if (refreshAll)
                    {
                        await UpdateInspectionLinesOnMap(false);
                    }
                    else
                    {
                        // Redraws just this inspection's own range with `clearInspectionLines`
                        // true, which also drops any other-direction lines already drawn. Null
                        // asset ID, group ID or carriageway become 0 through `GetValueOrDefault`.
                        await AddInspectionToMapForDirectionByChainage(inspectionWithStatus.Inspection.AssetID.GetValueOrDefault(), inspectionWithStatus.Inspection._id, inspectionWithStatus.Inspection.UniqueID, inspectionWithStatus.Inspection.InspectionGroupID.GetValueOrDefault(), GetUIStatus(inspectionWithStatus.InspectionStatus), (DatabaseValue.Carriageway)inspectionWithStatus.Inspection.Carriageway.GetValueOrDefault(),
                            inspectionWithStatus.Inspection.ChainageFrom, inspectionWithStatus.Inspection.ChainageTo, true, false);
                    }
                }
                else
                {
                    await LoadNonLinearAsset();
                }
            }
        }

        /// <summary>
        /// Builds tracking map items for one inspection: a base item for the inspection plus one
        /// per child inspection, all at `ZIndex` 100. Every child item still carries the parent as
        /// its `Inspection` but its own IDs. The stored tracking rows for the parent's `UniqueID`
        /// are then added to that list by the tracking service, one concurrent task per row.
        /// </summary>
        public async Task UpdateTrackingLinesForInspection(List<Models.Point> allPointsInRoute, List<InspectionLocation> allInspectionLocations, Inspection inspection)
        {
            var inspectionTrackingViewModelList = new List<InspectionMapItemViewModel>
            {
                new InspectionMapItemViewModel
                {
                    Inspection = inspection,
                    InspectionID = inspection._id,
                    InspectionUniqueID = inspection.UniqueID,
                    OtherDirectionInspectionID = inspection.OtherDirectionInspectionID,
                    OtherDirectionInspectionUniqueID = inspection.OtherDirectionInspectionUniqueID,
                    AssetTypePrefix = AssetType.Prefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType.SpatialType,
                    MapId = inspection._id,
                    AssetTypeId = AssetType._id,
                    InspectionStatus = GetUIStatus(CurrentInspectionStatus),
                    AssetName = SelectedAsset.ToString(),
                    ZIndex = 100
                }
            };

            // `IsNullOrEmpty` lets a null `ChildInspections` simply skip the child items.
            if (!ChildInspections.IsNullOrEmpty())
            {
                foreach (var childInspection in ChildInspections)
                {
                    inspectionTrackingViewModelList.Add(new InspectionMapItemViewModel
                    {
                        Inspection = inspection,
                        InspectionID = childInspection._id,
                        InspectionUniqueID = childInspection.UniqueID,
                        OtherDirectionInspectionID = childInspection.OtherDirectionInspectionID,
                        OtherDirectionInspectionUniqueID = childInspection.OtherDirectionInspectionUniqueID,
                        AssetTypePrefix = AssetType.Prefix,
                        AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType.SpatialType,
                        MapId = childInspection._id,
                        AssetTypeId = AssetType._id,
                        InspectionStatus = GetUIStatus(CurrentInspectionStatus),
                        AssetName = SelectedAsset.ToString(),
                        ZIndex = 100
                    });
                }
            }

            var inspectionTrackingDbListViewModel = await _inspectionTrackingRepository.WhereAsync(it =>
                it.InspectionUniqueID == inspection.UniqueID);

            // When no route points are supplied, the road's points are loaded; this requires
            // `inspection.RoadID` to have a value, or `.Value` throws.
            if (allPointsInRoute == null)
            {
                var points = await _pointService.GetPoints(new PointFilter()
                {
                    RoadIds = new List<int>()
                    {
                        inspection.RoadID.Value
                    }
                });

                // An empty or null result leaves `_roadPoints` at its previous value instead of
                // overwriting it.
                if (!points.IsNullOrEmpty())
                {
                    _roadPoints = points;
                }
            }

            // Locations are looked up by the inspection's numeric `_id`, while the tracking rows
            // were matched on `UniqueID`.
            var inspectionLocations = await _inspectionForListService.GetLocationsForInspectionID(inspection._id);

            // `Select` is lazy, so the service calls start only when `Task.WhenAll` enumerates
            // them. All of them share the same list. `WhenAll` finishes when every task has
            // finished and faults if any of them fails.
            var inspectionTrackingTasks = inspectionTrackingDbListViewModel
                .Select(inspectionTracking => _inspectionTrackingService.AddInspectionTrackingToList(inspectionTrackingViewModelList,
                                                                                                     inspectionLocations,
                                                                                                     inspectionTracking,
                                                                                                     allPointsInRoute));

            await Task.WhenAll(inspectionTrackingTasks);
        }

        /// <summary>
        /// Rebuilds every tracking line for the inspection's group and sends it to the map under
        /// `InspectionTrackingMapKey`. Without a road or an inspection group, nothing is done.
        /// Callers may pass tracking rows and road points they already hold; each null argument is
        /// loaded here instead.
        /// </summary>
        public async Task UpdateAllTrackingLinesOnMap(List<InspectionTracking> trackingEntities = null, List<Models.Point> allPoints = null)
        {
            if (Inspection.RoadID == null || Inspection.InspectionGroupID == null)
            {
                return;
            }

            // The filter covers the whole inspection group across asset types, including
            // other-direction and quick inspections, so tracking rows can be joined to any
            // location in the group.
            var filter = new InspectionFilter
            {
                AllAssetTypes = true,
                InspectionGroupID = Inspection.InspectionGroupID,
                IncludeOtherDirectionInspections = true,
                IncludeQuickInspections = true,
            };

            // Same base-item layout as `UpdateTrackingLinesForInspection`, built from the current
            // `Inspection`, `AssetType` and `SelectedAsset`, so all three must be set.
            var inspectionTrackingViewModelList = new List<InspectionMapItemViewModel>
            {
                new InspectionMapItemViewModel
                {
                    Inspection = Inspection,
                    InspectionID = Inspection._id,
                    InspectionUniqueID = Inspection.UniqueID,
                    OtherDirectionInspectionID = Inspection.OtherDirectionInspectionID,
                    OtherDirectionInspectionUniqueID = Inspection.OtherDirectionInspectionUniqueID,
                    AssetTypePrefix = AssetType.Prefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType.SpatialType,
                    MapId = Inspection._id,
                    AssetTypeId = AssetType._id,
                    InspectionStatus = GetUIStatus(CurrentInspectionStatus),
                    AssetName = SelectedAsset.ToString(),
                    ZIndex = 100
                }
            };

            if (!ChildInspections.IsNullOrEmpty())
            {
                foreach (var childInspection in ChildInspections)
                {
                    inspectionTrackingViewModelList.Add(new InspectionMapItemViewModel
                    {
                        Inspection = Inspection,
                        InspectionID = childInspection._id,
                        InspectionUniqueID = childInspection.UniqueID,
                        OtherDirectionInspectionID = childInspection.OtherDirectionInspectionID,
                        OtherDirectionInspectionUniqueID = childInspection.OtherDirectionInspectionUniqueID,
                        AssetTypePrefix = AssetType.Prefix,
                        AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType.SpatialType,
                        MapId = childInspection._id,
                        AssetTypeId = AssetType._id,
                        InspectionStatus = GetUIStatus(CurrentInspectionStatus),
                        AssetName = SelectedAsset.ToString(),
                        ZIndex = 100
                    });
                }
            }

            // With no rows supplied, rows are fetched for the parent and child `UniqueID`s. For
            // example, a parent `"A"` with children `"B"` and one without a `UniqueID` queries
            // `["A","B"]`.
            if (trackingEntities == null)
            {
                var inspectionUniqueIDs = inspectionTrackingViewModelList.Where(i => i.InspectionUniqueID != null).Select(i => i.InspectionUniqueID).ToList();

                trackingEntities = await _inspectionTrackingRepository.WhereAsync(it =>
                    inspectionUniqueIDs.Contains(it.InspectionUniqueID));
            }

            // With no tracking rows, or no group locations, the list still holds the base items
            // and is still sent to the map below.
            if (!trackingEntities.IsNullOrEmpty())
            {
                var inspectionLocations = await _inspectionForListService.GetInspectionLocations(filter, null, false, false, true);

                if (inspectionLocations != null)
                {
                    if (allPoints == null)
                    {
                        // Road points are loaded only when rows and locations both exist, and this
                        // requires `Inspection.RoadID`, which the first guard already checked.
                        allPoints = await _pointService.GetPoints(new PointFilter()
                        {
                            RoadIds = new List<int>()
                            {
                                Inspection.RoadID.Value
                            }
                        });
                    }

                    var inspectionTrackingTasks = trackingEntities
                        .Select(inspectionTracking => _inspectionTrackingService.AddInspectionTrackingToList(inspectionTrackingViewModelList,
                                                                                                             inspectionLocations,
                                                                                                             inspectionTracking,
                                                                                                             allPoints));

                    await Task.WhenAll(inspectionTrackingTasks);
                }
            }

            // This call is reached on every path past the first guard, so the map key is refreshed
            // even when no tracking was added.
            await MapViewModel.SetItemsForKey(InspectionTrackingMapKey, inspectionTrackingViewModelList, false, false, null, null, false, null);
        }

        /// <summary>
        /// Maps a stored inspection status to the UI status. A null status is treated as a new
        /// inspection, and `Planned` also maps to `NewInspection`. `Started` and `Recommenced` both
        /// become `Running`, so the UI cannot tell them apart. Any value outside the listed cases
        /// becomes `Unknown`.
        /// </summary>
        private InspectionStatus GetUIStatus(DatabaseValue.InspectionStatus? inspectionStatus)
        {

            if (inspectionStatus != null)
            {
                switch (inspectionStatus)
                {
                    case DatabaseValue.InspectionStatus.Planned: return InspectionStatus.NewInspection;
                    case DatabaseValue.InspectionStatus.Started: return InspectionStatus.Running;
                    case DatabaseValue.InspectionStatus.Paused: return InspectionStatus.Paused;
                    case DatabaseValue.InspectionStatus.Recommenced: return InspectionStatus.Running;
                    case DatabaseValue.InspectionStatus.Completed: return InspectionStatus.Completed;
                    default:
                        return InspectionStatus.Unknown;
                }
            }

            return InspectionStatus.NewInspection;
        }

        /// <summary>
        /// Centres the map on the first item in `_inspectionLocations`, which after a redraw is the
        /// current direction's first line. NetTopologySuite stores longitude in `X` and latitude in
        /// `Y`, so for `X` 151.2 and `Y` -33.8 the map goes to latitude -33.8, longitude 151.2. A
        /// point uses its own coordinate, a line its first vertex and a polygon its centroid. Other
        /// geometry types, a null geometry or an empty list leave the navigation target unchanged.
        /// </summary>
        private void SetNavigationLocation()
        {
            if (_inspectionLocations.Count > 0)
            {
                var firstInspectionLocation = _inspectionLocations[0];

                Coordinate coordinate = null;

                switch (firstInspectionLocation.LocationGeometry)
                {
                    case Point p:
                        coordinate = p.Coordinate;
                        break;
                    case LineString l:
                        coordinate = l.Coordinates[0];
                        break;
                    case MultiLineString ml:
                        // Navigate to first coordinate of first line
                        coordinate = ml.Geometries[0].Coordinates[0];
                        break;
                    case Polygon p:
                        coordinate = p.Centroid.Coordinate;
                        break;
                }

                if (coordinate != null)
                {
                    MapViewModel.NavigateToCoordinate = new MvxCoordinates
                    {
                        Latitude = coordinate.Y,
                        Longitude = coordinate.X
                    };
                }
            }
        }

        /// <summary>
        /// Adds draggable start and end markers for the current carriageway's lines and switches
        /// all drawn items into edit mode. It does nothing for non-linear or missing asset types,
        /// or when nothing is drawn.
        /// </summary>
        private async Task AddLineEndPoints()
        {
            if (AssetType == null || _inspectionLocations.Count == 0 || AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                return;
            }

            // Other-direction lines are filtered out, so the markers sit only on the current
            // carriageway's lines.
            var inspectionLines = _inspectionLocations.Where(il => (int?)il.Carriageway == Inspection.Carriageway).ToList();

            if (inspectionLines.Count == 0)
            {
                return;
            }

            // The start marker uses the first vertex of the first line; `Y` is passed as latitude
            // and `X` as longitude.
            if (inspectionLines[0].LocationGeometry is LineString firstLine)
            {
                _inspectionStartMarker = GetInspectionEndPointMarkerGPS(firstLine[0].Y, firstLine[0].X, MapMarkerType.LineStart);
            }

            // The end marker uses the last vertex of the last matching line, so a range split into
            // several lines gets one marker at each outer end.
            if (inspectionLines[inspectionLines.Count - 1].LocationGeometry is LineString lastLine)
            {
                _inspectionEndMarker = GetInspectionEndPointMarkerGPS(lastLine[lastLine.Coordinates.Length - 1].Y, lastLine[lastLine.Coordinates.Length - 1].X, MapMarkerType.LineEnd);
            }

            // The markers are sent to the map only as a pair, under the
            // `"InspectionStartEndPoints"` key that `RemoveLineEndPoints` clears.
            if (_inspectionStartMarker != null && _inspectionEndMarker != null)
            {
                await MapViewModel.SetItemsForKey("InspectionStartEndPoints", new List<AssetMapItemViewModel> { _inspectionStartMarker, _inspectionEndMarker });
            }

            // Edit mode is set on every drawn item, including other-direction lines, and the list
            // is sent again so the map picks up the flag.
            _inspectionLocations.ForEach(i => i.EditMode = true);

            await MapViewModel.SetItemsForKey(InspectionLocationsMapKey, _inspectionLocations);
        }

        /// <summary>
        /// Reverses `AddLineEndPoints`: it drops both markers, removes their map key and takes
        /// every drawn item out of edit mode before resending the list.
        /// </summary>
        private async Task RemoveLineEndPoints()
        {
            _inspectionStartMarker = null;
            _inspectionEndMarker = null;
            MapViewModel.RemoveItems("InspectionStartEndPoints");

            _inspectionLocations.ForEach(i => i.EditMode = false);

            await MapViewModel.SetItemsForKey(InspectionLocationsMapKey, _inspectionLocations);
        }


        /// <summary>
        /// Redraws the current inspection's lines only while `_allowLoadInspectionLinesOnMap` is
        /// true. A linear asset also needs a direction and either a start chainage or `EntireRoad`;
        /// if one of these is missing, nothing is drawn. Non-linear assets go to
        /// `LoadNonLinearAsset`.
        /// </summary>
        private async Task UpdateInspectionLinesOnMap(bool resetBounds = true)
        {
            if (!_allowLoadInspectionLinesOnMap)
            {
                return;
            }

            if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && Direction != null && (ChainageFrom != null || EntireRoad))
            {
                // A missing start falls back to the asset's start on that carriageway. For
                // example, with `Forward`, no `ChainageFrom` and `ChainageFromForward` 0, the
                // start is 0. Any direction other than `Forward` takes the reverse chainages.
                var fromChainage = ChainageFrom ?? (Direction == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse);
                // With `ShowEndLocation` off, the end is null, so only the start is passed on;
                // with it on, a missing `ChainageTo` falls back to the carriageway's end chainage.
                int? toChainage = ShowEndLocation ? ChainageTo ?? (Direction == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse) : (int?)null;

                // Drawing the current direction with the clear flag empties `_inspectionLocations`
                // first, so the closest-range lookup below sees only this direction's lines.
                await AddInspectionToMapForDirectionByChainage(SelectedAsset.AssetID, Inspection._id, Inspection.UniqueID, Inspection.InspectionGroupID.GetValueOrDefault(), UIInspectionStatus, Direction.Value, fromChainage, toChainage, true, resetBounds);

                // Both ID matches are grouped, so either one counts only when the child's Status
                // is 0.
                var otherDirectionInspection = ChildInspections.Find(i => (i.OtherDirectionInspectionUniqueID == Inspection.UniqueID || i.OtherDirectionInspectionID == Inspection._id) && i.Status == (int)DatabaseValue.Status.Active);
                if (otherDirectionInspection != null)
                {
                    // Just show the section not covered by the current direction
                    var otherDirection = Direction == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;

                    ChainageRange otherDirectionChainage = null;

                    // For a whole-road inspection, the other carriageway's full chainage span is
                    // drawn instead of a computed range.
                    if (EntireRoad)
                    {
                        otherDirectionChainage = new ChainageRange
                        {
                            MinChainage = otherDirection == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse,
                            MaxChainage = otherDirection == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse
                        };
                    }
                    else
                    {
                        // Requires `SelectedAsset.ContractRoadID` to have a value; a missing
                        // `ContractID` is passed as 0.
                        otherDirectionChainage = await _locationService.GetClosestChainageRangeForOtherDirection(_inspectionLocations, otherDirection, 
                            SelectedAsset.AssetID, SelectedAsset.RoadID, AssetType._id, RangeForNearbyAsset, ContractID ?? 0,
                            SelectedAsset.ContractRoadID.Value);
                    }

                    // A null range from the location service means no other-direction section is
                    // drawn.
                    if (otherDirectionChainage != null)
                    {
                        // The clear flag is false, so these items are appended after the current
                        // direction's lines rather than replacing them.
                        await AddInspectionToMapForDirectionByChainage(SelectedAsset.AssetID, Inspection._id, Inspection.UniqueID, Inspection.InspectionGroupID.GetValueOrDefault(), UIInspectionStatus, otherDirection, otherDirectionChainage.MinChainage, otherDirectionChainage.MaxChainage, false, resetBounds);
                    }
                }

                // Run again after both directions are added, so the map still centres on index 0,
                // the current direction's start.
                SetNavigationLocation();

                // Markers are removed when the range covers the whole road or the location cannot
                // be edited; otherwise they are drawn and the lines enter edit mode.
                if (EntireRoad || !CanEditLocation)
                {
                    await RemoveLineEndPoints();
                }
                else
                {
                    await AddLineEndPoints();
                }

                // Tracking lines are rebuilt last, after both directions and the markers are in
                // place.
                await UpdateAllTrackingLinesOnMap();
            }
            else if (AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                await LoadNonLinearAsset();
            }
        }

        /// <summary>
        /// Builds a draggable, non-tappable point marker of the given type. The `Coordinate` takes
        /// longitude before latitude, and the asset type ID falls back to 0 when `AssetType` is
        /// null.
        /// </summary>
        private AssetMapItemViewModel GetInspectionEndPointMarkerGPS(double latitude, double longitude, MapMarkerType markerType)
        {
            return new AssetMapItemViewModel
            {
                LocationGeometry = new Point(new Coordinate(longitude, latitude)),
                AssetTypeId = AssetType?._id ?? 0,
                Draggable = true,
                MarkerType = markerType,
                TappableOnMap = false
            };
        }

        /// <summary>
        /// Draws both carriageways of the selected asset under `"ContractAssetLocations"` and
        /// returns the items it drew. On any exception the failure is logged as critical to both
        /// the server and the local log, and null is returned, so callers must handle a null list.
        /// </summary>
        public async Task<List<AssetMapItemViewModel>> LoadContractAssetOntoMap(int assetID, bool resetBounds = false)
        {
            try
            {
                // The reverse range runs from `ChainageToReverse` up to `ChainageFromReverse`, the
                // same pairing used for reverse chainages throughout the redraw methods.
                var chainageRanges = new List<ChainageRange>()
                {
                    new ChainageRange() { Carriageway = DatabaseValue.Carriageway.Forward, MinChainage = SelectedAsset.ChainageFromForward, MaxChainage = SelectedAsset.ChainageToForward },
                    new ChainageRange() { Carriageway = DatabaseValue.Carriageway.Reverse, MinChainage = SelectedAsset.ChainageToReverse, MaxChainage = SelectedAsset.ChainageFromReverse }
                };

                var mapItems = await _locationService.GetMapItemsForRanges<AssetMapItemViewModel>(assetID, chainageRanges, false, null, 0);

                await MapViewModel.SetItemsForKey("ContractAssetLocations", mapItems, resetBounds: resetBounds);

                return mapItems;
            }
            catch (Exception ex)
            {
                // `IFullSyncService` is resolved only on the failure path, to supply the last host
                // for the log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel), "Failed LoadContractAssetOntoMap", ex, fullSyncService.LastUsedHost, true, null, null);
            }

            return null;
        }

        /// <summary>
        /// Snaps the chainages to the geometry currently drawn, redraws it and raises
        /// `ChainageChanged`. With no selected asset, nothing happens and no event is raised.
        /// </summary>
        private async Task RecalculateChainages()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - RecalculateChainages", nameof(EditInspectionViewModel));

            if (SelectedAsset != null)
            {
                // Needs `Direction` to have a value, because `Direction.Value` is read for the
                // lookup; the lookup is based on the lines in `_inspectionLocations`.
                if (!EntireRoad && ChainageFrom != null)
                {
                    var closestChainages = await _locationService.GetClosestChainageRangeForOtherDirection(_inspectionLocations, Direction.Value,
                        SelectedAsset.AssetID, SelectedAsset.RoadID, AssetType._id, RangeForNearbyAsset, ContractID ?? 0,
                        SelectedAsset.ContractRoadID.Value);

                    if (closestChainages != null)
                    {
                        // The flag stays set only while both chainages are assigned and the
                        // selected points are updated, and is cleared afterwards; code that reads
                        // it can tell these assignments apart from user edits.
                        _cancelUpdateLocationFromChainage = true;
                        ChainageFrom = closestChainages.MinChainage;
                        ChainageTo = closestChainages.MaxChainage;
                        // `ChainageFrom.Value` requires the returned `MinChainage` to be non-null;
                        // `ChainageTo` may be null.
                        await SetSelectedPointsAndDistancePast(ChainageFrom.Value, ChainageTo);
                        _cancelUpdateLocationFromChainage = false;
                    }
                }
                else if (EntireRoad)
                {
                    // For a whole-road inspection, the chainages are set to the carriageway's full
                    // span; `Reverse` uses `ChainageToReverse` to `ChainageFromReverse`, and any
                    // other direction uses the forward span.
                    _cancelUpdateLocationFromChainage = true;
                    ChainageFrom = Direction == DatabaseValue.Carriageway.Reverse ? SelectedAsset.ChainageToReverse : SelectedAsset.ChainageFromForward;
                    ChainageTo = Direction == DatabaseValue.Carriageway.Reverse ? SelectedAsset.ChainageFromReverse : SelectedAsset.ChainageToForward;
                    _cancelUpdateLocationFromChainage = false;
                }

                // The redraw keeps the current bounds and runs even when the lookup returned null
                // and the chainages were left unchanged.
                await LoadInspectionGeometryOntoMap(false);

                ChainageChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Draws the inspection geometry with the same steps as `UpdateInspectionLinesOnMap`:
        /// current direction first with a clear, then the other direction's section appended, then
        /// re-centring, end markers and tracking lines.
        /// </summary>
        private async Task LoadInspectionGeometryOntoMap(bool resetBounds)
        {
            if (!_allowLoadInspectionLinesOnMap)
            {
                return;
            }

            if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear &&
                Direction != null && (ChainageFrom != null || EntireRoad))
            {
                // Same start fallback as the line redraw: `Forward` takes `ChainageFromForward`,
                // and any other direction takes `ChainageToReverse`.
                var fromChainage = ChainageFrom ?? (Direction == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse);
                int? toChainage = ShowEndLocation ? ChainageTo ?? (Direction == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse) : (int?)null;

                await AddInspectionToMapForDirectionByChainage(SelectedAsset.AssetID, Inspection._id, Inspection.UniqueID, Inspection.InspectionGroupID.GetValueOrDefault(), UIInspectionStatus, Direction.Value, fromChainage, toChainage, true, resetBounds);

                // As in UpdateInspectionLinesOnMap, both ID matches are grouped here, so either
                // one counts only when the child's Status is 0.
                var otherDirectionInspection = ChildInspections.Find(i => (i.OtherDirectionInspectionUniqueID == Inspection.UniqueID || i.OtherDirectionInspectionID == Inspection._id) && i.Status == (int)DatabaseValue.Status.Active);
                if (otherDirectionInspection != null)
                {
                    // Just show the section not covered by the current direction

                    var otherDirection = Direction == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                    // Stays null if the location service finds no range, and then nothing is
                    // appended for the other direction.
                    ChainageRange otherDirectionChainage = null;

                    if (EntireRoad)
                    {
                        otherDirectionChainage = new ChainageRange
                        {
                            MinChainage = otherDirection == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse,
                            MaxChainage = otherDirection == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse
                        };
                    }
                    else
                    {
                        // The lookup reads `_inspectionLocations` after the clearing call above,
                        // so it compares against the current direction only.
                        otherDirectionChainage = await _locationService.GetClosestChainageRangeForOtherDirection(_inspectionLocations, otherDirection,
                            SelectedAsset.AssetID, SelectedAsset.RoadID, AssetType._id, RangeForNearbyAsset, ContractID ?? 0,
                            SelectedAsset.ContractRoadID.Value);
                    }

                    if (otherDirectionChainage != null)
                    {
                        // Appended without clearing, so both directions stay under the same map
                        // key.
                        await AddInspectionToMapForDirectionByChainage(SelectedAsset.AssetID, Inspection._id, Inspection.UniqueID, Inspection.InspectionGroupID.GetValueOrDefault(), UIInspectionStatus, otherDirection, otherDirectionChainage.MinChainage, otherDirectionChainage.MaxChainage, false, resetBounds);
                    }
                }

                SetNavigationLocation();

                if (EntireRoad || !CanEditLocation)
                {
                    await RemoveLineEndPoints();
                }
                else
                {
                    await AddLineEndPoints();
                }

                // Tracking is rebuilt with fresh rows and road points, because no arguments are
                // passed.
                await UpdateAllTrackingLinesOnMap();
            }
            else if (AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                await LoadNonLinearAsset();
            }
        }
    }
}
