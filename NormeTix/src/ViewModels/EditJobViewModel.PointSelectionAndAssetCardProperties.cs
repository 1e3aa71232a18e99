/*
 * Turns the start and end points picked on a linear asset into chainages for the selected
 * carriageway, and holds the bindable state behind the council, parent asset type, parent asset
 * and asset pickers of the job editor. A point selection can first prompt about excessive tagged
 * assets. It then updates the selection and chainage, validates, stamps the device GPS on the job
 * and may auto-tag job assets and place a map marker. Picker properties raise change notifications
 * for their dependent names and enabled flags, so the view refreshes them together. Commands wrap
 * the async handlers, and opening an asset builds permission-filtered arguments for the asset
 * editor.
 */
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Acr.UserDialogs;
using Mvx = MvvmCross.Mvx;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Sets DeterminingClosestChainageTo for the whole call and looks for the selected asset's
        /// closest chainage to the device's current coordinates. The asset ID list passed on is the
        /// selected asset's ID, or 0 when no asset is selected. The map marker type used is
        /// LineEnd. With no current coordinates it returns without doing anything else.
        /// </summary>
        private async Task DetermineClosestChainageToOnSelectedAsset()
        {
            try
            {
                _crashReportingService.RecordAction("EditAssetLocationViewModel - DetermineClosestChainageToOnSelectedAsset",
                    nameof(EditAssetLocationViewModel));

                // The flag is raised before the null check so that the finally block clears it on
                // every path, the early return included.
                DeterminingClosestChainageTo = true;
                var gpsLocation = _locationTrackingService?.CurrentLocation?.Coordinates;

                if (gpsLocation == null)
                    return;

                await UseLocationToFillAssetDetails(gpsLocation.Latitude, gpsLocation.Longitude,
                    false, true, forceAssetIds: new List<int> { SelectedAsset?.AssetID ?? 0 }, mapMarkerType: MapMarkerType.LineEnd);
            }
            finally
            {
                DeterminingClosestChainageTo = false;
            }
        }

        /// <summary>
        /// Default entry for the view: resets the distance past, finds the location and job assets,
        /// and allows the excessive-asset prompt.
        /// </summary>
        public async Task StartPointSelected(NormeTix.Models.Point point)
        {
            await StartPointSelected(point, true, true, true);
        }

        /// <summary>
        /// Order matters. newStart and the carriageway chainage are worked out before
        /// SelectedStartPoint changes, and the excessive-asset check can return before any state is
        /// touched. Changed is only ever OR'd, so picking the same point again never clears an
        /// earlier change. _delayBeforeSettingChainage stays false while the point and chainage are
        /// assigned directly and is set back to true afterwards. _cancelUpdateLocationFromChainage
        /// is raised only around the StartDistancePast and ChainageFrom assignments.
        /// </summary>
        public async Task StartPointSelected(NormeTix.Models.Point point, bool resetDistancePast, bool determineLocationAndJobAssets, bool promptForExcessiveJobAssets)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(StartPointSelected)} - {point}",
                nameof(EditJobViewModel));

            var newStart = SelectedStartPoint != point;
            // On the Forward carriageway the point's Forward value is used and any other
            // carriageway uses Reverse. For example, a point with Forward 120 and Reverse 880
            // gives 120 on Forward and 880 otherwise. A null point gives null.
            var chainageFrom = SelectedCarriageway == Carriageway.Forward ? point?.Forward : point?.Reverse;

            // The check pairs the new start chainage with the current ChainageTo. A failed check
            // leaves the selection, chainage and Changed flag as they were.
            if (determineLocationAndJobAssets && promptForExcessiveJobAssets
                                              && !await ValidateExcessiveTaggedAssets(SelectedCarriageway, chainageFrom, ChainageTo, BothDirections))
                return;

            Changed |= newStart;
            _delayBeforeSettingChainage = false;
            SelectedStartPoint = point;

            if (resetDistancePast)
            {
                _cancelUpdateLocationFromChainage = true;
                StartDistancePast = 0;
                ChainageFrom = chainageFrom;
                _cancelUpdateLocationFromChainage = false;
            }

            _delayBeforeSettingChainage = true;
            Validate();

            SetJobDeviceGpsToCurrentLocation();

            if (determineLocationAndJobAssets)
            {
                // LineStart is used when an end chainage exists and Line when only a start is
                // known.
                var markerType = ChainageTo != null ? MapMarkerType.LineStart : MapMarkerType.Line;

                // Assets are auto-tagged only when the start point really changed. The loading
                // dialog is disposed after the await, so it stays up for the whole tagging call.
                if (newStart && SelectedAsset != null)
                {
                    using (_userDialogService.LoadingWithCatch("Tagging assets for job..."))
                        await CreateAutomaticJobAssets(SelectedAsset.AssetID);
                }

                // When resetDistancePast is false, ChainageFrom still holds the earlier value
                // rather than the chainage of the new point. That earlier value is the one used to
                // locate the asset.
                if (SelectedAsset != null && ChainageFrom != null)
                {
                    await UseChainageToDetermineLocation(SelectedAsset.AssetID, ChainageFrom.Value, markerType);
                    Validate();
                }
            }

            // Raised on every path that gets past the excessive-asset check.
            await RaisePropertyChanged(() => BothDirectionsVisible);
        }

        public async Task EndPointSelected(NormeTix.Models.Point point)
        {
            await EndPointSelected(point, true, true, true);
        }

        /// <summary>
        /// Mirrors StartPointSelected for the end of the job. The check pairs the current
        /// ChainageFrom with the new end chainage, and the map marker type used is always LineEnd.
        /// </summary>
        public async Task EndPointSelected(NormeTix.Models.Point point, bool resetDistancePast, bool determineLocationAndJobAssets, bool promptForExcessiveJobAssets)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(StartPointSelected)} - {point}",
                nameof(EditJobViewModel));

            var newEnd = SelectedEndPoint != point;
            var chainageTo = SelectedCarriageway == Carriageway.Forward ? point?.Forward : point?.Reverse;

            if (determineLocationAndJobAssets && promptForExcessiveJobAssets
                                              && !await ValidateExcessiveTaggedAssets(SelectedCarriageway, ChainageFrom, chainageTo, BothDirections))
                return;

            // As with the start point, this only ever sets Changed and never clears it.
            Changed |= newEnd;
            _delayBeforeSettingChainage = false;
            SelectedEndPoint = point;

            if (resetDistancePast)
            {
                _cancelUpdateLocationFromChainage = true;
                EndDistancePast = 0;
                ChainageTo = chainageTo;
                _cancelUpdateLocationFromChainage = false;
            }

            _delayBeforeSettingChainage = true;
            Validate();

            SetJobDeviceGpsToCurrentLocation();

            if (determineLocationAndJobAssets)
            {
                if (newEnd && SelectedAsset != null)
                {
                    using (_userDialogService.LoadingWithCatch("Tagging assets for job..."))
                        await CreateAutomaticJobAssets(SelectedAsset.AssetID);
                }

                if (SelectedAsset != null && ChainageTo != null)
                {
                    await UseChainageToDetermineLocation(SelectedAsset.AssetID, ChainageTo.Value, MapMarkerType.LineEnd);
                    Validate();
                }
            }

            await RaisePropertyChanged(() => BothDirectionsVisible);
        }

        /// <summary>
        /// Writes the device position only when a fix exists and its timestamp is under 300 seconds
        /// old. An older fix or no fix leaves the job's DeviceGPS fields as they were. Latitude and
        /// longitude are stored as decimals, and accuracy is cast to a whole number.
        /// </summary>
        private void SetJobDeviceGpsToCurrentLocation()
        {
            if (_locationTrackingService.CurrentLocation != null && (DateTime.UtcNow - _locationTrackingService.CurrentLocation.Timestamp).TotalSeconds < 300)
            {
                Job.DeviceGPSLat = (decimal?)_locationTrackingService.CurrentLocation.Coordinates.Latitude;
                Job.DeviceGPSLong = (decimal?)_locationTrackingService.CurrentLocation.Coordinates.Longitude;
                Job.DeviceGPSAccuracy = (int?)_locationTrackingService.CurrentLocation.Coordinates.Accuracy.Value;
            }
        }

        /// <summary>
        /// Returns the chainage unchanged unless it, the carriageway and the allowed ranges are all
        /// present and no range on that carriageway contains it. It then snaps the value to the
        /// nearest range start or end on the same carriageway, if that bound is within the
        /// configured jump distance. A tie goes to the range start. Example with ranges 100–200 and
        /// 300–400: 215 gives the closest start 300 (85 away) and the closest end 200 (15 away), so
        /// it becomes 200. A value of 250 is 50 from both bounds, which is over 20, so it stays
        /// 250.
        /// </summary>
        private async Task<int?> TryShiftChainageToAllowedRange(Carriageway? carriageway, int? chainage)
        {
            if (chainage != null && carriageway != null && !_allowedChainageRanges.IsNullOrEmpty() &&
                !(_allowedChainageRanges.Any(chainageRange =>
                    chainageRange.Carriageway == carriageway && chainageRange.IsInRange(chainage.Value))))
            {
                // Ranges on other carriageways are ignored, and the null checks on MinChainage and
                // MaxChainage below allow open-ended ranges.
                var allowedCarriageways = _allowedChainageRanges.Where(range => range.Carriageway == carriageway);
                var closestStartChainage = allowedCarriageways.Where(range => range.MinChainage != null)
                    .OrderBy(range => Math.Abs(range.MinChainage.Value - chainage.Value)).FirstOrDefault()?.MinChainage;
            
                var closestStartDifference = closestStartChainage != null ? Math.Abs(closestStartChainage.Value - chainage.Value) : (int?)null;
            
                var closestEndChainage = allowedCarriageways.Where(range => range.MaxChainage != null)
                    .OrderBy(range => Math.Abs(chainage.Value - range.MaxChainage.Value)).FirstOrDefault()?.MaxChainage;
            
                var closestEndDifference = closestEndChainage != null
                    ? Math.Abs(chainage.Value - closestEndChainage.Value)
                    : (int?)null;
            
                // Read from settings on every call. A missing value falls back to 20 metres.
                var maxChainageJumpDistance = await _dbSettingService.GetIntValue("Job - Maximum metres allowed to jump to bounds") ?? 20;
            
                // A bound whose difference is null is never chosen. When neither bound qualifies,
                // the chainage stays as passed in.
                if (closestStartDifference != null && (closestEndDifference == null || closestStartDifference <= closestEndDifference) && closestStartDifference <= maxChainageJumpDistance)
                    chainage = closestStartChainage;
                else if (closestEndDifference != null && (closestStartDifference == null || closestEndDifference <= closestStartDifference) && closestEndDifference <= maxChainageJumpDistance)
                    chainage = closestEndChainage;
            }

            return chainage;
        }

        /// <summary>
        /// Loads the parent asset, the asset type and the parent asset's type, then fills the asset
        /// editor arguments with the view, create, edit, delete and edit-stage asset type
        /// permissions. Without a parent, the parent type lookup searches for ID 0. The company
        /// comes from the asset type and falls back to App.CompanyID. Any exception from the
        /// lookups or the navigation is logged to the server and locally with the last used sync
        /// host, and the user is told to report it.
        /// </summary>
        private async Task OpenAsset(int assetID, string assetUniqueID, int? parentAssetID, int assetTypeID, string assetName)
        {
            try
            {
                var parentAsset = await _assetService.Repository.FindAsync(a => a._id == parentAssetID);
                var assetType = await _assetTypeService.Repository.FindAsync(at => at._id == assetTypeID);

                var parentAssetTypeID = parentAsset?.AssetTypeID ?? 0;
                var parentAssetType = await _assetTypeService.Repository.FindAsync(at => at._id == parentAssetTypeID);

                var assetTypePermissions = await _assetTypeService.GetAssetTypePermissions();

                var arguments = new EditAssetViewArguments
                {
                    AssetID = assetID,
                    AssetUniqueID = assetUniqueID,
                    AssetTypeID = assetTypeID,
                    CompanyID = assetType.CompanyID ?? App.CompanyID,
                    NotAssetIDs = await _dbSettingService.GetIDList("Preferred Assets", "0"),
                    ParentAssetTypeID = parentAssetType?._id,
                    AssetTypeIDsToView = assetTypePermissions.AllowedViewAssetTypeIds,
                    AssetTypeIDsToCreate = assetTypePermissions.AllowedCreateAssetTypeIds,
                    AssetTypeIDsToEdit = assetTypePermissions.AllowedEditAssetTypeIds,
                    AssetTypeIDsToDelete = assetTypePermissions.AllowedDeleteAssetTypeIds,
                    AssetTypeIDsToEditStage = assetTypePermissions.AllowedEditStageAssetTypeIds
                };

                await NavigateTo<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments);
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel),
                    $"Failed to open selected asset {assetID}", ex, fullSyncService.LastUsedHost);

                await _userDialogService.AlertAsync($"Failed to open the {assetName} asset, please report this issue.");
            }
        }

        /// <summary>
        /// Does nothing without a selected asset. The asset type ID comes from the AssetType
        /// property, and 0 is passed when it is null.
        /// </summary>
        private async Task OpenSelectedAsset()
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(OpenSelectedAsset)} - {SelectedAsset?.AssetID}",
                nameof(EditJobViewModel));

            if (SelectedAsset == null)
                return;

            await OpenAsset(SelectedAsset.AssetID, SelectedAsset.AssetUniqueID, SelectedAsset.AssetParentAssetID, AssetType?._id ?? 0,
                SelectedAsset.AssetName);
        }

        /// <summary>
        /// Each command property builds a new MvxAsyncCommand every time it is read, so bindings
        /// get a fresh instance rather than a cached one.
        /// </summary>
        public ICommand ParentAssetTypeSelectedCommand => new MvxAsyncCommand<AssetType>(async assetType =>
        {
            await ParentAssetTypeSelected(assetType);
        });

        public ICommand ParentAssetSelectedCommand => new MvxAsyncCommand<AssetWithContractRoad>(async parentAsset =>
        {
            await ParentAssetSelected(parentAsset);
        });

        public ICommand AssetSelectedCommand => new MvxAsyncCommand<AssetWithContractRoad>(async asset =>
        {
            await AssetSelected(asset);
        });

        public ICommand CarriagewaySelectedCommand => new MvxAsyncCommand<EnumerationModel>(async carriageway =>
        {
            await CarriagewaySelected(carriageway);
        });

        public ICommand CouncilSelectedCommand => new MvxAsyncCommand<Council>(async council => { await CouncilSelected(council); });

        public ICommand OpenAssetCommand => new MvxAsyncCommand(OpenSelectedAsset);

        public ICommand ScanAssetBarcodeCommand => new MvxAsyncCommand(ScanAssetBarcode);
        public ICommand ScanParentAssetBarcodeCommand => new MvxAsyncCommand(ScanParentAssetBarcode);
        public ICommand ToggleParentAssetCommand => new MvxAsyncCommand(() => ToggleParentAsset());


        public ICommand UseCurrentLocationCommand => new MvxAsyncCommand(UseCurrentLocationCommandAction);

        public ICommand StartPointSelectedCommand => new MvxAsyncCommand<NormeTix.Models.Point>(async point =>
        {
            await StartPointSelected(point);
        });

        public ICommand EndPointSelectedCommand => new MvxAsyncCommand<NormeTix.Models.Point>(async point =>
        {
            await EndPointSelected(point);
        });

        /// <summary>
        /// These two commands trigger the closest-chainage searches on the selected asset using the
        /// device's current location.
        /// </summary>
        public ICommand DetermineClosestChainageFromOnSelectedAssetCommand =>
            new MvxAsyncCommand(DetermineClosestChainageFromOnSelectedAsset);

        public ICommand DetermineClosestChainageToOnSelectedAssetCommand =>
            new MvxAsyncCommand(DetermineClosestChainageToOnSelectedAsset);

        public ICommand ShowEndLocationToggleCommand => new MvxAsyncCommand(ToggleShowEndLocation);
        /// <summary>
        /// Setting the list also notifies CouncilNames, because that name array is projected from
        /// the same field.
        /// </summary>
        public List<Council> Councils
        {
            get => _councils;
            set
            {
                SetProperty(ref _councils, value);
                RaisePropertyChanged(() => CouncilNames);
            }
        }

        public string[] CouncilNames => _councils.Select(council => council.Name).ToArray();

        /// <summary>
        /// Besides the selection, this writes the council ID into Job.FilterCouncilID, and a null
        /// council clears that filter. CouncilDisplayed is raised as well because it depends on
        /// whether a council is selected.
        /// </summary>
        public Council SelectedCouncil
        {
            get => _selectedCouncil;
            set
            {
                SetProperty(ref _selectedCouncil, value);
                RaisePropertyChanged(() => SelectedCouncilName);
                Job.FilterCouncilID = value?._id;
                RaisePropertyChanged(() => CouncilDisplayed);
            }
        }

        public string SelectedCouncilName => _selectedCouncil?.Name ?? "";

        public bool UseCurrentLocationEnabled
        {
            get => _useCurrentLocationEnabled;
            set => SetProperty(ref _useCurrentLocationEnabled, value);
        }

        public bool UseCurrentLocationDisplayed
        {
            get => _useCurrentLocationDisplayed;
            set => SetProperty(ref _useCurrentLocationDisplayed, value);
        }

        public bool CouncilLoading
        {
            get => _councilLoading;
            set
            {
                SetProperty(ref _councilLoading, value);
                RaisePropertyChanged(() => CouncilEnabled);
            }
        }

        public bool UseCouncil
        {
            get => _useCouncil;
            set
            {
                SetProperty(ref _useCouncil, value);
                RaisePropertyChanged(() => CouncilDisplayed);
            }
        }

        /// <summary>
        /// Shown for a new job, or for an existing one that already has a council, but only when
        /// UseCouncil is on and the asset type is linear. A null AssetType hides it.
        /// </summary>
        public bool CouncilDisplayed => (_newJob || SelectedCouncil != null) && UseCouncil && AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;

        public bool CouncilLocked
        {
            get => _councilLocked;
            set
            {
                SetProperty(ref _councilLocked, value);
                RaisePropertyChanged(() => CouncilEnabled);
            }
        }

        /// <summary>
        /// Only the CouncilLoading and CouncilLocked setters raise this here. A contract change has
        /// to raise it elsewhere for the view to see it.
        /// </summary>
        public bool CouncilEnabled => !CouncilLoading && !CouncilLocked && SelectedContract != null;

        public bool ParentAssetAndTypeShowing
        {
            get => _parentAssetAndAssetTypeShowing;
            set => SetProperty(ref _parentAssetAndAssetTypeShowing, value);
        }

        public List<AssetType> ParentAssetTypes
        {
            get => _parentAssetTypes;
            set
            {
                SetProperty(ref _parentAssetTypes, value);
                RaisePropertyChanged(() => ParentAssetTypeNames);
                RaisePropertyChanged(() => ParentAssetTypesNotEmpty);
            }
        }

        /// <summary>
        /// Bound to show or hide the parent asset type picker, and raised by the ParentAssetTypes
        /// setter.
        /// </summary>
        public bool ParentAssetTypesNotEmpty => ParentAssetTypes.Any();

        public string[] ParentAssetTypeNames => _parentAssetTypes.Select(at => at.Name).ToArray();

        public bool ParentAssetTypeShowing
        {
            get => _parentAssetTypeShowing;
            set => SetProperty(ref _parentAssetTypeShowing, value);
        }

        public AssetType SelectedParentAssetType
        {
            get => _selectedParentAssetType;
            set
            {
                SetProperty(ref _selectedParentAssetType, value);
                RaisePropertyChanged(() => SelectedParentAssetTypeName);
                RaisePropertyChanged(() => ParentAssetEnabled);
            }
        }

        public string SelectedParentAssetTypeName => SelectedParentAssetType?.Name;

        public bool ParentAssetTypeLocked
        {
            get => _parentAssetTypeLocked;
            set
            {
                SetProperty(ref _parentAssetTypeLocked, value);
                RaisePropertyChanged(() => ParentAssetTypeEnabled);
            }
        }

        /// <summary>
        /// Private and stored without SetProperty, so only ParentAssetTypeEnabled is notified when
        /// it changes.
        /// </summary>
        private bool ParentAssetTypeLoading
        {
            get => _parentAssetTypeLoading;
            set
            {
                _parentAssetTypeLoading = value;
                RaisePropertyChanged(() => ParentAssetTypeEnabled);
            }
        }

        /// <summary>
        /// Editable only when not loading, not locked and a contract is selected.
        /// </summary>
        public bool ParentAssetTypeEnabled => !ParentAssetTypeLoading && !ParentAssetTypeLocked && SelectedContract != null;

        /// <summary>
        /// Backed by ParentAssetsUnderlying. The setter also notifies ParentAssetsArray so that
        /// array bindings re-read the list.
        /// </summary>
        public List<AssetWithContractRoad> ParentAssets
        {
            get => ParentAssetsUnderlying;
            set
            {
                SetProperty(ref ParentAssetsUnderlying, value);
                RaisePropertyChanged(() => ParentAssetsArray);
            }
        }

        public AssetWithContractRoad[] ParentAssetsArray => ParentAssets.ToArray();

        /// <summary>
        /// Raises ParentAssetEnabled and the display name, which is the asset's own ToString text.
        /// </summary>
        public AssetWithContractRoad SelectedParentAsset
        {
            get => _selectedParentAsset;
            set
            {
                SetProperty(ref _selectedParentAsset, value);
                RaisePropertyChanged(() => ParentAssetEnabled);
                RaisePropertyChanged(() => SelectedParentAssetName);
            }
        }

        public string SelectedParentAssetName => _selectedParentAsset?.ToString();

        public bool ParentAssetLocked
        {
            get => _parentAssetLocked;
            set
            {
                SetProperty(ref _parentAssetLocked, value);
                RaisePropertyChanged(() => ParentAssetEnabled);
            }
        }

        /// <summary>
        /// Like ParentAssetTypeLoading, this skips SetProperty and notifies only
        /// ParentAssetEnabled.
        /// </summary>
        private bool ParentAssetLoading
        {
            get => _parentAssetLoading;
            set
            {
                _parentAssetLoading = value;
                RaisePropertyChanged(() => ParentAssetEnabled);
            }
        }

        /// <summary>
        /// Unlike the parent asset type flag, this one also needs a parent asset type to be chosen.
        /// That is why the SelectedParentAssetType setter raises it.
        /// </summary>
        public bool ParentAssetEnabled => SelectedParentAssetType != null && !ParentAssetLoading && !ParentAssetLocked && SelectedContract != null;

        /// <summary>
        /// Loading disables both the asset picker and barcode scanning, so both dependent flags are
        /// raised.
        /// </summary>
        public bool AssetLoading
        {
            get => _assetLoading;
            set
            {
                SetProperty(ref _assetLoading, value);
                RaisePropertyChanged(() => AssetEnabled);
                RaisePropertyChanged(() => ScanBarcodeEnabled);
            }
        }

        public List<AssetWithContractRoad> Assets
        {
            get => AssetsUnderlying;
            set
            {
                SetProperty(ref AssetsUnderlying, value);
                RaisePropertyChanged(() => AssetsArray);
            }
        }

        /// <summary>
        /// Copies the list into a new array on every read, and it is refreshed through the Assets
        /// setter.
        /// </summary>
        public AssetWithContractRoad[] AssetsArray => Assets.ToArray();
    }
}
