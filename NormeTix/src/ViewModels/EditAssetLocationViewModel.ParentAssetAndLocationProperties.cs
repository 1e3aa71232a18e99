using static NormeTix.Constants;
using NormeTix.Data;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.ViewModels.DropDown;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NetTopologySuite.Geometries;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels
{
    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        /// <summary>
        /// Only rebuilds the parent list when forced or when nothing is loaded yet. It configures
        /// the proximity filter with the parent type, selected contracts and excluded asset IDs,
        /// then leaves the fetch to whoever handles PopulateAssetRequest.
        /// </summary>
        public async Task PopulateParentAsset(bool reload)
        {
            if (reload || ParentAssets.Count == 0)
            {
                ParentAssetLoading = true;
                // A missing parent type ID becomes 0 through GetValueOrDefault.
                AssetProximityFilterViewModel.AssetTypeIds = new List<int> { _parameter.ParentAssetTypeID.GetValueOrDefault() };
                AssetProximityFilterViewModel.InAllContractIds = SelectedContractIDs;
                AssetProximityFilterViewModel.NotAssetIds = _parameter.NotAssetIDs;
                PopulateAssetRequest?.Invoke(this, new EventArgs());
                ParentAssetLoading = false;
            }
        }

        /// <summary>
        /// Centres the map on the first asset location only; other entries are ignored, and an
        /// empty list leaves the map where it is.
        /// </summary>
        private void SetNavigationLocation()
        {
            if (_assetLocations.Count > 0)
            {
                var assetLocation = _assetLocations[0];
                Coordinate navigateToCoordinate = null;

                // Points use their own coordinate, lines their first vertex, multi-lines the first
                // vertex of their first line, and polygons their centroid. Any other geometry type
                // leaves the coordinate null, so no navigation happens.
                switch (assetLocation.LocationGeometry)
                {
                    case Point point:
                        navigateToCoordinate = point.Coordinate;
                        break;
                    case LineString lineString:
                        navigateToCoordinate = lineString.Coordinates[0];
                        break;
                    case MultiLineString multiLineString:
                        navigateToCoordinate = multiLineString.Geometries[0].Coordinates[0];
                        break;
                    case Polygon polygon:
                        navigateToCoordinate = polygon.Centroid.Coordinate;
                        break;
                }

                if (navigateToCoordinate != null)
                {
                    // NetTopologySuite stores longitude in X and latitude in Y, so they are
                    // swapped into the named fields here.
                    MapViewModel.NavigateToCoordinate = new MvvmCross.Plugin.Location.MvxCoordinates
                    {
                        Latitude = navigateToCoordinate.Y,
                        Longitude = navigateToCoordinate.X
                    };
                }
            }
        }

        public ICommand ParentAssetSelectedCommand
        {
            // A new command instance is created on every read of this property.
            get { return new MvxAsyncCommand<AssetCore>(ParentAssetSelected); }
        }

        public async Task ParentAssetSelected(AssetCore asset)
        {
            _parameter.Changed = true;
            // Going through the property setter also writes ParentAssetID into AssetDetails and
            // refreshes ShowDirection, ShowChainage, ShowLockedMode and ShowMap.
            SelectedParentAsset = asset;
            HideValidation();

            // Contract roads are limited to the chosen parent and the selected contracts. They are
            // fetched before the direction checks below, which read HasForwardInContract and
            // HasReverseInContract.
            _contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter
            {
                AssetIDs = new List<int> { asset._id },
                ContractIDs = _parameter.SelectedContractIDs
            });

            //If no direction explicitly selected, then use the parent asset one.
            if (Direction == null)
            {
                // When the parent has no direction either, the enum's zero value is used instead
                // of leaving Direction null.
                Direction = (Carriageway?)asset?.Direction ?? default(Carriageway);
            }

            //If the state of the location can't support the current direction, then change it
            if (Direction == Carriageway.Forward && !HasForwardInContract && HasReverseInContract)
            {
                // For example, Forward chosen while the contract holds only reverse roads switches
                // to Reverse. When neither direction is present, the value is left unchanged.
                Direction = Carriageway.Reverse;
            }
            else if (Direction == Carriageway.Reverse && !HasReverseInContract && HasForwardInContract)
            {
                Direction = Carriageway.Forward;
            }

            // Chainage from the previous parent would be meaningless on the new one. Clearing it
            // raises ChainageFromChanged/ChainageToChanged only when a value was set and
            // _dontAdjustGps is off.
            ChainageFrom = null;
            ChainageTo = null;
            // ShowDirection depends on the contract-road flags just recomputed, which the
            // SelectedParentAsset setter raised before the roads were loaded.
            await RaisePropertyChanged(() => ShowDirection);

            //Load up the map with the locations of the selected asset
            var assetLocations = await GetParentAssetLocations(asset._id, Direction.GetValueOrDefault(), SelectedContractIDs);
            // Drawn under the parent key, so these markers can later be removed separately from
            // the asset's own markers.
            await MapViewModel.SetItemsForKey(ParentAssetLocationsMapKey, assetLocations, false, true);

            //Try and determine the chainage if possible
            var coordinates = _locationTrackingService?.CurrentLocation?.Coordinates;
            // Without a current GPS fix the chainage stays cleared and the user has to enter or
            // find it.
            if (coordinates != null)
            {
                // The switch is on the edited asset's spatial type, not the parent's. Spatial
                // types other than Point and Linear get no automatic positioning.
                switch (_parameter.AssetDetails.SpatialType)
                {
                    case AssetTypeSpatialType.Point:
                        double latitude = coordinates.Latitude;
                        double longitude = coordinates.Longitude;
                        // A point inside a polygon parent is placed on the parent itself rather
                        // than measured along it.
                        if ((await _assetTypeRepository.FindAsync(asset.AssetTypeID)).SpatialType == (int)AssetTypeSpatialType.Polygon)
                        {
                            //Jump to the parent asset
                            await JumpToAsset(null, null, _parentAssetType.Name, MapMarkerType.Point, false, true);
                        }
                        else
                        {
                            //Determine the closest location to the parent asset
                            //Use the current location to do that
                            await UseLocationToDetermineChainage(latitude, longitude, false, true, MapMarkerType.Point, false, asset);
                        }
                        break;
                    case AssetTypeSpatialType.Linear:
                        // Linear assets differ from the point case only in the line marker and the
                        // flag set to true.
                        await UseLocationToDetermineChainage(coordinates.Latitude, coordinates.Longitude, false, true, MapMarkerType.Line, true, asset);
                        break;
                }
            }
        }

        public AssetProximityDropDownFilterViewModel AssetProximityFilterViewModel { get; private set; }

        public bool ParentAssetLoading
        {
            get => _assetParentLoading;
            set => SetProperty(ref _assetParentLoading, value);
        }

        public bool ShowParentAsset
        {
            // The picker appears for new assets, or for existing ones whose parent lies in the
            // same contract. Otherwise ShowParentAbsentMessage covers the existing-asset case.
            get { return _parameter.ParentAssetTypeID.HasValue && SelectedContractIDs.Count > 0 && (!_parameter.AssetID.HasValue || _parameter.ParentInAssetsContract); }
        }

        public bool ShowParentAbsentMessage
        {
            get
            {
                // Both null and 0 count as "no parent". The message is shown only for saved assets
                // (AssetID set) whose parent is outside the contract.
                return _parameter.ParentAssetID is int parentAssetId && parentAssetId != 0
                    && !_parameter.ParentInAssetsContract && _parameter.AssetID.HasValue;
            }            
        }

        public string ParentAbsentMessage
        {
            get { return $"This {_parameter.AssetTypeName} has a parent but it doesn't exist in the same contract."; }
        }

        public bool ShowMap
        {
            // When a parent type is required, the map waits until a parent is chosen, because
            // positions are relative to it.
            get { return SelectedContractIDs.Count > 0 && (!_parameter.ParentAssetTypeID.HasValue || SelectedParentAsset != null); }
        }

        public bool ShowChainage
        {
            get { return _parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Linear && SelectedParentAsset != null && (!_parameter.AssetID.HasValue || _parameter.ParentInAssetsContract); }
        }

        public bool ShowChainageTo
        {
            // An end chainage only makes sense when both the asset and its parent are linear.
            get { return _parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Linear && _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Linear; }
        }

        public bool ShowNearestAssetButton
        {
            // Each button/progress pair is mutually exclusive for a given Determining* flag, so
            // exactly one of them shows while editing is allowed.
            get { return CanEditLocation && !DeterminingClosestParentAsset; }
        }

        public bool ShowNearestAssetProgress
        {
            get { return CanEditLocation && DeterminingClosestParentAsset; }
        }

        public bool ShowChainageFromButton
        {
            get { return CanEditLocation && !DeterminingClosestChainageFrom; }
        }

        public bool ShowChainageFromProgress
        {
            get { return CanEditLocation && DeterminingClosestChainageFrom; }
        }

        public bool ShowChainageToButton
        {
            get { return ShowChainageTo && CanEditLocation && !DeterminingClosestChainageTo; }
        }

        public bool ShowChainageToProgress
        {
            get { return ShowChainageTo && CanEditLocation && DeterminingClosestChainageTo; }
        }

        public bool ShowUseCurrentLocation
        {
            // "Use current location" is offered only for point assets that have no parent picker.
            get { return !ShowParentAsset && _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Point && ContractsSelected && CanEditLocation; }
        }        

        public bool HasLocation
        {
            get
            {
                // A null list gives false, because the lifted comparison null > 0 is false.
                var hasLocation = _assetLocations?.Count > 0;
                // Polygon assets count their locations from _allPolygons instead of
                // _assetLocations.
                if (_assetType.SpatialType == (int)AssetTypeSpatialType.Polygon)
                {
                    hasLocation = _allPolygons.Count > 0;
                }
                return hasLocation;
            }
        }

        public bool ScanAssetEnabled
        {
            get { return _scanAssetEnabled; }
            set => SetProperty(ref _scanAssetEnabled, value);
        }

        public int? ChainageFrom
        {
            get => _chainageFrom;
            set
            {
                // The comparison has to run before SetProperty overwrites the field, otherwise it
                // would always be false.
                var diff = _chainageFrom != value;

                SetProperty(ref _chainageFrom, value);
                _parameter.AssetDetails.ChainageFrom = _chainageFrom;
                // OR-ing with _initialized leaves Changed untouched while values are being loaded
                // during initialization.
                _parameter.Changed |= _initialized;
                // The GPS adjustment event fires only for real changes, and not while
                // _dontAdjustGps is set.
                if (!_dontAdjustGps && diff)
                {
                    ChainageFromChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public int? ChainageTo
        {
            get => _chainageTo;
            set
            {
                // Mirrors ChainageFrom for the end chainage.
                var diff = _chainageTo != value;

                SetProperty(ref _chainageTo, value);
                _parameter.AssetDetails.ChainageTo = _chainageTo;
                _parameter.Changed |= _initialized;
                if (!_dontAdjustGps && diff)
                {
                    ChainageToChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public bool ShowOffset
        {
            get { return _showOffset; }
            set { SetProperty(ref _showOffset, value); }
        }

        private async Task ResetOffsetValue()
        {
            // The clamp runs as a separate, later assignment through the Offset setter rather than
            // re-entering it, and that assignment is itself within range.
            await Task.Delay(500);

            // For example, 150 becomes 100, while 0, -5 or null become 1. The explicit null check
            // is needed because null <= 0 is false.
            if (_offset > 100)
                Offset = 100;
            else if (_offset <= 0 || _offset == null)
                Offset = 1;
            return;
        }

        public int? Offset
        {
            get => _offset;
            set
            {
                SetProperty(ref _offset, value);

                // Out-of-range values are still stored and written below; the delayed reset then
                // assigns a corrected value through this same setter.
                if ((value > 100) || (value <= 0) || value == null)
                {
                    TaskExtensions.DoNotAwait(ResetOffsetValue());
                }

                // The right side is stored as a negative X offset. For example, 5 with Right gives
                // -5, and 5 with Left or no side gives 5; a null offset stays null.
                _parameter.AssetDetails.ParentAssetPositionOffsetX = _offsetSide == Side.Right ? _offset * -1 : _offset;
                _parameter.Changed |= _initialized;
                if (!_dontAdjustGps)
                {
                    OffsetChanged?.Invoke(this, new OffsetChangedEventArgs());
                }
            }
        }

        public Side? OffsetSide
        {
            get => _offsetSide;
            set
            {
                SetProperty(ref _offsetSide, value);
                // The sign depends on the side, so the stored signed offset has to be recomputed
                // whenever the side changes.
                _parameter.AssetDetails.ParentAssetPositionOffsetX = _offsetSide == Side.Right ? _offset * -1 : _offset;
                _parameter.Changed |= _initialized;

                RaisePropertyChanged(() => OffsetLeftSelected);
                RaisePropertyChanged(() => OffsetRightSelected);

                if (!_dontAdjustGps)
                {
                    // Unlike the Offset setter, this sets Delay to false explicitly.
                    OffsetChanged?.Invoke(this, new OffsetChangedEventArgs { Delay = false });
                }
            }
        }

        public int OffsetSideInt
        {
            // -1 stands for no side selected.
            get => OffsetSide.HasValue ? (int)OffsetSide.Value : -1;
            // Any negative value clears the side. Non-negative values are cast straight to Side
            // without a range check.
            set => OffsetSide = value >= 0 ? (Side?)value : null;
        }

        public bool OffsetLeftSelected
        {
            get { return OffsetSide == Side.Left; }
        }

        public bool OffsetRightSelected
        {
            get { return OffsetSide == Side.Right; }
        }

        public ICommand OffsetLeftSelectedCommand
        {
            get { return new MvxCommand(() => OffsetSide = Side.Left); }
        }

        public ICommand OffsetRightSelectedCommand
        {
            get { return new MvxCommand(() => OffsetSide = Side.Right); }
        }

        public List<AssetCore> ParentAssets
        {
            get => _parentAssets;
            set => SetProperty(ref _parentAssets, value);
        }

        public AssetCore SelectedParentAsset
        {
            get => _selectedParentAsset;
            set
            {
                SetProperty(ref _selectedParentAsset, value);
                // Clearing the selection stores a null ParentAssetID.
                _parameter.AssetDetails.ParentAssetID = _selectedParentAsset?._id;
                _parameter.Changed |= _initialized;

                // These visibility flags all read SelectedParentAsset, so they are refreshed here.
                RaisePropertyChanged(() => ShowDirection);
                RaisePropertyChanged(() => ShowChainage);
                RaisePropertyChanged(() => ShowLockedMode);
                RaisePropertyChanged(() => ShowMap);
            }
        }

        public Carriageway? Direction
        {
            get => _direction;
            set
            {
                SetProperty(ref _direction, value);
                // Written through to AssetDetails even while _initialized is false; only the
                // Changed flag is gated.
                _parameter.AssetDetails.Direction = _direction;
                RaisePropertyChanged(() => DirectionInt);

                RaisePropertyChanged(() => ForwardSelected);
                RaisePropertyChanged(() => ReverseSelected);
                _parameter.Changed |= _initialized;
                if (!_dontAdjustGps)
                {
                    DirectionChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public bool ForwardSelected
        {
            get { return Direction == Carriageway.Forward; }
        }

        public bool ReverseSelected
        {
            get { return Direction == Carriageway.Reverse; }
        }

        public int DirectionInt
        {
            // Same -1-for-none convention as OffsetSideInt, so the selector can show no selection.
            get => Direction.HasValue ? (int)Direction.Value : -1;
            set => Direction = value >= 0 ? (Carriageway?)value : null;
        }

        public bool ShowDirection
        {
            get
            {
                // The direction choice is offered only when the parent type uses carriageways and
                // the contract has roads in both directions. With a single direction available,
                // ParentAssetSelected picks it instead.
                return _parentAssetType?.UseCarriageway == true
                    && SelectedParentAsset != null
                    && (!_parameter.AssetID.HasValue || _parameter.ParentInAssetsContract)
                    && HasForwardInContract
                    && HasReverseInContract;
            }
        }

        public string ParentAssetTitle => "Parent " + _parentAssetType?.Name;

        /// <summary>
        /// When _parentAssetType is null the ?. chain yields null, so the hint ends after "parent
        /// ".
        /// </summary>
        public string ParentAssetHint => "Please select a parent " + _parentAssetType?.Name.ToLower();

        public string ForwardTerm
        {
            // The terminology service is resolved from the IoC container on every read.
            get { return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Forward); }
        }

        public string ReverseTerm
        {
            get { return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Reverse); }
        }

        public bool ContractsSelected
        {
            get
            {
                // Null-safe: a missing parameter or contract list counts as no contracts selected.
                return _parameter?.SelectedContractIDs?.Count > 0;
            }
        }

        public ParentAssetPosition? ParentPosition
        {
            get => _parentPosition;
            set
            {
                // Kept so that an Unlocked choice the device cannot support can be reverted.
                var oldValue = _parentPosition;
                SetProperty(ref _parentPosition, value);
                if (!UnlockedModeEnabled && value == ParentAssetPosition.Unlocked)
                {
                    // The revert skips the AssetDetails write and the Changed flag, but the code
                    // after this if/else still runs with the requested value.
                    SetProperty(ref _parentPosition, oldValue);
                    _userDialogService.Alert("The device does not support this action.");
                }
                else
                {
                    _parameter.AssetDetails.ParentAssetPosition = value;
                    _parameter.Changed |= _initialized;
                }
                // The offset inputs are shown only in Offset mode.
                ShowOffset = value == ParentAssetPosition.Offset;

                RaisePropertyChanged(() => ParentPositionInt);

                RaisePropertyChanged(() => LockedSelected);
                RaisePropertyChanged(() => UnlockedSelected);
                RaisePropertyChanged(() => OffsetSelected);

                switch (value)
                {
                    case ParentAssetPosition.Locked:
                        // Non-linear parents are locked by jumping onto the parent and making the
                        // markers fixed. Linear parents instead re-run the chainage-based
                        // placement through ChainageFromChanged.
                        if (_parameter?.AssetDetails?.ParentSpatialType != AssetTypeSpatialType.Linear)
                        {
                            //Jump to the parent asset
                            TaskExtensions.DoNotAwait(JumpToAsset(null, null, _parentAssetType.Name, MapMarkerType.Point, false, true));
                            _assetLocations?.ForEach(al => al.Draggable = false);
                        }
                        else
                        {
                            //Do chainage update
                            ChainageFromChanged?.Invoke(this, new EventArgs());
                        }

                        break;
                    case ParentAssetPosition.Offset:
                        // Fire-and-forget, so the setter returns before the offset location is
                        // generated.
                        TaskExtensions.DoNotAwait(GenerateOffsetLocation(true));
                        break;
                    case ParentAssetPosition.Unlocked:
                        // Linear parents need no map change when unlocking.
                        if (_parameter?.AssetDetails?.ParentSpatialType != AssetTypeSpatialType.Linear)
                        {
                            if (_parameter?.AssetDetails?.ParentSpatialType == AssetTypeSpatialType.Point)
                            {
                                //Reload the markers on the map without the line between
                                //Completely remove the asset marker
                                MapViewModel.RemoveItems(AssetLocationsMapKey);
                                MapViewModel.RemoveItems(ParentAssetLocationsMapKey);
                                TaskExtensions.DoNotAwait(SetAssetLocationsOnMap(false));
                            }
                            else
                            {
                                //Enable the map point marker as it can't be draggable if it's locked
                                _assetLocations?.ForEach(al => al.Draggable = true);

                                foreach (var al in _assetLocations)
                                {
                                    // Each marker has to be reloaded so the map picks up the new
                                    // Draggable state.
                                    MapViewModel.ReloadItem(AssetLocationsMapKey, al);
                                }
                            }
                        }
                        break;
                }
            }
        }

        public int ParentPositionInt
        {
            get
            {
                int index;
                if (ParentPosition == null)
                {
                    index = -1;
                }
                else
                {
                    // The index is the position in the mode selector. When Unlocked is unavailable
                    // the options are Locked and Offset, so Offset moves from 2 to 1.
                    switch (ParentPosition)
                    {
                        case ParentAssetPosition.Locked:
                            index = 0;
                            break;
                        case ParentAssetPosition.Unlocked:
                            index = 1;
                            break;
                        case ParentAssetPosition.Offset:
                            index = UnlockedModeEnabled ? 2 : 1;
                            break;
                        default:
                            index = -1;
                            break;
                    }
                }
                return index;
            }
            set
            {
                // Inverse of the getter. For example, with UnlockedModeEnabled false, 1 maps to
                // Offset, and reading back Offset gives 1 again. Values outside 0 to 2 clear the
                // position.
                ParentPosition = value switch
                {
                    0 => ParentAssetPosition.Locked,
                    1 => UnlockedModeEnabled ? ParentAssetPosition.Unlocked : ParentAssetPosition.Offset,
                    2 => ParentAssetPosition.Offset,
                    _ => (ParentAssetPosition?)null
                };
            }
        }

        public bool LockedSelected
        {
            get { return ParentPosition == ParentAssetPosition.Locked; }
        }

        public bool UnlockedSelected
        {
            get { return ParentPosition == ParentAssetPosition.Unlocked; }
        }

        public bool OffsetSelected
        {
            get { return ParentPosition == ParentAssetPosition.Offset; }
        }

        public bool ShowLockedMode
        {
            get { return _parameter.ParentAssetTypeID.HasValue && SelectedParentAsset != null; }
        }

        public bool UnlockedModeEnabled
        {
            // Unlocked mode applies only to point assets that have a parent type and at least one
            // selected contract.
            get { return _parameter.ParentAssetTypeID.HasValue && _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Point && ContractsSelected; }
        }

        public bool OffsetModeEnabled
        {
            // Offset mode needs both the asset and its parent to be linear, plus at least one
            // selected contract; otherwise it is false.
            get { return _parameter.AssetDetails?.ParentSpatialType == AssetTypeSpatialType.Linear && _parameter.AssetDetails?.SpatialType == AssetTypeSpatialType.Linear ? ContractsSelected : false; }
        }

        public string ContractsTitle => _termService.GetTerminology(TerminologyKey.Contract) + " Assignment";

        public MvxObservableCollection<ContractAssetViewModel> ContractAssets
        {
            get => _contractAssets;
            set => SetProperty(ref _contractAssets, value);
        }

        public bool DeterminingClosestParentAsset
        {
            get { return _determiningClosestParentAsset; }
            set
            {
                // The button and progress flags derive from this value, so both are re-announced
                // here.
                SetProperty(ref _determiningClosestParentAsset, value);

                RaisePropertyChanged(()=> ShowNearestAssetButton);
                RaisePropertyChanged(()=> ShowNearestAssetProgress);
            }
        }

        public bool DeterminingClosestChainageFrom
        {
            get { return _determiningClosestChainageFrom; }
            set
            {
                // Same pattern as DeterminingClosestParentAsset, for the start-chainage button and
                // progress pair.
                SetProperty(ref _determiningClosestChainageFrom, value);

                RaisePropertyChanged(()=> ShowChainageFromButton);
                RaisePropertyChanged(()=> ShowChainageFromProgress);
            }
        }
    }
}
