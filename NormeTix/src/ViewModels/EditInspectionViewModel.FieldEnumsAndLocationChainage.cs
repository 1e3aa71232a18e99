/*
 * Declares two enums and a method that turns a latitude and longitude picked on the map into a
 * chainage on the selected asset's road. The method does nothing unless an asset with a road and a
 * direction is selected. It cancels any earlier run through the shared _cancelLocationChangeAction
 * field and waits briefly, so that rapid map moves settle into one run. It then builds a
 * LocationFilter bounded by the asset's chainage range for the current direction, and asks the
 * point and location services for a nearby point and a location detail. Depending on the marker
 * type and asset type, it jumps to an asset, moves the start and end markers, or updates
 * ChainageFrom or ChainageTo, and then reloads points and the map.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel
        : MvxViewModel<EditInspectionViewModelArguments>,
            IInspectionTasksHandler,
            IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Members after Tasks take consecutive values, so Asset is 2 and QuickInspections is 10;
        /// no member has the value 0.
        /// </summary>
        public enum Field
        {
            Tasks = 1,
            Asset,
            Direction,
            StartPoint,
            StartDistancePast,
            EndPoint,
            EndDistancePast,
            ChainageFrom,
            ChainageTo,
            QuickInspections
        }

        /// <summary>
        /// Success has no explicit value, so it is 0 and also the default of the type.
        /// </summary>
        public enum StopInspectionResult
        {
            Success,
            Failed,
            TimesheetCancelled
        }

        private async Task UseLocationToDetermineChainage(double latitude, double longitude, bool allowJumpToAsset,
            MapMarkerType markerType, AssetWithContractRoad forceAsset, int? assetTypeID = null)
        {
            // Stays null until the guard below passes, so the outer finally still raises
            // Calculating = false and clears the flag when the guard fails.
            TaskCancel cancelAction = null;
            try
            {
                // When any of these is missing, the method only runs the outer finally.
                if (SelectedAsset != null && SelectedAsset.RoadID != null && Direction.HasValue)
                {
                    // Stops chainage edits made below from feeding back into a location update;
                    // the outer finally clears it again unless a newer call has cancelled this one.
                    _cancelUpdateLocationFromChainage = true;
                    CalculatingValues?.Invoke(this, new EditInspectionLocationCalculatingEventArgs {Calculating = true});

                    // The previous run's token is cancelled and this run's token takes its place;
                    // the earlier run sees this at its Cancelled check after its awaits and
                    // returns without changing chainage.
                    _cancelLocationChangeAction?.Cancel();
                    cancelAction = new TaskCancel();
                    _cancelLocationChangeAction = cancelAction;

                    //wait for 500 milliseconds to see if any location changes will occur (due to the map making smaller changes then returning)
                    await Task.Delay(500);

                    Asset asset = null;
                    AssetType assetType = null;
                    IProgressDialog progressDialog = null;

                    // Only a forced asset is loaded; otherwise asset stays null, which later skips
                    // every chainage update.
                    if (forceAsset != null)
                    {
                        var queryAsset = await _assetService.Repository.FindAsync(forceAsset.AssetID);
                        asset = queryAsset;
                    }

                    // Disposed in the inner finally, so the dialog closes on every path out of the
                    // search, including early returns and exceptions.
                    progressDialog = _userDialogService.LoadingWithCatch("Finding location");

                    LocationFilter filter = null;
                    LocationDetail locationDetail = null;

                    // A null AssetType, ContractID or ContractRoadID becomes 0 in the filter lists
                    // rather than leaving the lists empty.
                    try
                    {
                        //search for an asset or point close to the start point in the inspection
                        filter = new LocationFilter
                        {
                            AssetTypeIds = new List<int> {AssetType?._id ?? 0},
                            ContractIds = new List<int> {ContractID ?? 0},
                            ContractRoadIds = new List<int> {SelectedAsset?.ContractRoadID ?? 0},
                            Carriageway = Direction,
                            ChainageRanges = new List<ChainageRange>
                            {
                                new ChainageRange
                                {
                                    // Forward uses ChainageFromForward to ChainageToForward; any
                                    // other direction uses ChainageToReverse as the minimum and
                                    // ChainageFromReverse as the maximum.
                                    Carriageway = Direction,
                                    MinChainage = Direction == Carriageway.Forward
                                        ? SelectedAsset.ChainageFromForward
                                        : SelectedAsset.ChainageToReverse,
                                    MaxChainage = Direction == Carriageway.Forward
                                        ? SelectedAsset.ChainageToForward
                                        : SelectedAsset.ChainageFromReverse
                                }
                            },
                            Location = new Coordinate(longitude, latitude),
                            LocationWithinRange = RangeForNearbyAsset,
                            Asset = asset,
                        };

                        // The cast and Direction.Value rely on the guard above, which checked
                        // RoadID and Direction for null.
                        var nearbyPoint = await _pointService.GetNearbyPoint((int) SelectedAsset.RoadID, latitude,
                            longitude,
                            Direction.Value);
                        locationDetail = await _locationService.GetLocationDetail(filter: filter, null, nearbyPoint);

                        // A newer call has replaced this one; returning here also makes the outer
                        // finally skip Calculating = false, leaving that to the newer call.
                        if (cancelAction.Cancelled)
                        {
                            return;
                        }

                        // Checked again after the awaits; whenever it is non-null the method
                        // returns at the end of this block, so the toast below is reached only
                        // when it has become null.
                        if (SelectedAsset != null)
                        {
                            // For linear asset types with jumping allowed, control passes to
                            // JumpToAsset and no marker or chainage is changed.
                            if (allowJumpToAsset && AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                            {
                                await JumpToAsset(latitude, longitude, AssetType.Name, markerType);
                                return;
                            }
                            else if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                            {
                                // CircleStart moves the asset GPS, LineEnd replaces the end
                                // marker, and every other marker type, LineStart included,
                                // replaces the start marker.
                                if (markerType == MapMarkerType.CircleStart)
                                {
                                    await SetAssetGPS(latitude, longitude);
                                }
                                else if (markerType == MapMarkerType.LineEnd)
                                {
                                    _inspectionEndMarker = GetInspectionEndPointMarkerGPS(latitude, longitude, markerType);
                                }
                                else
                                {
                                    _inspectionStartMarker =
                                        GetInspectionEndPointMarkerGPS(latitude, longitude, markerType);
                                }

                                // The map's start/end pair under this key is replaced only once
                                // both markers exist.
                                if (_inspectionStartMarker != null && _inspectionEndMarker != null)
                                {
                                    await MapViewModel.SetItemsForKey("InspectionStartEndPoints",
                                        new List<AssetMapItemViewModel>
                                            {_inspectionStartMarker, _inspectionEndMarker});
                                }
                            }

                            // Chainage changes only when a forced asset was loaded and the
                            // location detail returned a chainage.
                            if (locationDetail?.Chainage != null && asset != null && Direction.HasValue)
                            {
                                int chainage = locationDetail.Chainage.Value;

                                if (markerType == MapMarkerType.LineEnd)
                                {
                                    // The end moves only past the start, for example From 100 and
                                    // chainage 250 sets To to 250, while chainage 80 leaves To
                                    // unchanged.
                                    if (ChainageFrom < chainage && ChainageFrom != null)
                                    {
                                        ChainageTo = chainage;
                                    }
                                }
                                else if (markerType == MapMarkerType.LineStart)
                                {
                                    // The start moves only before the end, for example To 500 and
                                    // chainage 300 sets From to 300, while chainage 600 leaves it
                                    // unchanged.
                                    if (chainage < ChainageTo && ChainageTo != null)
                                    {
                                        ChainageFrom = chainage;
                                    }
                                }
                                else
                                {
                                    // Same bounds as the filter's ChainageRange for this
                                    // direction.
                                    var minChainage = Direction == Carriageway.Forward
                                        ? SelectedAsset.ChainageFromForward
                                        : SelectedAsset.ChainageToReverse;
                                    var maxChainage = Direction == Carriageway.Forward
                                        ? SelectedAsset.ChainageToForward
                                        : SelectedAsset.ChainageFromReverse;

                                    // The test is on the current ChainageFrom, not on the new
                                    // chainage: with a range of 0 to 1000, a ChainageFrom of 400
                                    // is replaced by the new value, while 1200 is left as it is.
                                    if (ChainageFrom >= minChainage && ChainageFrom != null)
                                    {
                                        if (ChainageFrom <= maxChainage && ChainageFrom != null)
                                        {
                                            ChainageFrom = chainage;
                                        }
                                    }
                                }

                                // Runs after any of the branches above, even when neither chainage
                                // value changed.
                                await ReloadPointsAndMapAfterChainageChange(markerType);
                            }

                            return;
                        }
                    }
                    finally
                    {
                        progressDialog?.Dispose();
                    }

                    _userDialogService.StandardToast(
                        $"Could not locate any {assetType?.Name ?? ""} assets within {RangeForNearbyAsset}m of your current location.",
                        _longToastTime);

                    // With cancelAction null, the outer finally raises Calculating = false and
                    // clears the flag even if a newer call cancelled this one in the meantime.
                    cancelAction = null;
                    assetType = null;
                    asset = null;
                    filter = null;
                    locationDetail = null;
                }
            }
            catch (Exception ex)
            {
                // Logs every argument before rethrowing; the outer finally still runs afterwards.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel),
                    $"Failed {nameof(UseLocationToDetermineChainage)}, latitude {latitude}, longitude {longitude}, " +
                    $"allowJumpToAsset {allowJumpToAsset}, markerType {markerType}, forceAsset {forceAsset}, assetTypeID {assetTypeID}",
                    ex, Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost);
                throw;
            }
            finally
            {
                // Signals that calculating has ended, even on early return or error, so listeners
                // are not left waiting; a call cancelled by a newer one leaves that to the newer
                // call, which may still be running.
                if (cancelAction?.Cancelled != true)
                {
                    CalculatingValues?.Invoke(this, new EditInspectionLocationCalculatingEventArgs {Calculating = false});

                    _cancelUpdateLocationFromChainage = false;
                }
            }
        }
    }
}
