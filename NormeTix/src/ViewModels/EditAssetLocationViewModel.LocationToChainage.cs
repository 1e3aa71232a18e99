/*
 * Turns a map coordinate into a parent asset, carriageway and chainage range for the asset being
 * edited, then redraws the map layers that depend on them. Each call raises CalculatingValues with
 * true, marks any earlier call as cancelled and shows a loading dialog before querying the
 * location service for the nearest asset of the asset type. A found asset can replace the selected
 * parent, which reloads its contract roads and parent locations. The marker type and the parent's
 * spatial type then decide whether GPS is set, end markers are plotted or chainages are updated.
 * Errors are logged and rethrown, and CalculatingValues is raised with false on every exit.
 */
using System;
using MvvmCross.ViewModels;
using NormeTix.Models.Composite;
using NormeTix.Models;
using NormeTix.Data.DataServices.Location;
using Acr.UserDialogs;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using System.Linq;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using NormeTix.Extensions;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.ContractRoads;
using MvvmCross.Plugin.Location;
using System.Threading.Tasks;
using NormeTix.Services;
using MvvmCross;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Tells listeners whether a chainage calculation is running; it is sent with true when
    /// UseLocationToDetermineChainage starts and false when it finishes.
    /// </summary>
    public class EditAssetLocationCalculatingEventArgs : EventArgs
    {
        public bool Calculating { get; set; }
    }

    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        /// <summary>
        /// The assetTypeID falls back to _parameter.AssetTypeID, forceAsset is passed into the
        /// location filter, allowChangeAsset lets a found asset replace an already selected parent,
        /// and allowJumpToAsset hands linear parents to JumpToAsset.
        /// </summary>
        public async Task UseLocationToDetermineChainage(double latitude, double longitude, bool allowChangeAsset, bool allowJumpToAsset, MapMarkerType markerType, bool defaultStartAndEnd, IAssetCore forceAsset = null, bool delay = false, int? assetTypeID = null)
        {
            // The outer finally ensures the calculating flag is cleared even after an early return
            // or a rethrown exception.
            try
            {

                try
                {
                    CalculatingValues?.Invoke(this, new EditAssetLocationCalculatingEventArgs { Calculating = true });

                    // Only the newest call owns _cancelLocationChangeAction; older calls still
                    // awaiting see their controller cancelled and stop at the next Cancelled
                    // check.
                    _cancelLocationChangeAction?.Cancel();

                    TaskCancel cancelController = new TaskCancel();
                    _cancelLocationChangeAction = cancelController;

                    // The controller is registered before this wait, so a newer call arriving
                    // during the 500 ms marks this one cancelled; it then stops at the first check
                    // after the location query.
                    if (delay == true)
                    {
                        await Task.Delay(500);
                    }

                    AssetType assetType = null;
                    // The inner finally disposes this dialog on every path, including the early
                    // returns, before any toast is shown.
                    IProgressDialog waitingIndicator = _userDialogService.LoadingWithCatch("Finding location");
                    try
                    {
                        // Captured before the parent and locations change below, and passed on to
                        // the map updates.
                        bool isFirstLocation = _assetLocations == null || _assetLocations.Count == 0;
                        // Writing the resolved ID back into the parameter means the log in the
                        // catch block reports the ID actually used.
                        assetTypeID = assetTypeID ?? _parameter.AssetTypeID;
                        assetType = await _assetTypeRepository.FindAsync(assetTypeID);

                        // Stays null when no contract roads have been loaded, as ConvertAll is
                        // skipped by the null-conditional call.
                        List<int> contractRoadIds = _contractRoads?.ConvertAll(cr => cr._id);

                        // NetTopologySuite's Coordinate takes x then y, so longitude comes first.
                        LocationFilter locationFilter = new LocationFilter
                        {
                            AssetTypeIds = new List<int> { assetTypeID.Value },
                            Location = new Coordinate(longitude, latitude),
                            LocationWithinRange = EditAssetLocationViewModel.RangeForNearbyAsset,
                            Asset = forceAsset,
                            ContractIds = SelectedContractIDs,
                            ContractRoadIds = contractRoadIds,
                            Carriageway = Direction
                        };
                        LocationDetail locationDetail = await _locationService.GetLocationDetail(locationFilter);

                        // The location query may have taken long enough for a newer call to start;
                        // a stale result must not overwrite its state.
                        if (cancelController.Cancelled)
                        {
                            return;
                        }

                        // A found asset becomes the parent only when none is selected yet or the
                        // caller allows replacing it.
                        if (locationDetail?.Asset != null && (SelectedParentAsset == null || allowChangeAsset == true))
                        {
                            // Raised for the span of the parent and direction changes below and
                            // lowered once the parent locations are on the map.
                            _dontAdjustGps = true;
                            SelectedParentAsset = await _assetService.FindAssetCore(locationDetail.Asset._id);

                            Direction = locationDetail.Carriageway;

                            // Contract roads are reloaded for the new parent so later filters are
                            // limited to that asset's roads.
                            _contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter
                            {
                                AssetIDs = new List<int> { locationDetail.Asset._id },
                                ContractIDs = _parameter.SelectedContractIDs
                            }, true);

                            // Parent locations are loaded for the carriageway just taken from the
                            // location detail, with Forward when that is null.
                            List<AssetMapItemViewModel> parentAssetLocations = await GetParentAssetLocations(SelectedParentAsset?._id ?? 0, Direction ?? Carriageway.Forward, SelectedContractIDs);

                            await MapViewModel.SetItemsForKey(ParentAssetLocationsMapKey, parentAssetLocations, false, isFirstLocation);
                            _dontAdjustGps = false;
                        }

                        // Checked again because loading the parent, its roads and its locations
                        // awaited several calls.
                        if (cancelController.Cancelled)
                        {
                            return;
                        }

                        // With no parent the block is skipped and the method ends with the "could
                        // not locate" toast.
                        if (SelectedParentAsset != null)
                        {
                            // The jump path returns at once, so none of the chainage or drawing
                            // steps below run for it.
                            if (allowJumpToAsset && _parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Linear)
                            {
                                await JumpToAsset(latitude, longitude, _parentAssetType.Name, markerType, defaultStartAndEnd);
                                return;
                            }
                            else if (_parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Linear)
                            {
                                if (markerType == MapMarkerType.Centre || markerType == MapMarkerType.Point)
                                {
                                    // For a centre or point marker in unlocked mode, the device's own GPS
                                    // fix is used if one exists, rather than the point passed in.
                                    if (_locationTrackingService?.CurrentLocation?.Coordinates is MvxCoordinates locationService1 && UnlockedSelected == true)
                                    {
                                        await SetAssetGPS(locationService1.Latitude, locationService1.Longitude);
                                    }
                                    else
                                    {
                                        await SetAssetGPS(latitude, longitude);
                                    }
                                }
                                //Plot end points if the map supports it
                                else
                                {
                                    // LineEnd stores the end marker; any other marker type
                                    // reaching here stores the start marker.
                                    if (markerType == MapMarkerType.LineEnd)
                                    {
                                        _assetEndMarker = GetAssetEndPointMarkerGPS(latitude, longitude, markerType);
                                    }
                                    else
                                    {
                                        _assetStartMarker = GetAssetEndPointMarkerGPS(latitude, longitude, markerType);
                                    }

                                    // Both ends must be known before the start-end layer is
                                    // replaced, so a single tap leaves the layer as it was.
                                    if (_assetStartMarker != null && _assetEndMarker != null)
                                    {
                                        await MapViewModel.SetItemsForKey(
                                            AssetStartEndPointsMapKey,
                                            new List<AssetMapItemViewModel>() { _assetStartMarker, _assetEndMarker },
                                            cluster: false,
                                            resetBounds: false);
                                    }
                                }
                            }
                            //If parent is a Polygon we just use the same lat/long everywhere
                            else if (_parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Polygon || _parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.MultiLineString)
                            {
                                await SetAssetGPS(latitude, longitude);
                            }

                            _dontAdjustGps = true;
                            // An end chainage is only accepted when it lies past the start or no
                            // start exists, and a start only when it lies before the end or no end
                            // exists, so the range never inverts; a centre or point marker always
                            // sets the start.
                            if (markerType == MapMarkerType.LineEnd && (locationDetail?.Chainage > ChainageFrom || ChainageFrom == null))
                            {
                                // The lifted comparison is false when the detail or its chainage
                                // is null, so a null result only clears the end when no start
                                // exists.
                                ChainageTo = locationDetail?.Chainage;
                            }
                            else if ((markerType == MapMarkerType.LineStart && (locationDetail?.Chainage < ChainageTo || ChainageTo == null)) || markerType == MapMarkerType.Centre || markerType == MapMarkerType.Point)
                            {
                                ChainageFrom = locationDetail?.Chainage;

                                if (defaultStartAndEnd)
                                {
                                    // The end is set to the start plus DefaultLengthForNewAsset; a
                                    // null start clears the end as well.
                                    ChainageTo = ChainageFrom == null ? null : ChainageFrom + EditAssetLocationViewModel.DefaultLengthForNewAsset;
                                }
                            }

                            //Draw the asset with respect to position of the parent (a point asset was placed above)
                            if (ChainageFrom != null && ChainageTo != null && SelectedParentAsset != null && markerType != MapMarkerType.Point)
                            {
                                // Drawing here happens only in locked mode; the offset mode builds
                                // its location further down instead.
                                if (ParentPosition == ParentAssetPosition.Locked)
                                {
                                    Carriageway carriageway = Direction ?? Carriageway.Forward;

                                    if (!await DrawLineBetween(SelectedParentAsset._id, carriageway, ChainageFrom.Value, ChainageTo.Value, false))
                                    {

                                        // When the first draw fails on the given carriageway, one
                                        // retry is made on the other carriageway.
                                        Carriageway fallbackCarriageway = carriageway == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;

                                        List<AssetLocationWithWkb> assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = SelectedParentAsset._id }, true);

                                        // The parent's full span runs from the lowest ChainageFrom
                                        // to the highest ChainageTo over all its locations.
                                        int? startChainage = assetLocations.OrderBy(al => al.ChainageFrom).FirstOrDefault()?.ChainageFrom;
                                        int? endChainage = assetLocations.OrderByDescending(al => al.ChainageTo).FirstOrDefault()?.ChainageTo;

                                        if (startChainage != null && endChainage != null)
                                        {
                                            // Chainages are mirrored to be measured from the other
                                            // end, swapping start and end. For a parent spanning 0
                                            // to 1000 and a range of 100 to 300, offset is (1000 -
                                            // 300) + 0 = 700 and newRadiusFrom is (1000 - 100) + 0
                                            // = 900, so 700 to 900 is drawn on the fallback
                                            // carriageway.
                                            int? offset = ((endChainage - ChainageTo) + startChainage);
                                            int? newRadiusFrom = ((endChainage - ChainageFrom) + startChainage);

                                            await DrawLineBetween(SelectedParentAsset._id, fallbackCarriageway, offset.Value, newRadiusFrom.Value, true);
                                        }
                                    }

                                }
                            }

                            // Offset mode regenerates the offset location; otherwise the asset's
                            // locations are placed on the map, resetting the view when this was
                            // the first location.
                            if (ParentPosition == ParentAssetPosition.Offset)
                            {
                                await GenerateOffsetLocation(false);
                            }
                            else
                            {
                                await SetAssetLocationsOnMap(isFirstLocation);
                            }

                            _dontAdjustGps = false;
                            // Returning here skips the toast, which is meant only for the case
                            // where no parent asset was found.
                            return;
                        }
                    }
                    finally
                    {
                        waitingIndicator?.Dispose();
                    }

                    // Shown after the dialog is disposed; an asset type that was not found leaves
                    // an empty name in the message.
                    _userDialogService.StandardToast($"Could not locate any {assetType?.Name ?? ""} assets within {RangeForNearbyAsset}m of your current location.", _longToastTime);
                }
                catch (Exception e)
                {
                    // Logged as critical with every argument and the host last used by the full
                    // sync service, which is resolved from the IoC container.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditAssetLocationViewModel), $"Failed UseLocationToDetermineChainage, latitude {latitude}, longitude {longitude}, allowChangeAsset {allowChangeAsset}, " +
                        $"allowJumpToAsset {allowJumpToAsset}, markerType {markerType}, defaultStartAndEnd {defaultStartAndEnd}, forceAsset {forceAsset}, assetTypeID {assetTypeID}", e, Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost);
                    throw e;
                }
            }
            finally
            {
                // Pairs with the true raised at the start so listeners can end any busy state they
                // show.
                CalculatingValues?.Invoke(this, new EditAssetLocationCalculatingEventArgs { Calculating = false });
            }
        }

        public enum Field
        {
            Contracts,
            ParentAsset,
            Direction,
            Location
        }

        public enum Side
        {
            Left,
            Right
        }
    }
}
