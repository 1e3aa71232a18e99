/*
 * Loads the candidate parent assets and assets for the job being edited, and applies what follows
 * when one of them is chosen. Each list is filled one of two ways. One way sets filter properties
 * on a proximity filter view model and awaits an optional request delegate. The other queries
 * _assetWithContractRoadService directly and replaces the list. Picking a parent clears the asset
 * list and selection, so the next PopulateAsset call reloads it under the new parent. Picking an
 * asset runs a fixed, awaited sequence that updates type, map, location, tasks, permissions,
 * parent and hierarchy state. Population dereferences SelectedContract without a null check, so a
 * contract must be selected first.
 */
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.ViewModels.DropDown;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region Parent assets

        /// <summary>
        /// Does nothing unless reload is true or ParentAssets is empty. It reads
        /// SelectedParentAssetType, SelectedContract and AssetType without null checks. The filter
        /// asks for non-disposed parents, planned ones included, that have children of the current
        /// asset type.
        /// </summary>
        public async Task PopulateParentAsset(bool reload)
        {
            if (reload || ParentAssets.Count == 0)
            {
                ParentAssetLoading = true;

                ParentAssetProximityFilterViewModel.AssetTypeIds = new List<int> { SelectedParentAssetType._id };
                ParentAssetProximityFilterViewModel.ContractIds = new List<int> { SelectedContract._id };
                // With no council selected, the council list is null rather than an empty list.
                ParentAssetProximityFilterViewModel.CouncilIds = SelectedCouncil != null ? new List<int> { SelectedCouncil._id } : null;
                ParentAssetProximityFilterViewModel.HideDisposed = true;
                ParentAssetProximityFilterViewModel.HidePlanned = false;
                ParentAssetProximityFilterViewModel.HasChildAssets = true;
                ParentAssetProximityFilterViewModel.ChildAssetTypeIds = new List<int> { AssetType._id };

                // The request delegate is optional; without a handler, ParentAssets keeps its
                // previous contents and the stale-selection check below runs against them.
                if (PopulateParentAssetRequest != null)
                    await PopulateParentAssetRequest();

                //if currently selected parent asset is no longer in the list, clear it
                if (SelectedParentAsset != null
                    && !ParentAssets.Any(asset => asset.AssetID == SelectedParentAsset.AssetID))
                    SelectedParentAsset = null;

                ParentAssetLoading = false;
            }
        }

        /// <summary>
        /// Unlike PopulateParentAsset, this hides planned parents, sets no child asset type, sets
        /// no loading flag and leaves a stale SelectedParentAsset in place.
        /// </summary>
        public async Task PopulateParentAssetNoProximity(bool reload)
        {
            if (reload || ParentAssets.Count == 0)
            {
                var parentAssetFilter = new AssetWithContractRoadFilter
                {
                    AssetTypeIds = new List<int> { SelectedParentAssetType._id },
                    ContractIds = new List<int> { SelectedContract._id },
                    CouncilIds = SelectedCouncil != null ? new List<int> { SelectedCouncil._id } : null,
                    HideDisposed = true,
                    HidePlanned = true,
                    HasChildAssets = true,
                };

                ParentAssets = await _assetWithContractRoadService.GetAssetWithContractRoads(parentAssetFilter, false, UseAllAssetTypes);
            }
        }

        /// <summary>
        /// Exceptions raised here are logged as critical with the asset and contract road IDs, then
        /// swallowed.
        /// </summary>
        public async Task ParentAssetSelected(AssetWithContractRoad asset)
        {
            try
            {
                // This is a reference comparison, so picking the same object again returns early
                // and keeps the child asset list and selection.
                if (SelectedParentAsset == asset)
                    return;

                SelectAndProcessParentAsset(asset, true, true);
            }
            catch (Exception e)
            {
                await _logService.AddLog(
                    LogLevel.Critical,
                    nameof(EditJobViewModel),
                    $"{nameof(ParentAssetSelected)}. Parent Asset {asset?.AssetID}, Contract road {asset?.ContractRoadID}."
                    , e);
            }
        }

        /// <summary>
        /// This is async void, so callers continue without waiting for the repository lookup of the
        /// parent asset type to finish.
        /// </summary>
        private async void SelectAndProcessParentAsset(AssetWithContractRoad asset, bool clearAsset, bool validate)
        {
            if (clearAsset)
            {
                // Child assets depend on the parent, and emptying the list makes the next
                // PopulateAsset call reload because Assets.Count is 0.
                Assets.Clear();
                SelectedAsset = null;
            }

            //this must be exactly == 0 not <= 0, as 0 is classed as an Intergration Asset with 0 Asset ID, but needs to be allowed
            if (asset == null || asset.AssetID == 0)
            {
                SelectedParentAsset = null;
            }
            else
            {
                SelectedParentAsset = asset;

                // The type is looked up in the in-memory ParentAssetTypes first, and the
                // repository is queried only if that finds nothing.
                if (SelectedParentAssetType == null)
                    SelectedParentAssetType = ParentAssetTypes?.Find(pat => pat._id == SelectedParentAsset?.AssetTypeID);

                if (SelectedParentAssetType == null)
                    SelectedParentAssetType = await _assetTypeService.Repository.FindAsync(SelectedParentAsset?.AssetTypeID ?? 0);
            }

            if (validate)
                Validate();
        }

        #endregion Parent assets

        #region Assets

        /// <summary>
        /// Each read of this property builds a new delegate that runs a non-forced PopulateAsset.
        /// </summary>
        public Func<Task> PopulateAssetFunction =>
            new Func<Task>(async () => await PopulateAsset(false));
        /// <summary>
        /// Does nothing unless reload is true or Assets is empty. It narrows the proximity filter
        /// by parent, chainage, asset type, contract, council and hierarchy items before asking for
        /// the list.
        /// </summary>
        public async Task PopulateAsset(bool reload)
        {
            if (reload || Assets.Count == 0)
            {
                AssetLoading = true;

                // With no parent selected, ParentAssetId is null.
                AssetProximityFilterViewModel.ParentAssetId = SelectedParentAsset?.AssetID;

                //chainage
                if (SelectedParentAsset != null
                    && (SelectedParentAsset.ChainageFromForward != null
                        || SelectedParentAsset.ChainageToReverse != null
                        || SelectedParentAsset.ChainageToForward != null
                        || SelectedParentAsset.ChainageFromReverse != null))
                {
                    // Each carriageway's range is built from whichever of its two chainages exist,
                    // in either order. For example, forward From 500 and To 200 give Min 200 and
                    // Max 500. With only From 300 set, Min(300, int.MaxValue) and
                    // Max(int.MinValue, 300) both give 300, a single-point range.
                    var chainageRanges = new List<ChainageRange>();
                    if (SelectedParentAsset.ChainageFromForward != null || SelectedParentAsset.ChainageToForward != null)
                        chainageRanges.Add(new ChainageRange
                        {
                            Carriageway = Carriageway.Forward,
                            MinChainage = Math.Min(SelectedParentAsset.ChainageFromForward ?? int.MaxValue,
                                SelectedParentAsset.ChainageToForward ?? int.MaxValue),
                            MaxChainage = Math.Max(SelectedParentAsset.ChainageToForward ?? int.MinValue,
                                SelectedParentAsset.ChainageFromForward ?? int.MinValue)
                        });

                    // The reverse carriageway uses the same min/max rule, so the order of its From
                    // and To values does not matter.
                    if (SelectedParentAsset.ChainageToReverse != null || SelectedParentAsset.ChainageFromReverse != null)
                        chainageRanges.Add(new ChainageRange
                        {
                            Carriageway = Carriageway.Reverse,
                            MinChainage = Math.Min(SelectedParentAsset.ChainageToReverse ?? int.MaxValue,
                                SelectedParentAsset.ChainageFromReverse ?? int.MaxValue),
                            MaxChainage = Math.Max(SelectedParentAsset.ChainageFromReverse ?? int.MinValue,
                                SelectedParentAsset.ChainageToReverse ?? int.MinValue)
                        });

                    AssetProximityFilterViewModel.ChainageRanges = chainageRanges;
                }
                else
                {
                    // Without a parent with chainage, no earlier parent's ranges filter the list.
                    AssetProximityFilterViewModel.ChainageRanges = null;
                }

                // Only one type ID is sent when all-types mode is off and an asset type is chosen.
                // Otherwise every type ID from every group in AssetTypes is flattened into one
                // list.
                AssetProximityFilterViewModel.AssetTypeIds =
                    !_useAllAssetTypes && AssetType != null
                        ? new List<int> { AssetType._id }
                        : AssetTypes.SelectMany(at => at.AssetTypes.ConvertAll(at2 => at2._id)).ToList();
                AssetProximityFilterViewModel.ContractIds = new List<int> { SelectedContract._id };
                AssetProximityFilterViewModel.CouncilIds = SelectedCouncil != null ? new List<int> { SelectedCouncil._id } : null;
                AssetProximityFilterViewModel.HideDisposed = true;
                AssetProximityFilterViewModel.HidePlanned = false;

                // When no hierarchy items are selected, the ?. operator passes null to the
                // service, and whatever the service returns is what the filter receives.
                var assetHierarchyItemIDs = await _assetHierarchyItemService.GetChildFreeAssetHierarchyItemIDsFromIDList(this.AssetHierarchyViewModel.SelectedAssetHierarchyItems?.ConvertAll(ahi => ahi._id));
                AssetProximityFilterViewModel.AssetHierarchyItemIDs = assetHierarchyItemIDs;

                AssetProximityFilterViewModel.UseAllAssetTypes = UseAllAssetTypes;

                // If no handler is attached, Assets is not refreshed, and the check below runs
                // against the existing list.
                if (PopulateAssetRequest != null)
                    await PopulateAssetRequest();

                //If we have previously selected an asset, but it is not in the list to populate in dropdown, clear the selection
                if (SelectedAsset != null
                    && !Assets.Any(asset => asset.AssetID == SelectedAsset.AssetID))
                    SelectedAsset = null;

                AssetLoading = false;
            }
        }

        /// <summary>
        /// Each read builds a new delegate that runs a non-forced PopulateAssetNoProximity.
        /// </summary>
        public Func<Task> PopulateAssetNoProximityFunction =>
            new Func<Task>(async () => await PopulateAssetNoProximity(false));
        /// <summary>
        /// Unlike PopulateAsset, this sends no chainage ranges. It sends null asset type IDs when
        /// AssetType is null instead of every type, and it leaves a stale SelectedAsset in place.
        /// </summary>
        public async Task PopulateAssetNoProximity(bool reload)
        {
            if (reload || Assets.Count == 0)
            {
                var assetHierarchyItemIDs = await _assetHierarchyItemService.GetChildFreeAssetHierarchyItemIDsFromIDList(this.AssetHierarchyViewModel.SelectedAssetHierarchyItems?.ConvertAll(ahi => ahi._id));

                var assetFilter = new AssetWithContractRoadFilter
                {
                    ParentAssetId = SelectedParentAsset?.AssetID,
                    AssetTypeIds = AssetType != null ? new List<int> { AssetType._id } : null,
                    ContractIds = new List<int> { SelectedContract._id },
                    CouncilIds = SelectedCouncil != null ? new List<int> { SelectedCouncil._id } : null,
                    HideDisposed = true,
                    HidePlanned = false,
                    AssetHierarchyItemIDs = assetHierarchyItemIDs,
                };
                Assets = await _assetWithContractRoadService.GetAssetWithContractRoads(assetFilter, false, UseAllAssetTypes);
            }
        }

        /// <summary>
        /// The scanned asset goes through AssetSelected, the same path as a manual pick.
        /// </summary>
        private async Task ScanAssetBarcode()
        {
            await ScanBarcode(asset => AssetSelected(asset));
        }

        /// <summary>
        /// The scanned parent goes through ParentAssetSelected, so the asset list and selection are
        /// cleared just as for a manual pick.
        /// </summary>
        private async Task ScanParentAssetBarcode()
        {
            await ScanBarcode(asset => ParentAssetSelected(asset));
        }

        /// <summary>
        /// The whole sequence runs inside one try block; any exception is logged as critical and
        /// not rethrown, so the steps after the failing one are skipped.
        /// </summary>
        public async Task AssetSelected(AssetWithContractRoad asset)
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(AssetSelected)} - {asset}", nameof(EditJobViewModel));

                // The change is detected by reference comparison. The |= keeps Changed true if an
                // earlier edit already set it.
                bool assetChanged = SelectedAsset != asset;
                Changed |= assetChanged;

                SelectedAsset = asset;

                if (assetChanged)
                {
                    //when we selected a new asset, a lot of things need to happen
                    if (SelectedAsset != null)
                    {
                        // The direction choice is reset for each newly chosen asset.
                        BothDirections = false;

                        // get the asset type so we know how to classify this
                        if ((UseAllAssetTypes || AssetType == null))
                        {
                            AssetType = await _assetTypeService.Repository.FindAsync(asset.AssetTypeID);
                        }

                        // These steps are awaited one after another in this order, each using the
                        // newly set SelectedAsset and AssetType.
                        await SetInheritedSpatialType();

                        await PopulateCouncilChainageRanges();
                        await UseCurrentLocationForAssetDetailsAndClassification(false);
                        await LoadAssetLocationsOntoMap(true);
                        await PopulateStartPoint(true, false);
                        await PopulateEndPoint(true, true);
                        await PopulateRoadCarriageways(SelectedAsset.RoadID);
                        // A null ChainageFrom is passed as 0.
                        await UseChainageToDetermineLocation(asset.AssetID, ChainageFrom ?? 0, MapMarkerType.Point);

                        // Only point-type assets get a job marker at the job's GPS coordinates.
                        if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
                            await AddJobMarkerToMap(JobGpsLat, JobGpsLong, false);

                        await SetTaskValuesFromAsset();
                    }
                    else if (SelectedAsset == null)
                        MapViewModel.RemoveItems(JobLocationKey);
                }

                // Permissions, validation and device GPS are refreshed whether or not the asset
                // changed.
                await DetermineInterCompanyPermissions();

                Validate();

                SetJobDeviceGpsToCurrentLocation();

                if (assetChanged)
                {
                    // Linear asset types pass false, so no location is added when automatic job
                    // assets are created.
                    bool allowAddLocation = AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear;
                    await CreateAutomaticJobAssets(SelectedAsset.AssetID, allowAddLocation);
                    await SetPhotoPermissions();

                    //if this asset has a parent, attempt to find the parent in the list and make it selected
                    if (ParentAssetAndTypeShowing)
                    {
                        var parentAsset = await FindParentAssetForSelectedAsset();
                        SelectAndProcessParentAsset(parentAsset, false, false);
                    }
                }

                // Allowed interventions and contract reference values are reloaded on every call,
                // even when the same asset is picked again.
                await LoadAllowedInterventions();
                await ApplyContractReferenceValues();

                // Only active links between the asset and hierarchy items are read, and their item
                // IDs are pushed into the hierarchy view model so its selection matches the asset.
                var selectedAssetHierarchyItems = (await _assetHierarchyItemAssetRepository.WhereAsync(ahia => ahia.AssetID == asset.AssetID && ahia.Status == (int)DatabaseValue.Status.Active)).ConvertAll(ahia => ahia.AssetHierarchyItemID);
                await this.AssetHierarchyViewModel.SetSelectedAssetHierarchyItems(selectedAssetHierarchyItems);
            }
            catch (Exception e)
            {
                await _logService.AddLog(
                    LogLevel.Critical,
                    nameof(EditJobViewModel),
                    $"{nameof(AssetSelected)}. Asset {asset?.AssetID}, Contract road {asset?.ContractRoadID}."
                    , e);
            }
        }

        /// <summary>
        /// Among candidates whose AssetID equals the selected asset's parent ID, this prefers one
        /// that has no chainage at all, or whose range on the asset's carriageway contains the
        /// asset's From chainage. For example, a forward asset at 250 matches a parent with From
        /// 100 and To 400, but an asset at 500 does not.
        /// </summary>
        private AssetWithContractRoad FindBestParentForSelectedAsset(List<AssetWithContractRoad> potentialParents)
        {
            AssetWithContractRoad bestParent = null;
            // Without both a From chainage and a direction on the selected asset, the chainage
            // match is skipped and only the ID fallback applies.
            if (SelectedAsset?.AssetChainageFrom != null && SelectedAsset?.AssetDirection != null)
            {
                int selectedAssetFrom = SelectedAsset.AssetChainageFrom.Value;
                int selectedAssetDirection = SelectedAsset.AssetDirection.Value;

                //we need to ensure we get the parent that this asset correctly sits under, when there are multiple with the same asset_id
                //to do this we ensure that the 'from' chainage of the selected asset is included in the min and max range of parent chainages
                if (selectedAssetDirection == (int)DatabaseValue.Carriageway.Forward)
                {
                    // A parent with only reverse chainage gets Min(int.MaxValue, int.MaxValue)
                    // here, which is never below the asset's chainage, so it fails this match and
                    // can only be picked by the fallback.
                    bestParent = potentialParents?.FirstOrDefault(a
                        => a.AssetID == SelectedAsset.AssetParentAssetID
                        && (!(a.ChainageFromForward.HasValue
                            || a.ChainageToForward.HasValue
                            || a.ChainageFromReverse.HasValue
                            || a.ChainageToReverse.HasValue)
                            || (Math.Min(a.ChainageFromForward ?? int.MaxValue, a.ChainageToForward ?? int.MaxValue) <= selectedAssetFrom
                                && Math.Max(a.ChainageToForward ?? int.MinValue, a.ChainageFromForward ?? int.MinValue) >= selectedAssetFrom)));
                }
                else
                {
                    // Every direction value other than Forward is checked against the parent's
                    // reverse range.
                    bestParent = potentialParents?.FirstOrDefault(a
                        => a.AssetID == SelectedAsset.AssetParentAssetID
                        && (!(a.ChainageFromForward.HasValue
                            || a.ChainageToForward.HasValue
                            || a.ChainageFromReverse.HasValue
                            || a.ChainageToReverse.HasValue)
                            || (Math.Min(a.ChainageToReverse ?? int.MaxValue, a.ChainageFromReverse ?? int.MaxValue) <= selectedAssetFrom
                                && Math.Max(a.ChainageFromReverse ?? int.MinValue, a.ChainageToReverse ?? int.MinValue) >= selectedAssetFrom)));
                }
            }

            //if we didnt find one using chainage, fallback to ignoring the chainage
            if (bestParent == null)
                bestParent = potentialParents?.FirstOrDefault(a => a.AssetID == SelectedAsset.AssetParentAssetID);

            return bestParent;
        }
        #endregion Assets
    }
}
