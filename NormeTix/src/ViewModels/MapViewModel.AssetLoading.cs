/*
 * Loads asset pins for the visible map area. ShowAssets forwards to LoadAssetsList. LoadAssetsList
 * skips the load when the previously loaded area still contains the view, builds and caches an
 * asset filter from stored settings, and buffers the view bounds. When a cap applies and the area
 * is wide, it counts assets first and refuses oversized loads. Results become one keyed map list
 * per asset type, and stale asset lists are removed. State shared between calls (loaded and
 * pending bounds, the cached filter and permissions, the current TaskCancel) sits behind
 * _showAssetsCancelLocker; each new load cancels the previous one, and cancellation is checked
 * between the main steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using ProjNet.CoordinateSystems.Transformations;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        /// <summary>
        /// Loads the asset pins. After a data or filter change the loaded area is not trusted, so
        /// the load runs even when it still covers the view.
        /// </summary>
        public Task ShowAssets(bool dataChanged = true, bool filterChanged = false, TaskCancel taskCancel = null)
        {
            // filterChanged is passed twice: it forces the load past the bounds check and is also
            // forwarded as resetBounds to SetItemsForKey.
            return LoadAssetsList(dataChanged || filterChanged, filterChanged, taskCancel);
        }

        /// <summary>
        /// ignoreBoundsCheck forces a reload even when the area already loaded covers the view.
        /// resetBounds is only passed on to SetItemsForKey. outsideTaskCancel lets a caller abort
        /// the run alongside the internal TaskCancel.
        /// </summary>
        private async Task LoadAssetsList(bool ignoreBoundsCheck = false, bool resetBounds = false, TaskCancel outsideTaskCancel = null)
        {
            // The filter option is offered only while assets are shown and the view is not
            // restricted to assets only.
            ShowAssetsFilterOption = ShowingAssets && !_showAssetsOnly;
            if (ShowingAssets) 
            {
                lock (_showAssetsCancelLocker)
                {
                    // Short-circuit: if the loaded area still contains the view, nothing is
                    // fetched. The current bounds are remembered as pending so the too-many-assets
                    // path below can retry them later.
                    if (!ignoreBoundsCheck && _assetsLoadedForBounds != null && PreviousAssetBoundsContainsCurrentBounds())
                    {
                        _pendingLoadForBounds = CurrentBounds;
                        return;
                    }

                    // On the first load there are no loaded bounds yet, so the current view
                    // becomes the reference.
                    if (_assetsLoadedForBounds == null)
                    {
                        _assetsLoadedForBounds = CurrentBounds;
                    }

                    _pendingLoadForBounds = null;
                }
                
                AssetCount = null;
                LoadingAssets = true;

                TaskCancel taskCancel = null;
                // Cancelling the previous run's token under the lock means only the newest run
                // keeps going; older runs return at their next cancellation check.
                lock (_showAssetsCancelLocker)
                {
                    _showAssetsCancel?.Cancel();
                    if(taskCancel == null)
                        taskCancel = new TaskCancel();
                    _showAssetsCancel = taskCancel;
                }

                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;
                // Recorded before any query, so a concurrent call's containment check already sees
                // the area this run is loading.
                _assetsLoadedForBounds = CurrentBounds;
                // The filter is built once from stored settings and then reused. Later setting
                // changes reach it only if _assetFilter is cleared elsewhere.
                if (_assetFilter == null)
                {
                    var assetTypeNodesPath = await _dbSettingService.GetValueList("Show Asset Type Nodes", null);
                    var assetHierarchyItemIDs = await _dbSettingService.GetIDList("Asset Hierarchy IDs", null);
                    var filterMode = (DatabaseValue.AssetFilterMode)(await _dbSettingService.GetIntValue("Asset Filter Mode") ?? 0);
                    _assetFilter = new AssetFilter()
                    {
                        AssetTypeNodes = assetTypeNodesPath.Select(AssetTypeNode.FromString).ToList(),
                        AssetHierarchyItemIDs = assetHierarchyItemIDs,
                        PlannedStage = _settingService.AssetPlannedStage,
                        ActiveStage = _settingService.AssetActiveStage,
                        DisposedStage = _settingService.AssetDisposedStage,
                        InactiveStage = _settingService.AssetInactiveStage,
                        DistanceFromFilterLocation = _settingService.AssetDistanceFromMe,
                        AssetFilterMode = filterMode
                    };
                    // Location filtering is set only when the device has a fix.
                    // LocationToFilterAssets takes precedence, and the fallback Point is built as
                    // X = longitude, Y = latitude.
                    if (_locationTrackingService.CurrentLocation != null)
                    {
                        NetTopologySuite.Geometries.Geometry ll = LocationToFilterAssets ?? new NetTopologySuite.Geometries.Point(
                            _locationTrackingService.CurrentLocation.Coordinates.Longitude,
                            _locationTrackingService.CurrentLocation.Coordinates.Latitude);
                        _assetFilter.LocationToFilterAndSortBy = ll;
                    }
                    
                }

                // Permissions are fetched once and cached for later loads.
                if (_assetTypePermissions == null)
                {
                    _assetTypePermissions = await _assetTypeService.GetAssetTypePermissions(null, null);
                }
                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;

                // The "Preferred Contracts" ID list, with "0" passed as its second argument, is
                // stored in NotContractIds on every load.
                var allowedContractIDs = await _dbSettingService.GetIDList("Preferred Contracts", "0");
                _assetFilter.NotContractIds = allowedContractIDs;
                _assetFilter.ExcludeExtentsOutsideContract = true;

                // NotStages is rebuilt on every call from the four stage flags. For example, with
                // only ActiveStage on it becomes [Planned, Disposed, Inactive].
                _assetFilter.NotStages = new List<int>();
                if (!_assetFilter.PlannedStage)
                    _assetFilter.NotStages.Add((int)DatabaseValue.AssetStage.Planned);

                if (!_assetFilter.ActiveStage)
                    _assetFilter.NotStages.Add((int)DatabaseValue.AssetStage.Active);

                if (!_assetFilter.DisposedStage)
                    _assetFilter.NotStages.Add((int)DatabaseValue.AssetStage.Disposed);

                if (!_assetFilter.InactiveStage)
                    _assetFilter.NotStages.Add((int)DatabaseValue.AssetStage.Inactive);

                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;

                // The loaded bounds are enlarged by a percentage clamped between a minimum and a
                // maximum in metres, so small pans stay inside the fetched area.
                _assetFilter.LocationBounds = BufferRectangularPolygon(
                    _assetsLoadedForBounds, 
                    _assetsBoundsBufferPercentage,
                    _assetsBoundsBufferMetresMinimum,
                    _assetsBoundsBufferMetresMaximum
                );
                // When no buffered polygon can be made, loading stops with every status flag
                // cleared and AssetBoundsCantBeCreated set. _assetsLoadedForBounds keeps the
                // current view.
                if(_assetFilter.LocationBounds == null)
                {
                    LoadingAssets = false;
                    TooManyAssets = false;
                    AssetCount = null;
                    AssetBoundsCantBeCreated = true;
                    return;
                }
                AssetBoundsCantBeCreated = false;
                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                     return;
                // The pre-count runs only when a real cap is configured; int.MaxValue means
                // unlimited.
                if(_maxAssetsToLoad < int.MaxValue)
                {
                    // dist is the diagonal of the loaded bounds' envelope, from the smallest to
                    // the largest latitude and longitude on its exterior ring. It stays 0 when
                    // there are no bounds, which skips the count.
                    double dist = 0;
                    var loadedBounds = _assetsLoadedForBounds;
                    if (loadedBounds != null)
                    {
                        var minCorner = new MvxGeoLocation
                        {
                            Coordinates = new MvxCoordinates
                            {
                                Latitude = loadedBounds.ExteriorRing.Coordinates.Min(c => c.Y),
                                Longitude = loadedBounds.ExteriorRing.Coordinates.Min(c => c.X)
                            }
                        };
                        var maxCorner = new MvxGeoLocation
                        {
                            Coordinates = new MvxCoordinates
                            {
                                Latitude = loadedBounds.ExteriorRing.Coordinates.Max(c => c.Y),
                                Longitude = loadedBounds.ExteriorRing.Coordinates.Max(c => c.X)
                            }
                        };
                        dist = minCorner.DistanceTo(maxCorner);
                    }
                    if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                        return;
                    // Areas whose diagonal is 1000 or less (in DistanceTo's units) skip the count
                    // query and load directly.
                    if (dist > 1000)
                    {
                        int assetCount = await _assetLocationAssetService.GetAssetLocationsFromContractRoadsCount(_assetFilter);
                        if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                            return;
                        // Over the cap, the loaded bounds are cleared so the next call cannot
                        // short-circuit on containment, and the last good count is shown again.
                        if (assetCount > _maxAssetsToLoad)
                        {
                            LoadingAssets = false;
                            TooManyAssets = true;
                            _assetsLoadedForBounds = null;
                            await ShowTooManyAssetsAlertIfNotAlreadyShown();
                            AssetCount = _lastSuccessfulAssetCount;
                            // If a view change was deferred while this run was working, a new run
                            // starts. Its bounds check passes because _assetsLoadedForBounds is
                            // now null.
                            if (_pendingLoadForBounds != null)
                            {
                                await ShowAssets(false, false, null);
                            }
                            return;
                        }
                    }
                }
                
                TooManyAssets = false;

                // With no type nodes, the explicit AssetTypeIds are used, falling back to the
                // types the user may view. Otherwise a fresh list is filled from the nodes without
                // duplicates.
                List<int> assetTypeIDs = _assetFilter.AssetTypeNodes.IsNullOrEmpty() ?
                               _assetFilter.AssetTypeIds ?? _assetTypePermissions.AllowedViewAssetTypeIds
                            : new List<int>();
                if (_assetFilter.AssetTypeNodes != null)
                {
                    foreach (var atn in _assetFilter.AssetTypeNodes)
                    {
                        if (!assetTypeIDs.Contains(atn.AssetTypeId))
                            assetTypeIDs.Add(atn.AssetTypeId);
                    }
                }
                // A null contract list is replaced by an empty one, so the Contains call inside
                // the styling query never runs on null.
                List<int> notContractIdSolid = allowedContractIDs == null ? new List<int>() : allowedContractIDs;
                // Only active styling rules for the loaded asset types are kept, excluding those
                // whose contract is in the list, ordered by SortOrder.
                _assetFilter.ConditionalStyling = (await _assetConditionalStylingRepository.WhereAsync(
                    (cs => assetTypeIDs.Contains(cs.AssetTypeID) && !notContractIdSolid.Contains(cs.ContractID) && cs.Status == (int)DatabaseValue.Status.Active))).OrderBy(cs => cs.SortOrder).ToList();

                var itemList = await _assetLocationAssetService.GetAssetLocationsFromContractRoads(_assetFilter);

                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;

                // Linear assets returned without geometry are collected here, so a second location
                // query can supply their shapes.
                var assetsWithoutLocation = itemList?.Where(a => a.LocationWkb == null && a.AssetTypeSpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear);
                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;
                if (!assetsWithoutLocation.IsNullOrEmpty())
                {
                    var assetLocations = await _assetLocationAssetService.GetAssetLocations(_assetFilter);
                    // On a background task, located rows whose AssetID matches an asset without
                    // geometry are appended to a copy of itemList. The original rows without
                    // geometry also stay in the list.
                    await Task.Run(() =>
                    {
                        var mapAsset = assetLocations?.Where(location => location.LocationWkb != null &&
                            assetsWithoutLocation.Any(asset => asset.AssetID == location.AssetID)).ToList();

                        if (!mapAsset.IsNullOrEmpty())
                        {
                            var newItemsList = itemList.ToList();
                            newItemsList.AddRange(mapAsset);
                            itemList = newItemsList;
                        }
                    });
                }

                if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                    return;

                // The count includes any rows appended above. It is saved so the too-many-assets
                // path can show it again.
                AssetCount = itemList?.Count;
                _lastSuccessfulAssetCount = AssetCount;
                if (itemList != null && itemList.Count > 0)
                {

                    if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                        return;
                    // Each asset type gets its own map list keyed by type ID, coloured by its
                    // first row's background colour, or the default green when that is null.
                    var groups = itemList.GroupBy(asset => asset.AssetTypeID);
                    List<string> loadedKeys = new List<string>();
                    foreach (var by in groups)
                    {
                        if (outsideTaskCancel?.Cancelled == true || taskCancel?.Cancelled == true)
                            return;
                        var sortAssetTypeLocations = by.ToList();

                        var assetTypeColor = sortAssetTypeLocations.Count > 0 && sortAssetTypeLocations[0].AssetTypeBackgroundColour != null ?
                            ColorConverters.FromHex(sortAssetTypeLocations[0].AssetTypeBackgroundColour)
                            : Colour.NormeTixGreen;
                        string key = $"{AssetsKey}-{by.Key}";
                        // The five range values are paired by position with five colours, all the
                        // same type colour. Only the caller's token is passed, not the internal
                        // one.
                        await SetItemsForKey(key, sortAssetTypeLocations.Select(asset =>
                                new AssetLocationListItemViewModel(asset, _locationTrackingService, _termService)),
                           true,
                           resetBounds,
                            new List<int>
                            {
                                10, 20, CurrentAssetMaxRange, 100, 1000
                            },
                            new List<Color>
                            {
                                assetTypeColor,
                                assetTypeColor,
                                assetTypeColor,
                                assetTypeColor,
                                assetTypeColor
                            },
                        false,
                        outsideTaskCancel);
                        loadedKeys.Add(key);
                    }

                    // Lists with the literal "Assets-" prefix that were not refreshed in this run
                    // are removed, so types no longer returned disappear from the map.
                    var removeKeysNotIn = Items.Where(ml => (ml.Key.StartsWith("Assets-") && !loadedKeys.Contains(ml.Key)) ).ToList();
                    removeKeysNotIn.ForEach(ml => Items.Remove(ml));
                }
                else
                {
                    // Matches are collected first and removed afterwards, because removing from
                    // Items while enumerating it would break the enumeration.
                    List<MapList> toRemove = new List<MapList>();
                    foreach (var li in Items)
                    {
                        if (outsideTaskCancel?.Cancelled == true)
                            return;
                        if (li.Key.StartsWith("Assets-", StringComparison.Ordinal))
                        {
                            toRemove.Add(li);
                        }
                    }

                    toRemove.ForEach(li => Items.Remove(li));
                }

                LoadingAssets = false;
            }
            else
            {
                // With assets hidden only the count is cleared; existing asset lists remain in
                // Items.
                AssetCount = null;
            }
        }
    }
}
