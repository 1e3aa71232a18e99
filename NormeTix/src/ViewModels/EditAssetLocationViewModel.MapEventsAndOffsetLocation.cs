/*
 * Handles the map, barcode and field-change interactions used while editing an asset's location.
 * Taps and marker drags go to one of two paths: chainage lookup against a linear parent asset, or
 * direct GPS placement. Polygon taps add vertices instead. Handlers for map drags and direction,
 * chainage and offset changes are attached while the view is visible and detached when it
 * disappears. An offset line is built from a substring of the parent asset's geometry and shifted
 * left or right; rapid edits are debounced and cancelled through the shared
 * _cancelLocationChangeAction. Changing the contract selection clears all location state and map
 * layers before raising ContractsChanged.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Xamarin.Essentials;
using NormeTix.Data.DataServices.Roads;
using MvvmCross;
using NormeTix.Models;
using NormeTix.Data.DataServices.Assets;
using NetTopologySuite.IO;
using NormeTix.Data.DataServices.ContractRoads;

#endregion

namespace NormeTix.ViewModels
{
    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {

        /// <summary>
        /// Scans a barcode and looks up asset cores with that barcode in the selected contracts.
        /// One match becomes the parent asset straight away, and several matches are offered in an
        /// action sheet. An empty scan, no selected contracts or no match ends the method with no
        /// change.
        /// </summary>
        private async Task ScanAssetBarcode()
        {
            var barcodeToScan = await _barcodeScannerService.ScanBarcode();

            if (string.IsNullOrWhiteSpace(barcodeToScan) || !ContractsSelected)
                return;

            var foundAssets = await _assetService.GetAssetCores(new AssetFilter
            {
                Barcode = barcodeToScan,
                ContractIds = SelectedContractIDs
            }, false);

            if (foundAssets.IsNullOrEmpty())
                return;

            // A single match skips the action sheet entirely.
            if (foundAssets.Count == 1)
            {
                await ParentAssetSelected(foundAssets[0]);
                return;
            }

            var actionSheetOptions = new List<ActionSheetOption>();

            // Each lambda captures its own foundAsset, because C# foreach variables are scoped per
            // iteration, so every option selects the asset it displays.
            foreach (var foundAsset in foundAssets)
                actionSheetOptions.Add(new ActionSheetOption(foundAsset.ToString())
                {
                    Action = async () => await ParentAssetSelected(foundAsset)
                });

            // ActionSheet is not awaited, so this method returns while the sheet is open and the
            // selection happens later through the option's Action.
            _userDialogService.ActionSheet(new ActionSheetConfig()
            {
                Title = "Found multiple assets for that barcode.  Pick one:",
                Options = actionSheetOptions
            });
        }

        /// <summary>
        /// Each get returns a new delegate that calls PopulateParentAsset with true.
        /// </summary>
        public Func<Task> PopulateParentAssetFunction
        {
            get
            {
                return async () => await PopulateParentAsset(true);
            }
        }

        /// <summary>
        /// Each subscription here is paired with a removal in ViewDisappeared, so a view that
        /// appears again holds one handler per event rather than several.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            this.MapViewModel.ItemDragged += MapViewModel_ItemDragged;
            DirectionChanged += DirectionChangedHandler;
            ChainageFromChanged += ChainageFromChangedHandler;
            ChainageToChanged += ChainageToChangedHandler;
            OffsetChanged += OffsetChangedHandler;
        }

        /// <summary>
        /// The handlers removed must match those added in ViewAppeared exactly, or stale handlers
        /// would keep firing after the view is hidden.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            this.MapViewModel.ItemDragged -= MapViewModel_ItemDragged;
            DirectionChanged -= DirectionChangedHandler;
            ChainageFromChanged -= ChainageFromChangedHandler;
            ChainageToChanged -= ChainageToChangedHandler;
            OffsetChanged -= OffsetChangedHandler;
        }

        /// <summary>
        /// Drags are ignored until the asset has at least one location. Marking the parameter as
        /// changed happens only inside that check.
        /// </summary>
        private async void MapViewModel_ItemDragged(object sender, MapViewModelMarkerDraggedCommandEventArgs e)
        {
            if (_parameter.AssetDetails.AssetLocations.Count > 0)
            {
                // A Locked or Offset parent position on a linear parent keeps the dragged point
                // tied to that parent, with asset switching disallowed.
                if ((ParentPosition == DatabaseValue.ParentAssetPosition.Locked || ParentPosition == DatabaseValue.ParentAssetPosition.Offset)
                    && _parameter.AssetDetails.ParentSpatialType == DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    // The coordinate's Y is passed before its X, matching the argument order used
                    // by the tap handler.
                    await UseLocationToDetermineChainage(e.Coordinate.Y, e.Coordinate.X,
                        allowChangeAsset: false,
                        allowJumpToAsset: true, markerType: e.ViewModel.MarkerType, defaultStartAndEnd: false, forceAsset: SelectedParentAsset);
                }
                else
                {
                    // Fire-and-forget; map bounds are kept so the view does not jump while the
                    // user drags.
                    SetAssetGPS(e.Coordinate.Y, e.Coordinate.X, resetMapBounds: false).DoNotAwait();
                }

                // Changed is sticky once true, and drags only set it after initialization.
                _parameter.Changed = _parameter.Changed || _initialized;
            }
        }


        /// <summary>
        /// Creates an empty location row for this asset and adds it to the asset's details, then
        /// wraps it in a map item with the given geometry. Both lists grow together here, so
        /// _assetLocations[0] refers to the first location added.
        /// </summary>
        private void AddAssetMapItem(Geometry geometry)
        {
            var assetLocation = new AssetLocationAsset()
            {
                AssetID = _parameter.AssetDetails.AssetID
            };
            _parameter.AssetDetails.AssetLocations.Add(assetLocation);

            // A missing background colour falls back to green, and a missing foreground colour
            // falls back to white.
            _assetLocations.Add(new AssetMapItemViewModel(assetLocation)
            {
                LocationGeometry = geometry,
                AssetTypeId = _parameter.AssetTypeID,
                AssetTypeBackgroundColour = _parameter?.AssetDetails?.AssetTypeBackgroundColour == null ? Colour.NormeTixGreen : ColorConverters.FromHex(_parameter.AssetDetails.AssetTypeBackgroundColour),
                AssetTypeForegroundColour = _parameter?.AssetDetails?.AssetTypeForegroundColour == null ? Colour.White : ColorConverters.FromHex(_parameter.AssetDetails.AssetTypeForegroundColour),
                AssetTypePrefix = _parameter.AssetDetails.AssetTypePrefix,
                Draggable = CanEditLocation && !(_parameter.AssetID != null && !_parameter.ParentInAssetsContract && assetLocation.AssetTypeSpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && (ParentPosition == null || ParentPosition != DatabaseValue.ParentAssetPosition.Unlocked))
            });

            // Called after the item is added, so it sees the new location.
            SetNavigationLocation();

        }


        /// <summary>
        /// Accepts a tap only for a new asset with no locations yet, or while the map is in drawing
        /// mode, and only when contracts are selected. For example, a tap on an existing asset
        /// outside drawing mode is ignored.
        /// </summary>
        private async Task HandleMapTapped(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            if (_assetLocations == null)
                return;

            if (!(_newAsset && _assetLocations.Count == 0) && !this.MapViewModel.InDrawingMode)
                return;

            if (!ContractsSelected)
                return;

            HideValidation();

            // Point assets with a linear parent resolve the tap to a chainage and may switch
            // asset; other point assets take the raw GPS position. Polygon taps fall through to
            // add a vertex, and any other spatial type is ignored.
            switch (_parameter.AssetDetails.SpatialType)
            {
                case DatabaseValue.AssetTypeSpatialType.Point:
                    if (_parameter.ParentAssetTypeID != null && _parameter.AssetDetails.ParentSpatialType == DatabaseValue.AssetTypeSpatialType.Linear)
                        await UseLocationToDetermineChainage(coordinate.Y, coordinate.X, allowChangeAsset: true, allowJumpToAsset: true, markerType: MapMarkerType.Point, defaultStartAndEnd: false, forceAsset: SelectedParentAsset, assetTypeID: _parameter.ParentAssetTypeID);
                    else
                        await SetAssetGPS(coordinate.Y, coordinate.X, resetMapBounds: false);
                    return;
                case DatabaseValue.AssetTypeSpatialType.Polygon:
                    break;
                default:
                    return;
            }

            await AddVertexToPolygon(coordinate.Y, coordinate.X, resetMapBounds: false);
        }

        /// <summary>
        /// The three handlers below forward events to their commands with a null parameter.
        /// </summary>
        private void DirectionChangedHandler(object sender, EventArgs e)
        {
            DirectionChangedCommand.Execute(null);
        }

        private void ChainageFromChangedHandler(object sender, EventArgs e)
        {
            ChainageFromChangedCommand.Execute(null);
        }
        private void ChainageToChangedHandler(object sender, EventArgs e)
        {
            ChainageToChangedCommand.Execute(null);
        }
        /// <summary>
        /// e.Delay becomes the debounce flag, so a false value regenerates the offset line
        /// immediately.
        /// </summary>
        private async void OffsetChangedHandler(object sender, OffsetChangedEventArgs e)
        {
            await GenerateOffsetLocation(e.Delay);
        }

        /// <summary>
        /// Returns originalChainage unchanged for a null coordinate. Otherwise it asks the location
        /// service for the point's detail, restricted to the selected parent, contracts,
        /// carriageway and contract roads, and returns its chainage or null. _contractRoads must
        /// already be filled, as TrimParentAssetToContracts does, because ConvertAll is called on
        /// it directly.
        /// </summary>
        private async Task<int?> GetChainageFromGPS(Coordinate coordinate, int? originalChainage)
        {
            if (coordinate == null)
                return originalChainage;

            var contractRoadIds = _contractRoads.ConvertAll(cr => cr._id);

            var locationDetail = await _locationService.GetLocationDetail(new Data.DataServices.Location.LocationFilter
            {
                Asset = SelectedParentAsset,
                ContractIds = SelectedContractIDs,
                ChainageRanges = null,
                Carriageway = Direction,
                ContractRoadIds = contractRoadIds,
                Location = coordinate is null ? null : new NetTopologySuite.Geometries.Coordinate(coordinate.X, coordinate.Y)
            });

            return locationDetail?.Chainage;
        }

        /// <summary>
        /// True when any contract road has both forward chainage ends; false when _contractRoads is
        /// null or empty.
        /// </summary>
        private bool HasForwardInContract => _contractRoads?.Any(cr => cr.ChainageFromForward != null && cr.ChainageToForward != null) ?? false;

        private bool HasReverseInContract => _contractRoads?.Any(cr => cr.ChainageToReverse != null && cr.ChainageFromReverse != null) ?? false;

        /// <summary>
        /// Fetches contract roads for the parent asset in the selected contracts and stores them in
        /// _contractRoads for GetChainageFromGPS and the carriageway flags. It then clips each
        /// asset location to each matching contract range and returns the clipped geometries. The
        /// returned rows carry only WKB and chainages, with no ID or carriageway.
        /// </summary>
        private async Task<List<AssetLocationAsset>> TrimParentAssetToContracts(int parentAssetID, List<int> contractIDs, List<AssetLocationAsset> assetLocations)
        {
            //Pull out the chainage ranges
            var chainageRangesInContracts = new List<ChainageRange>();
            var contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter
            {
                AssetIDs = new List<int> { parentAssetID },
                ContractIDs = _parameter.SelectedContractIDs
            });
            _contractRoads = contractRoads;

            foreach (var roadrange in _contractRoads)
            {
                if (roadrange.ChainageFromForward != null && roadrange.ChainageToForward != null)
                    chainageRangesInContracts.Add(new ChainageRange
                    {
                        Carriageway = DatabaseValue.Carriageway.Forward,
                        MinChainage = roadrange.ChainageFromForward,
                        MaxChainage = roadrange.ChainageToForward
                    });

                // For the reverse carriageway, ChainageToReverse is treated as the minimum and
                // ChainageFromReverse as the maximum.
                if (roadrange.ChainageToReverse != null && roadrange.ChainageFromReverse != null)
                    chainageRangesInContracts.Add(new ChainageRange
                    {
                        Carriageway = DatabaseValue.Carriageway.Reverse,
                        MinChainage = roadrange.ChainageToReverse,
                        MaxChainage = roadrange.ChainageFromReverse
                    });
            }

            var resultAssetLocations = new List<AssetLocationAsset>();
            foreach (var range in chainageRangesInContracts)
            {
                foreach (var assetLocation in assetLocations)
                {
                    //We have found the chainage range where carriageway matches the asset location, and its range intersects with the range which the contract covers
                    //Cut it down to the intersect
                    if (assetLocation.AssetLocationCarriageway == (int?)range.Carriageway
                        && range.MinChainage < assetLocation.AssetLocationChainageTo
                        && assetLocation.AssetLocationChainageFrom < range.MaxChainage
                        )
                    {
                        // .Value is used here because the lifted comparisons above are false
                        // whenever a chainage is null, so these values are present.
                        int chainageFromToRender = Math.Max(assetLocation.AssetLocationChainageFrom.Value, range.MinChainage.Value);
                        int chainageToToRender = Math.Min(assetLocation.AssetLocationChainageTo.Value, range.MaxChainage.Value);
                        // One location can produce several results, one per overlapping range; a
                        // null substring adds nothing.
                        var substringResult = await _assetLocationService.GetSubstringForChainage(assetLocation.AssetLocationId, chainageFromToRender, chainageToToRender);

                        if (substringResult != null)
                        {
                            var wkbWriter = new WKBWriter();
                            resultAssetLocations.Add(new AssetLocationAsset
                            {
                                LocationWkb = wkbWriter.Write(substringResult),
                                AssetLocationChainageFrom = chainageFromToRender,
                                AssetLocationChainageTo = chainageToToRender
                            });
                        }
                    }
                }
            }

            return resultAssetLocations;
        }

        /// <summary>
        /// Builds the asset line as an offset from the parent's geometry between ChainageFrom and
        /// ChainageTo on Direction, then places it as the first map location. It does nothing
        /// unless offset, side, both chainages and direction are all set.
        /// </summary>
        private async Task GenerateOffsetLocation(bool debounceDelay = true)
        {
            //Ensures that we don't attempt to generate this when it infact isnt neccesary
            if (Offset == null || OffsetSide == null || ChainageFrom == null || ChainageTo == null || Direction == null)
                return;

            //So it's a bit easier to work with
            var offset = Offset.Value;
            var offsetSide = OffsetSide.Value;
            var chainageFrom = ChainageFrom.Value;
            var chainageTo = ChainageTo.Value;
            var direction = Direction.Value;

            // Each call cancels the previous one and installs its own token. After the 2000 ms
            // wait, a call that has been superseded returns. For example, three offset edits
            // within two seconds leave only the last one running.
            try
            {
                //Cancel any previous offset events
                _cancelLocationChangeAction?.Cancel();

                //Start a new change offset event
                var thisChangeLocationCall = new TaskCancel();
                _cancelLocationChangeAction = thisChangeLocationCall;

                if (debounceDelay)
                    await Task.Delay(2000);

                if (thisChangeLocationCall.Cancelled)
                    return;

                // The loading dialog is disposed when the using block ends, including on the early
                // returns inside it.
                using (_userDialogService.LoadingWithCatch("Updating location"))
                {

                    var substring = await _assetLocationService.GetSubstringsForChainage(_selectedParentAsset._id, direction, chainageFrom, chainageTo);
                    LineString parentLineString = null;

                    // With no substring on the requested carriageway, both chainages are mapped to
                    // the opposite carriageway and the geometry is fetched there.
                    if (substring.IsNullOrEmpty())
                    {
                        var otherDirection = Direction == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;

                        var roadService = Mvx.IoCProvider.Resolve<IRoadService>();
                        var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();

                        var parentAssetID = SelectedParentAsset?._id;
                        // A missing road passes 0 as the road id.
                        var foundRoad = await roadService.Repository.FindAsync(road => road.AssetID == parentAssetID);

                        var otherDirectionChainageFrom = await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0, direction, chainageFrom);

                        var otherDirectionChainageTo = await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0, direction, chainageTo);

                        //Swap to and from round if they're the wrong side round
                        if (otherDirectionChainageFrom > otherDirectionChainageTo)
                        {
                            var otherDirectionChainageToTemp = otherDirectionChainageTo;
                            otherDirectionChainageTo = otherDirectionChainageFrom;
                            otherDirectionChainageFrom = otherDirectionChainageToTemp;
                        }

                        if (otherDirectionChainageFrom != null && otherDirectionChainageTo != null)
                        {
                            //Get the substring data
                            substring = await _assetLocationService.GetSubstringsForChainage(_selectedParentAsset._id, otherDirection, otherDirectionChainageFrom.Value, otherDirectionChainageTo.Value);
                            parentLineString = CreateLineStringFromLineStringList(substring);
                            // The opposite-carriageway line is reversed so it runs in the
                            // requested direction's order.
                            parentLineString = parentLineString.Reverse() as LineString;
                        }
                    }
                    else
                    {
                        parentLineString = CreateLineStringFromLineStringList(substring);
                    }

                    // Cancellation is checked after each await, so a superseded call never writes
                    // stale geometry.
                    if (thisChangeLocationCall.Cancelled)
                        return;

                    var lineStrings = new List<LineString>();
                    var error = false;

                    if (thisChangeLocationCall.Cancelled)
                        return;

                    // Right-side offsets are negated: an offset of 3 on the right is passed as -3,
                    // and on the left as 3.
                    await _assetLocationService.GetOffsetLineString(parentLineString, offset * (offsetSide == Side.Right ? -1 : 1));
                    var offsetLineString = await _assetLocationService.GetOffsetLineString(parentLineString, offset * (offsetSide == Side.Right ? -1 : 1));

                    // A null offset line is flagged for the alert below and leaves lineStrings
                    // empty.
                    if (offsetLineString == null)
                    {
                        error = true;
                    }
                    else
                    {
                        lineStrings.Add(offsetLineString);
                    }

                    Coordinate lastCoordinate = null;

                    var finalCoordinateList = new List<Coordinate>();

                    // lineStrings holds at most one line, so only the first-line branch runs: it
                    // copies the coordinates and records the last one. Zero-length lines are
                    // skipped.
                    foreach (var lineString in lineStrings)
                    {
                        if (thisChangeLocationCall.Cancelled)
                            return;

                        if (lineString.Length < double.Epsilon)
                            continue;

                        if (lastCoordinate != null)
                        {
                            var newLine = new LineString(new[] { lineString.Coordinates[0], lastCoordinate });
                            var distance = (newLine?.Length ?? 0) * 87000;

                            // The scaled length of the joining segment must be below 5 for a later
                            // line to be appended.
                            if (distance < 5)
                            {
                                finalCoordinateList.AddRange(lineString.Coordinates);
                            }
                        }
                        else if (lineString != null && lineString.Count > 0)
                        {
                            finalCoordinateList.AddRange(lineString.Coordinates);
                            lastCoordinate = lineString[lineString.Count - 1];
                        }
                    }

                    if (error)
                        await _userDialogService.AlertAsync("Some offset lines were unable to be generated, please report this issue if it continues occurring.", "Unable to generate");

                    // An empty result shows a toast about chainage order and returns before the
                    // map is touched.
                    if (finalCoordinateList.Count == 0)
                    {
                        _userDialogService.StandardToast($"Failed to determine the asset line.  Please make sure that {ChainageTerm} From is less than {ChainageTerm} To.");
                        return;
                    }

                    LineString completeOffsetLineString = new LineString(finalCoordinateList.ToArray());

                    if (thisChangeLocationCall.Cancelled)
                        return;

                    // The first map item's geometry is reused when one exists; otherwise a new
                    // item and location row are created.
                    if (_assetLocations.Count == 0)
                        AddAssetMapItem(completeOffsetLineString);
                    else
                        _assetLocations[0].LocationGeometry = completeOffsetLineString;

                    if (thisChangeLocationCall.Cancelled)
                        return;

                    await SetAssetLocationsOnMap(true);
                }
            }
            catch (Exception e)
            {
                var synchroniser = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditAssetLocationViewModel), $"Failed {nameof(GenerateOffsetLocation)}, parent asset {SelectedParentAsset?._id}, chainage {chainageFrom} - {chainageTo} on {direction}, offset {offsetSide} {offset}", e, synchroniser.LastUsedHost);
            }
            finally
            {
                // Runs on every exit from the try, including early returns, so Calculating is
                // always reset to false once work has started.
                CalculatingValues?.Invoke(this, new EditAssetLocationCalculatingEventArgs { Calculating = false });
            }
        }

        /// <summary>
        /// Any contract toggle discards the parent, direction, chainages, all locations and three
        /// map layers before updating the selection. _dontAdjustGps is true for the whole reset.
        /// </summary>
        private void NewContractAsset_ContractSelected(object sender, AssetContractSelectedEventArgs e)
        {
            _dontAdjustGps = true;

            SelectedParentAsset = null;
            Direction = null;

            ChainageFrom = null;
            ChainageTo = null;
            _assetLocations?.Clear();
            _parameter.AssetDetails.AssetLocations?.Clear();
            this.MapViewModel.RemoveItems(AssetLocationsMapKey);
            this.MapViewModel.RemoveItems(ParentAssetLocationsMapKey);
            this.MapViewModel.RemoveItems(AssetStartEndPointsMapKey);

            // The ID is added only if it is absent and removed only if it is present, so the list
            // never holds duplicates.
            var selected = _parameter.SelectedContractIDs.IndexOf(e.ContractID) >= 0;

            if (e.Selected && !selected)
            {
                _parameter.SelectedContractIDs.Add(e.ContractID);
                HideValidation();
            }
            else if (!e.Selected && selected)
            {
                _parameter.SelectedContractIDs.Remove(e.ContractID);
            }

            // These properties depend on the contract selection or the cleared state, so bound
            // views refresh them here.
            RaisePropertyChanged(() => ShowNearestAssetButton);
            RaisePropertyChanged(() => ShowNearestAssetProgress);
            RaisePropertyChanged(() => ContractsSelected);
            RaisePropertyChanged(() => CanEditLocation);
            RaisePropertyChanged(() => ShowChainageFromButton);
            RaisePropertyChanged(() => ShowChainageToButton);
            RaisePropertyChanged(() => UnlockedModeEnabled);
            RaisePropertyChanged(() => OffsetModeEnabled);
            RaisePropertyChanged(() => ShowParentAsset);
            RaisePropertyChanged(() => ShowUseCurrentLocation);
            RaisePropertyChanged(() => ShowMap);
            RaisePropertyChanged(() => ShowUseCurrentLocation);
            RaisePropertyChanged(() => ParentPosition);
            RaisePropertyChanged(() => ParentPositionInt);

            // Drawing is enabled only for polygon asset types when editing is allowed.
            this.MapViewModel.AllowDrawing = AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Polygon && CanEditLocation;

            _dontAdjustGps = false;

            // ContractsChanged is raised after the flag is cleared and all state is updated, so
            // listeners see the final selection.
            ContractsChanged?.Invoke(this, new EventArgs());

            RaisePropertyChanged(() => ShowDirection);
        }
    }
}
