/*
 * Manages the map's item layers and turns map taps into selections. Items holds one MapList per
 * key. AddItemsForKey and its wrappers create, replace or extend a layer, and can rebuild the
 * lat/long bounds from the new items before moving the camera. A tap is buffered by a tolerance in
 * metres, and the tappable items whose geometry intersects that buffer are collected. Then either
 * MapItemSelected is raised directly, the user picks one from an action sheet, or EmptySpaceTapped
 * is raised. Location messages recentre the map while follow-me is on, and SetKeepAwake ties the
 * screen idle timer to follow-me through the hardware service using this view model's single
 * token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using Point = NetTopologySuite.Geometries.Point;
using AutoMapper;
using MvvmCross;
using SkiaSharp;
using System.Net.Http;

namespace NormeTix.ViewModels
{ 
    public partial class MapViewModel : MvxViewModel
    {       
        /// <summary>
        /// Holds the screen token only while follow-me is active and keep-awake is allowed, and
        /// releases it otherwise. Releasing re-enables the idle timer only when no other holder
        /// remains in the hardware service.
        /// </summary>
        private void SetKeepAwake()
        {
            try
            {
                if (FollowMeActive && AllowKeepAwake)
                {
                    _hardwareService.KeepScreenOn(_screenOnToken);
                }
                else
                {
                    _hardwareService.AllowScreenOff(_screenOnToken);
                }
            }
            catch (Exception ex)
            {
                // The sync service is resolved here only to supply the host for the log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    "MapViewModel",
                    $"Failed to set screen keep awake on/off; FollowMeActive: {FollowMeActive}; AllowKeepAwake: {AllowKeepAwake}",
                    ex,
                    fullSyncService.LastUsedHost,
                    false);

            }
        }
        private void OnLocationMessage(LocationTrackingService.LocationMessage locationMessage)
        {
            try
            {
                // Location updates are ignored unless follow-me is on and the view model is
                // listening, so the map only recentres on the user in that state.
                if (FollowMeActive && _listeningForLocationChanges)
                {
                    // Recentres on the new fix first, so the highlight and the nearby lookups
                    // below use the updated centre.
                    CentreLat = locationMessage.Location.Coordinates.Latitude;
                    CentreLong = locationMessage.Location.Coordinates.Longitude;
                    HighlightCurrentInspection();
                    if (SearchForNearbyLocationsEnabled)
                    {
                        // Lookups are started and not awaited, so each message returns at once and
                        // lookups from successive messages can overlap.
                        if (_showClosestAssetSetting == true)
                        {
                            LoadCurrentLocationInfo().DoNotAwait();
                        }
                        FindMatchingCustomLayerFeatures().DoNotAwait();
                    }
                }
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    "MapViewModel",
                    "Failed to handle OnLocationMessage",
                    ex,
                    fullSyncService.LastUsedHost,
                    false);

            }
        }
        

        /// <summary>
        /// No layer name means every layer is included.
        /// </summary>
        private void ZoomToExtentsOfItems() => ZoomToExtentsOfItems(null);

        /// <summary>
        /// Rebuilds the bounding box from scratch. The four bounds are cleared, then each geometry
        /// in the matching layers widens them through AdjustMinMaxLatLong, and MoveCameraCommand
        /// frames the result. A null or empty layerName matches all layers.
        /// </summary>
        public void ZoomToExtentsOfItems(string layerName)
        {
            MinItemLat = null;
            MinItemLong = null;
            MaxItemLat = null;
            MaxItemLong = null;
            Items
                .Where(i => string.IsNullOrEmpty(layerName) || i.Key == layerName)
                .ToList()
                .ForEach(item =>
                {
                    // An item with a LocationGeometry contributes only that geometry. An item
                    // without one contributes every geometry in its Locations list instead.
                    var geometries = item
                        .ItemViewModels
                        .Where(i => i.LocationGeometry != null)
                        .Select(i => i.LocationGeometry).ToList();
                    item
                        .ItemViewModels
                        .Where(i => i.LocationGeometry == null && i.Locations != null && i.Locations.Count > 0)
                        .ToList()
                        .ForEach(i =>
                        {
                            geometries.AddRange(i.Locations.ConvertAll(l => l.Geometry));
                        });
                    // Geometries are passed to AdjustMinMaxLatLong in parallel, so that method's
                    // updates to the shared bounds run on several threads.
                    geometries
                        .AsParallel().ForAll(AdjustMinMaxLatLong);
                });
            MoveCameraCommand?.Execute(null);
        }
        private void SetCameraLocationAndZoom(CameraLocationAndZoom cameraSetting)
        {
            CameraSetting = cameraSetting;
        }
        /// <summary>
        /// Returns the location nearest the tap among tappable Form or Container inspections that
        /// have an asset type. Returns null when none of their locations intersects the tolerance
        /// buffer around the tapped point.
        /// </summary>
        private NormeTix.LocalModels.MapLocation FindClosestNearbyInspectionLocations(PointAndRange mapTappedInfo)
        {
            // NetTopologySuite points take X then Y, so longitude comes before latitude.
            var point = new Point(mapTappedInfo.Coordinates.Longitude, mapTappedInfo.Coordinates.Latitude);
            var bufferedPoint = new BufferedPoint(point, mapTappedInfo.ToleranceRangeMeters);

            var availableLocations = new List<NormeTix.LocalModels.MapLocation>();
            
            foreach (var map in Items)
            {
                foreach (var item in map.ItemViewModels.Where(i => i.TappableOnMap))
                {
                    if (item is InspectionListItemViewModel inspection && (inspection.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || inspection.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container) && inspection.AssetTypeID.HasValue)
                    {
                        var locations = new List<NormeTix.LocalModels.MapLocation>();

                        if (item.LocationGeometry != null)
                        {
                            locations.Add(new NormeTix.LocalModels.MapLocation { Geometry = item.LocationGeometry, ShowMarkerOnMap = true });
                        }
                        else if (item.Locations != null)
                        {
                            locations.AddRange(item.Locations);
                        }

                        foreach (var location in locations)
                        {
                            if (location.Geometry != null && location.Geometry.Intersects(bufferedPoint.Geometry))
                            {
                                availableLocations.Add(location);
                            }
                        }
                    }
                }
            }

            // A single hit is returned as is, with no distance measured.
            if(availableLocations.Count == 1)
            {
                return availableLocations[0];
            }
            else if(availableLocations.Count > 1)
            {
                // With several hits, the one at the least distance from the raw tapped point wins.
                // Only a strictly smaller distance replaces the current choice, so ties keep the
                // earlier hit; for example, distances 5, 2, 2 pick the second location.
                double? closestDistance = double.MaxValue;
                NormeTix.LocalModels.MapLocation nearest = null;
                foreach (var avail in availableLocations)
                {
                    var distance = avail.Geometry.Distance(point);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        nearest = avail;
                    }
                }
                return nearest;
            }

            return null;
        }

        /// <summary>
        /// Resolves a tap into a selection. It collects the tappable items with a location inside
        /// the tap buffer, then selects directly when there is one, offers an action sheet when
        /// there are several, and reports an empty-space tap when there are none.
        /// </summary>
        private async Task DetermineMultipleMarkers(PointAndRange pointAndRange)
        {
            _crashReportingService.RecordAction("MapViewModel - DetermineMultipleMarkers", "MapViewModel");
            
            // Selection is skipped when it is disabled and no layer is unclustered, or while in
            // drawing mode; the tap is then reported as empty space.
            if ((pointAndRange.DisableSelection && !Items.Any(i => !i.Cluster)) || _inDrawingMode)
            {
                EmptySpaceTapped?.Invoke(this, new MapItemSelectedEventArgs {CoordinatesTapped = pointAndRange.Coordinates});
                return;
            }

            var bufferedPoint = new BufferedPoint(new Point(pointAndRange.Coordinates.Longitude, pointAndRange.Coordinates.Latitude), pointAndRange.ToleranceRangeMeters);

            var nearbyViewModels = new List<IMapItemViewModel>();

            foreach (var map in Items)
            {
                // Layers whose key starts with MapLayersKey are custom layers. In these, items
                // that repeat an earlier item's name and date are still listed.
                var isCustomMap = map.Key.StartsWith(MapLayersKey);
                var tappableItems = map.ItemViewModels.Where(i => i.TappableOnMap).ToList();
                var nonTappableItems = map.ItemViewModels.Where(i => !i.TappableOnMap).ToList();
                foreach (var item in tappableItems)
                {
                    var locations = new List<NormeTix.LocalModels.MapLocation>();
                    if(item.LocationGeometry != null)
                    {
                        locations.Add(new NormeTix.LocalModels.MapLocation { Geometry = item.LocationGeometry, ShowMarkerOnMap = true });
                    }
                    else if (item.Locations != null)
                    {
                        locations.AddRange(item.Locations);
                    }

                    foreach(var location in locations)
                    {
                        // Locations with no geometry, or lying outside the buffer, are skipped.
                        if(location.Geometry == null || !location.Geometry?.Intersects(bufferedPoint.Geometry) == true)
                        {
                            continue;
                        }
                        // A collected item counts as a match when its text and its date, to the
                        // minute, both equal this item's.
                        var existingMatchingViewModel = nearbyViewModels.Find(vm => vm.ToString() == item.ToString() && vm.Date?.ToString("dd/MM/yyyy HH:mm") == item.Date?.ToString("dd/MM/yyyy HH:mm"));
                        // Inspections that have an OtherDirectionInspectionID are never listed.
                        if(item is InspectionMapItemViewModel inspection && inspection.OtherDirectionInspectionID.HasValue)
                        {
                            continue;
                        }
                        // Each item is added at most once: the break ends its location loop on its
                        // first hit. A matching item also ends the loop without being added,
                        // unless the layer is custom.
                        if (existingMatchingViewModel != null && !isCustomMap) break;
                        
                        nearbyViewModels.Add(item);
                        break;
                    }
                }
            }
            
            if (nearbyViewModels.Count > 1)
            {
                var styledFeatureIndex = 0;
                string previousFeatureName = null;
                // Sorting by text puts same-named entries next to each other, which the per-name
                // counter for styled features relies on.
                nearbyViewModels = nearbyViewModels.OrderBy(vm => vm.ToString()).ToList();
                // Builds one label per item, in the same order as nearbyViewModels, so a pressed
                // label's index maps back to its item. Same-named items are told apart by date and
                // time when another shares the calendar day, by date alone when only the day
                // differs, and by a running number for styled features. For example, two features
                // named Pipe become "Pipe - 1" and "Pipe - 2".
                var buttons = nearbyViewModels.Select(vm => {
                    var existingViewModelWithDateLinkedToThisVM = vm.Date == null ? null : nearbyViewModels.Find(vm1 => {
                        if(vm1.ToString() == vm.ToString())
                        {
                            if (vm1.Date.HasValue)
                            {
                                if (vm1.Date.Value.Date == vm.Date.Value.Date)
                                {
                                    return vm1 != vm;
                                }
                            }
                        }
                        return false;
                    });
                    var existingViewModel = nearbyViewModels.Find(vm1 => vm1.ToString() == vm.ToString() && vm1 != vm);
                    if(existingViewModelWithDateLinkedToThisVM != null)
                    {
                        return $"{vm} - {vm.Date.Value:dd/MM/yyyy HH:mm}";
                    }
                    else if(existingViewModel != null && vm.Date != null)
                    {
                        return $"{vm} - {vm.Date.Value:dd/MM/yyyy}";
                    }
                    else if(existingViewModel != null && vm is StyledFeatureViewModel)
                    {
                        // The counter restarts for each new name; this works because the list was
                        // sorted by text above.
                        if(vm.ToString() != previousFeatureName)
                        {
                            styledFeatureIndex = 0;
                        }
                        previousFeatureName = vm.ToString();
                        return $"{vm} - {++styledFeatureIndex}";
                    }
                    else
                    {
                        previousFeatureName = vm.ToString();
                        return vm.ToString();
                    }
                }).ToList();

                var buttonPressed = await _userDialogService.ActionSheetAsync("Multiple Items found, please choose one:", "Cancel", null, null, buttons.ToArray());
                if (buttonPressed != "Cancel")
                {
                    // IndexOf returns the first equal label, so if two labels end up identical,
                    // the first of those items is selected.
                    var index = buttons.IndexOf(buttonPressed);
                    var viewModel = nearbyViewModels[index];
                    MapItemSelected?.Invoke(this, new MapItemSelectedEventArgs {SelectedMapItem = viewModel, CoordinatesTapped = pointAndRange.Coordinates});    
                }
            }
            else if(nearbyViewModels.Count == 1)
            {
                MapItemSelected?.Invoke(this, new MapItemSelectedEventArgs {SelectedMapItem = nearbyViewModels[0], CoordinatesTapped = pointAndRange.Coordinates});
            }
            else
            {
                EmptySpaceTapped?.Invoke(this, new MapItemSelectedEventArgs {CoordinatesTapped = pointAndRange.Coordinates});
            }
        }

        /// <summary>
        /// Sets the selection state of every location under the asset's MapId, then selects the
        /// asset within its asset-type layer, whose key is AssetsKey-AssetTypeId.
        /// </summary>
        public void SelectAssetItem(string key, AssetListItemViewModel assetItem, bool selected)
        {
            SetAllLocationsSelected(key, assetItem.MapId, selected);
            SelectViewModelCommand?.Execute(new MapItemViewModelAndKey { Key = $"{AssetsKey}-{assetItem.AssetTypeId}", MapItemViewModel = assetItem });
        }

        public void SetAssetFilterAndAssetTypePermission(IAssetFilter assetFilter, AssetTypeService.AssetTypePermissions assetTypeIdPermissions)
        {
            // The stored filter is the DeepClone result cast with as, so the field becomes null if
            // that result is not an IAssetFilter.
            _assetFilter = assetFilter.DeepClone() as IAssetFilter;
            _assetTypePermissions = assetTypeIdPermissions;
        }

        /// <summary>
        /// The current assets are hidden before the new filter and permissions are stored, and
        /// ShowAssets then runs with them.
        /// </summary>
        public async Task SetAssetFilterAndShow(IAssetFilter filter, AssetTypeService.AssetTypePermissions assetTypeIdPermissions, TaskCancel taskCancel = null)
        {
            HideAssets();
            SetAssetFilterAndAssetTypePermission(filter, assetTypeIdPermissions);
            await ShowAssets(true, true, taskCancel);
        }

        public void DefaultMapToCurrentLocation()
        {
            DefaultMapToCurrentLocationCommand?.Execute(null);
        }

        /// <summary>
        /// Replaces the key's layer with this single item and runs the work inline on the calling
        /// thread, because waitUntilFinished is set.
        /// </summary>
        public async Task SetItemForKey(string key, IMapItemViewModel newItem, bool cluster = false, bool resetBounds = false, List<int> clusterSizes = null, List<System.Drawing.Color> clusterColours = null)
        {
            await SetItemsForKey(key, new List<IMapItemViewModel> { newItem }, cluster, resetBounds, clusterSizes, clusterColours, waitUntilFinished: true);
        }
        /// <summary>
        /// Replaces rather than extends the layer, because clearExistingItems is passed as true.
        /// </summary>
        public async Task SetItemsForKey(string key, IEnumerable<IMapItemViewModel> newItems, bool cluster = false, bool resetBounds = false, List<int> clusterSizes = null, List<System.Drawing.Color> clusterColours = null, bool waitUntilFinished = false, TaskCancel taskCancel = null)
        {
            await AddItemsForKey(key, newItems, cluster, resetBounds, clusterSizes, clusterColours, true, waitUntilFinished, taskCancel);
        }

        public async Task AddItemsForKey(string key, IEnumerable<IMapItemViewModel> newItems, bool cluster = false, bool resetBounds = false, List<int> clusterSizes = null, List<System.Drawing.Color> clusterColours = null, bool clearExistingItems = false, bool waitUntilFinished = false, TaskCancel taskCancel = null)
        {
            if(newItems == null)
            {
                return;
            }
            // With waitUntilFinished the loop runs inline on the calling thread. Otherwise it runs
            // on the thread pool and is awaited.
            if (waitUntilFinished)
            {
                AddItemsForKeyLoop(key, newItems, cluster, resetBounds, clusterSizes, clusterColours, clearExistingItems, taskCancel);
            }
            else
            {
                await Task.Run(() => AddItemsForKeyLoop(key, newItems, cluster, resetBounds, clusterSizes, clusterColours, clearExistingItems, taskCancel));
            }
        }

        /// <summary>
        /// Creates, replaces or extends the MapList for key. Cancellation is checked before any
        /// change and again just before a new layer is added. On the replace path the old layer has
        /// already been removed by the second check, so a late cancellation leaves the key with no
        /// layer. Exceptions are logged as critical and not rethrown.
        /// </summary>
        private void AddItemsForKeyLoop(string key, IEnumerable<IMapItemViewModel> newItems, bool cluster, bool resetBounds, List<int> clusterSizes = null, List<System.Drawing.Color> clusterColours = null, bool clearExistingItems = false, TaskCancel taskCancel = null)
        {
            try
            {
                if(taskCancel?.Cancelled == true)
                {
                    return;
                }
                // Only the first layer with this key is used.
                var existingItems = Items.FirstOrDefault(i => i.Key == key);
                if (existingItems != null)
                {
                    if (clearExistingItems)
                    {
                        if (Items.IndexOf(existingItems) >= 0)
                        {
                            Items.Remove(existingItems);
                        }
                        existingItems = new MapList { Key = key, ItemViewModels = newItems.ToList(), Cluster = cluster, ClusterSizes = clusterSizes, ClusterColours = clusterColours };
                        if (taskCancel?.Cancelled == true)
                        {
                            return;
                        }
                        Items.Cancel = taskCancel;
                        Items.Add(existingItems);
                    }
                    else
                    {
                        // When not clearing, the new items are appended to the existing layer, and
                        // that layer keeps its cluster settings.
                        existingItems.ItemViewModels.AddRange(newItems);
                    }
                }
                else
                {
                    existingItems = new MapList { Key = key, ItemViewModels = newItems.ToList(), Cluster = cluster, ClusterSizes = clusterSizes, ClusterColours = clusterColours};
                    if (taskCancel?.Cancelled == true)
                    {
                        return;
                    }
                    Items.Cancel = taskCancel;
                    Items.Add(existingItems);
                }

                // The bounds are rebuilt from the new items alone, not from the whole layer or the
                // other layers.
                if (resetBounds)
                {
                    MinItemLat = null;
                    MinItemLong = null;
                    MaxItemLat = null;
                    MaxItemLong = null;
                    var geometries = newItems
                        .Where(i => i.LocationGeometry != null)
                        .Select(i => i.LocationGeometry).ToList();
                    newItems
                        .Where(i => i.LocationGeometry == null && i.Locations != null && i.Locations.Count > 0)
                        .ToList()
                        .ForEach(i =>
                        {
                            geometries.AddRange(i.Locations.ConvertAll(l => l.Geometry));
                        });
                    // The camera moves only when no camera setting was loaded or none exists, so a
                    // restored view is kept. In that case the bounds are left cleared.
                    if (!LoadedCameraSetting || CameraSetting == null)
                    {
                        geometries
                           .AsParallel().ForAll(AdjustMinMaxLatLong);
                        MoveCameraCommand?.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    "MapViewModel",
                    $"Failed to add {newItems?.Count()} items for key {key}",
                    ex,
                    fullSyncService.LastUsedHost,
                    false);
            }
        }

        
        /// <summary>
        /// Widens the shared min/max bounds by a geometry's extent, with Y as latitude and X as
        /// longitude. A point passes its single coordinate; a line or polygon boundary passes its
        /// coordinate minima and maxima. For example, a line through (lon 2, lat 50) and (lon 3,
        /// lat 51) passes 50, 2, 51, 3. Geometry types matched by no case leave the bounds
        /// unchanged.
        /// </summary>
        public void AdjustMinMaxLatLong(Geometry geometry)
        {
            switch (geometry)
            {
                case Point point:
                    AdjustMinMaxLatLong(point.Coordinate.Y, point.Coordinate.X);
                    break;
                case LineString lineString:
                    AdjustMinMaxLatLong(
                    lineString.Coordinates.Min(c => c.Y),
                    lineString.Coordinates.Min(c => c.X),
                    lineString.Coordinates.Max(c => c.Y),
                    lineString.Coordinates.Max(c => c.X));
                    break;
                case Polygon polygon:
                    // Boundary includes any holes as well as the shell. In a valid polygon the
                    // holes lie inside the shell, so they cannot widen the extent.
                    var boundary = polygon.Boundary;
                    AdjustMinMaxLatLong(
                         boundary.Coordinates.Min(coord => coord.Y),
                         boundary.Coordinates.Min(coord => coord.X),
                         boundary.Coordinates.Max(coord => coord.Y),
                         boundary.Coordinates.Max(coord => coord.X));

                    break;
                // This case must stay above GeometryCollection, because MultiLineString derives
                // from it in NetTopologySuite. Multi-points and multi-polygons fall through to the
                // recursive collection case.
                case MultiLineString multiLineString:
                    foreach (var line in multiLineString.Geometries.Where(geo => geo is LineString))
                    {
                        var lineString2 = (LineString)line;
                        AdjustMinMaxLatLong(
                        lineString2.Coordinates.Min(c => c.Y),
                        lineString2.Coordinates.Min(c => c.X),
                        lineString2.Coordinates.Max(c => c.Y),
                        lineString2.Coordinates.Max(c => c.X));
                    }
                    break;
                // Each member is handled through the same switch, so nested collections are walked
                // recursively.
                case GeometryCollection geometryCollection:
                    foreach (var geo in geometryCollection.Geometries)
                    {
                        AdjustMinMaxLatLong(geo);
                    }
                    break;
            }
        }
    }
}
