/*
 * Loads everything the edit-asset tabs need before they are shown, inside one loading dialog. It
 * loads the asset type and the asset's contract links, then walks the hierarchy chain reachable
 * from the user's visible contracts: contract links, hierarchies, levels, items and item-asset
 * links. It also builds view and manage permissions for each hierarchy. Next it either fetches the
 * stored details of an existing asset or builds a fresh AssetDetails for a new one, and fills the
 * lookup lists on _parameter. Only after that does it attach the event handlers once under a lock
 * and call UpdateTabs, so the tabs see a fully populated _parameter.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Media;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Permissions;
using static NormeTix.DatabaseValue;
using NormeTix.ViewModels.DropDown;

namespace NormeTix.ViewModels
{
    public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
    {
        public override async Task Initialize()
        {
            await base.Initialize();
            await Task.Delay(200);

            // The dialog object is disposed when the using block exits, so the loading indicator
            // covers the whole load, including an exception leaving the block.
            using (_userDialogService.LoadingWithCatch("Loading Asset..."))
            {
                UnreadAlerts = await _pushNotificationService.AreThereUnreadNotifications();

                // A null AssetID becomes 0, and 0 is what selects the add-new-asset branch further
                // down.
                AssetID = _parameter.AssetID ?? 0;
                _assetUniqueId = _parameter.AssetUniqueID;

                // AssetType is later read without a null check (Name, SpatialType, Prefix,
                // Category, CompanyID), so this lookup must find the type.
                AssetType = await _assetTypeService.Repository.FindAsync(at => at._id == _parameter.AssetTypeID);

                // May be null; it is only read through a null-conditional when ParentSpatialType
                // is built.
                var parentAssetType = await _assetTypeService.Repository.FindAsync(at => at._id == _parameter.ParentAssetTypeID);

                // Contract IDs of this asset, used for the details fetch and for the
                // parent-in-contract check below.
                List<int> allContractAssetIDs = (await _contractAssetRepository.WhereAsync(ca => ca.AssetID == _parameter.AssetID))
                    .ConvertAll(ca => ca.ContractID);

                #region view models

                // Child view models are created only when still null, so a repeated Initialize
                // reuses the same instances. The location view model gets the current AssetType on
                // every call, though.
                if (_generalViewModel == null)
                    _generalViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetGeneralViewModel>();
                if (_attributesViewModel == null)
                    _attributesViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetAttributeViewModel>();
                
                if (_locationViewModel == null)
                    _locationViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetLocationViewModel>();
                _locationViewModel.AssetType = AssetType;
                if (_editAssetHierarchyViewModel == null)
                    _editAssetHierarchyViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetHierarchyViewModel>();
                if (_editComponentsHierarchyViewModel == null)
                    _editComponentsHierarchyViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetComponentViewModel>();
                if (_photoViewModel == null)
                    _photoViewModel = Mvx.IoCProvider.IoCConstruct<EditAssetPhotoViewModel>();

                if (_documentListViewModel == null)
                    _documentListViewModel = new DocumentListViewModel();

                // Preferred contracts visible to the current company and user; their IDs limit
                // which asset hierarchies are loaded.
                var contractFilter = new ContractFilter
                {
                    CompanyId = App.CompanyID,
                    UserId = App.UserID,
                    FilterOutNotPreferred = true
                };
                List<int> visibleContractIds = (await _contractService.GetContracts(contractFilter))
                    .Select(t => t._id)
                    .ToList();

                // Each query in this chain filters by IDs taken from the previous one: active
                // contract links, then hierarchies, then levels, items and item-asset links.
                _allContractAssetHierarchies = await _contractAssetHierarchyRepository.WhereAsync(
                    cah => visibleContractIds.Contains(cah.ContractID) && cah.Status == (int)DatabaseValue.Status.Active);
                List<int> validAssetHierarchyIDs = _allContractAssetHierarchies.ConvertAll(cah => cah.AssetHierarchyID);
                // A hierarchy is kept only if it is active and was created by no company or by the
                // current company.
                _allAssetHierarchies = await _assetHierarchyRepository.WhereAsync(
                    ah => validAssetHierarchyIDs.Contains(ah._id) && (ah.CreatedCompanyID == null || ah.CreatedCompanyID == App.CompanyID) && ah.Status == (int)DatabaseValue.Status.Active);
                _allAssetHierarchyLevels = await _assetHierarchyLevelRepository.WhereAsync(
                    ahl => validAssetHierarchyIDs.Contains(ahl.AssetHierarchyID) && (ahl.Status == (int)DatabaseValue.Status.Active));

                List<int> ahlIDs = _allAssetHierarchyLevels.ConvertAll(ahl => ahl._id);
                // The list is replaced before the chunked queries append to it, so results from an
                // earlier Initialize are not carried over.
                _allAssetHierarchyItems = new List<AssetHierarchyItem>();
                // Level IDs are sent in chunks of 500 per query and each chunk's items are
                // appended to the shared list.
                await ahlIDs.ActionPerChunk(async chunk =>
                {
                    var hierarchyItems = await _assetHierarchyItemRepository.WhereAsync(ahi => chunk.Contains(ahi.AssetHierarchyLevelID));
                    _allAssetHierarchyItems.AddRange(hierarchyItems);
                }, 500);

                List<int> ahiIDs = _allAssetHierarchyItems.ConvertAll(ahi => ahi._id);
                _allAssetHierarchyItemAssets = new List<AssetHierarchyItemAsset>();
                // Same chunking as for items: 500 item IDs per query, and this asset's links are
                // collected into _allAssetHierarchyItemAssets.
                await ahiIDs.ActionPerChunk(LoadHierarchyItemAssets, 500);

                // One permissions record per loaded hierarchy. The two service calls per hierarchy
                // are awaited one after another, so the cost grows with the hierarchy count.
                _allAssetHierarchyPermissions = new List<AssetHierarchyPermissions>();
                foreach (var ah in _allAssetHierarchies)
                {
                    var perms = new AssetHierarchyPermissions();
                    perms.AssetHierarchyID = ah._id;
#pragma warning disable CS0618 // Type or member is obsolete
                    perms.CanView = await _permissionsService.IsCompanyAndUserAllowed(
                        ah.CompanyID, null, null,
                        "Device - View", true, false,
                        "AssetHierarchy", ah._id);
                    perms.CanManage = await _permissionsService.IsCompanyAndUserAllowed(
                        ah.CompanyID, null, null,
                        "Device - Manage", true, false,
                        "AssetHierarchy", ah._id);
#pragma warning restore CS0618 // Type or member is obsolete
                    _allAssetHierarchyPermissions.Add(perms);
                }

                #endregion

                // The handlers are only queued here; they are attached later in the locked block,
                // once all data is loaded.
                _handlers.Add(new Handler(AddCalculatingValuesHandler, RemoveCalculatingValuesHandler));
                _handlers.Add(new Handler(AddContractsChangedHandler, RemoveContractsChangedHandler));

                if (AssetID != 0) //EDIT ASSET
                {
                    // The stored details replace anything the caller put in AssetDetails; a null
                    // parent ID is then normalised to 0.
                    _parameter.AssetDetails = await _assetService.GetAssetDetails(AssetID, _parameter.AssetTypeID, allContractAssetIDs);

                    _parameter.ParentAssetID = _parameter.AssetDetails.ParentAssetID ?? 0;
                    _parameter.ParentAssetUniqueID = _parameter.AssetDetails.ParentAssetUniqueID;

                    // A unique ID passed by the caller wins; the stored one is used only when none
                    // was given.
                    if (_assetUniqueId == null)
                        _assetUniqueId = _parameter.AssetDetails?.UniqueID;

                    _parameter.AssetTypeName = AssetType.Name;
                }
                else //ADD NEW ASSET
                {
                    _parameter.ParentAssetID = _parameter.ParentAssetID ?? 0;
                    _parameter.ParentAssetUniqueID = _parameter.ParentAssetUniqueID;

                    // New assets whose type is listed in AssetTypeIDsToEditStage start in the
                    // Planned stage; all other new assets start in Active. If the list is null,
                    // they start in Active.
                    bool editStage = _parameter.AssetTypeIDsToEditStage?.Contains(_parameter.AssetTypeID) ?? false;

                    _parameter.AssetDetails = new AssetDetails()
                    {
                        AssetTypeName = _parameter.AssetTypeName,
                        AssetTypeID = _parameter.AssetTypeID,
                        SpatialType = (AssetTypeSpatialType)AssetType.SpatialType,
                        ParentSpatialType = parentAssetType?.SpatialType == null ? (AssetTypeSpatialType?)null : (AssetTypeSpatialType)parentAssetType.SpatialType,
                        AssetTypePrefix = AssetType.Prefix,
                        AssetTypeNamePrefix = AssetType.NamePrefix,
                        AssetTypeBackgroundColour = AssetType.BackgroundColour,
                        AssetTypeForegroundColour = AssetType.ForegroundColour,
                        Stage = editStage ? (int)AssetStage.Planned : (int)AssetStage.Active,
                        ParentAssetID = _parameter.ParentAssetID,
                        ParentAssetUniqueID = _parameter.ParentAssetUniqueID
                    };
                    // The new asset starts with a copy of each parent location (carriageway,
                    // chainage range and geometry), or an empty list when the parent has none.
                    _parameter.AssetDetails.AssetLocations = new List<AssetLocationAsset>{ };
                    if (_parameter.ParentAssetLocations != null)
                    {
                        foreach (var pal in _parameter.ParentAssetLocations)
                        {
                            _parameter.AssetDetails.AssetLocations.Add(
                                new AssetLocationAsset
                                {
                                    AssetLocationCarriageway = pal.AssetLocationCarriageway,
                                    AssetLocationChainageFrom = pal.AssetLocationChainageFrom,
                                    AssetLocationChainageTo = pal.AssetLocationChainageTo,
                                    LocationWkb = pal.LocationWkb
                                });
                        }
                    }
                    _parameter.AssetDetails.ParentAssetLocations = _parameter.ParentAssetLocations;
                }

                // For a new asset this looks for _id 0; the result is passed to both attribute
                // loads either way.
                var asset = await _assetService.Repository.FindAsync(a => a._id == AssetID);

                // The same loader runs twice: false fills the attribute list and true fills the
                // core fields.
                _parameter.AssetDetails.AssetAttributes = await GetAttributes(asset, _parameter.AssetTypeID, false);

                _parameter.AssetDetails.CoreFields = await GetAttributes(asset, _parameter.AssetTypeID, true);

                // Criticalities, conditions and classifications are filtered by
                // _parameter.CompanyID, and risks also by asset type. Units use the asset type's
                // own CompanyID, and reference items have no company filter.
                _parameter.Stages = EnumerationModel.GetObjectsFromEnumeration(typeof(AssetStage));
                _parameter.Criticalities = await _assetCriticalityRepository.WhereAsync(
                    ac => ac.Status == (int)DatabaseValue.Status.Active && ac.CompanyID == _parameter.CompanyID);
                _parameter.Conditions = await _assetConditionRepository.WhereAsync(
                    ac => ac.Status == (int)DatabaseValue.Status.Active && ac.CompanyID == _parameter.CompanyID);
                _parameter.Risks = await _assetRiskRepository.WhereAsync(
                    r => r.Status == (int)DatabaseValue.Status.Active
                    && r.CompanyID == _parameter.CompanyID
                    && r.AssetTypeID == _parameter.AssetTypeID);

                _parameter.AllReferenceItems = await _referenceItemRepository.WhereAsync(ri => ri.Status == (int)DatabaseValue.Status.Active);
                _parameter.Units = await _unitRepository.WhereAsync(
                    u => u.CompanyID == AssetType.CompanyID && u.Status == (int)DatabaseValue.Status.Active);

                // The parent is looked up by unique ID first. The numeric ID is tried only if that
                // finds nothing and the ID is not 0. Example: unique ID empty and ParentAssetID 42
                // gives one lookup by 42.
                _parameter.SelectedParentAsset = null;
                if (!string.IsNullOrEmpty(_parameter.ParentAssetUniqueID))
                    _parameter.SelectedParentAsset = await _assetService.FindAssetCore(ac => ac.UniqueID == _parameter.ParentAssetUniqueID);
                if (_parameter.SelectedParentAsset == null && _parameter.ParentAssetID != 0)
                    _parameter.SelectedParentAsset = await _assetService.FindAssetCore(_parameter.ParentAssetID ?? 0);

                _parameter.Classifications = await _classificationRepository.WhereAsync(
                    c => c.Status == (int)DatabaseValue.Status.Active && c.CompanyID == _parameter.CompanyID);

                _parameter.ParentAssetType = await _assetTypeService.Repository.FindAsync(_parameter.ParentAssetTypeID);

                // Built with the shared services; its defaults are loaded further down.
                _parameter.AssetProximityFilterViewModel = new AssetProximityDropDownFilterViewModel(
                    _assetService, _dbSettingService, _locationTrackingService, _messenger);

                // Contracts of the parent, taken from AssetDetails so it works for both the edit
                // and add branches.
                List<int> allContractAssetIdsForParentAssetInContract = (await _contractAssetRepository.WhereAsync(ca => ca.AssetID == _parameter.AssetDetails.ParentAssetID))
                    .ConvertAll(ca => ca.ContractID);

                // True if any contract of this asset also holds the parent. Example: asset in {3,
                // 7} and parent in {7} gives true. If the asset has no contracts the loop does not
                // run and it stays false.
                _parameter.ParentInAssetsContract = false;
                foreach (var id in allContractAssetIDs)
                {
                    _parameter.ParentInAssetsContract |= allContractAssetIdsForParentAssetInContract.Contains(id);
                }

                await _parameter.AssetProximityFilterViewModel.LoadDefaults();

                // Contracts offered for selection must allow this asset type, be visible to the
                // user, be preferred and sit under the asset's top-level company.
                var contractFilterList = new ContractFilter
                {
                    CompanyId = App.CompanyID,
                    AssetTypeIdsInContract = new List<int> { _parameter.AssetTypeID},
                    UserId = App.UserID,
                    FilterOutNotPreferred = true,
                    TopLevelCompanyIds = new List<int> { _parameter.CompanyID }
                };
                // When the caller gave an AssetID, the type filter moves into an either-or filter
                // that also admits contracts already holding this asset. The standalone type list
                // is then cleared so only the combined form is set.
                if (_parameter.AssetID != null)
                {
                    contractFilterList.AssetTypeIdsOrAssetIdsInContract = new ContractFilter.AssetTypeIdsOrAssetIds
                    {
                        AssetTypeIds = contractFilterList.AssetTypeIdsInContract,
                        AssetIds = new List<int> { _parameter.AssetID.Value }
                    };
                    contractFilterList.AssetTypeIdsInContract = null;
                }
                _parameter.Contracts = await _contractService.GetContracts(contractFilterList);
                _parameter.ContractAssets = await _contractAssetRepository.WhereAsync(ca => ca.AssetID == _parameter.AssetID);

                // For asset types of category 1 the preselected contract IDs are left as they came
                // in; for other types they are reset to the contracts this asset is linked to.
                if (AssetType.Category != 1)
                {
                    _parameter.SelectedContractIDs = _parameter.ContractAssets.ConvertAll(ca => ca.ContractID);
                }
                _parameter.ComponentAssetTypes = await _assetTypeService
                    .GetChildAssetTypesOfCategory(_parameter.AssetTypeID, AssetTypeCategory.Component);
                // The same contract links as ContractAssets are read again here and handed to
                // UpdateTabs.
                List<int> assetContractIDs = (await _contractAssetRepository.WhereAsync(ca => ca.AssetID == _parameter.AssetID))
                    .ConvertAll(ca => ca.ContractID);

                // The flag under the lock keeps the handlers from being attached twice when
                // Initialize runs again. _initialized is set only once all data above is in place.
                lock (_handlersAddedLocker)
                {
                    if (!_handlersAdded)
                        _handlers.ForEach((h) => h.AddHandler());
                    _handlersAdded = true;
                    _initialized = true;
                }

                // Runs last, so the tabs are built from the fully loaded _parameter and hierarchy
                // fields.
                await UpdateTabs(assetContractIDs);
            }
        }
    }
}
