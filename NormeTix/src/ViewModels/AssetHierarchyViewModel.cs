/*
 * Drives a cascading, level-by-level picker over asset hierarchies. It loads the hierarchies that
 * the current company and user may see, along with their active levels and items. It then shows
 * one level view model per level, and each level offers only the items whose parent is selected in
 * the level above. The starting state comes either from the arguments, in Prepare, or from
 * repositories and stored settings, in Initialize; both paths end in SelectHierarchyItems, which
 * walks down from the root level, adding levels through AddNextLevel and re-selecting matching
 * items. Later user picks arrive through each level's ItemsSelected event, which rebuilds
 * SelectedAssetHierarchyItems and then adds or removes the levels beneath, with level changes in
 * AddNextLevel serialized by one semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.ViewModels.DropDown;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Takes AssetHierarchyViewModelArguments as its navigation parameter; multi-select mode and
    /// collapsibility are fixed by the constructor.
    /// </summary>
    public class AssetHierarchyViewModel : MvxViewModel<AssetHierarchyViewModelArguments>
    {

        #region Services & Data
        private readonly IReadableRepositoryAsync<AssetHierarchy> _assetHierarchyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetHierarchy> _contractAssetHierarchyRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyLevel> _assetHierarchyLevelRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyItem> _assetHierarchyItemRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IContractService _contractService;
        private readonly IPermissionsService _permissionsService;
        /// <summary>
        /// Full level and item lists for the loaded hierarchies, filled by Prepare or Initialize;
        /// every level-building method reads them, so those methods must run after one of the two
        /// has filled them.
        /// </summary>
        private List<AssetHierarchyLevel> _allAssetHierarchyLevels;
        private List<AssetHierarchyItem> _allAssetHierarchyItems;
        /// <summary>
        /// Static with one permit, so a single lock is shared by every instance of this class and
        /// only one AddNextLevel call at a time can change shown levels.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _addRowLock = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Kept from Prepare so that Initialize can tell whether a hierarchy was supplied in the
        /// arguments.
        /// </summary>
        private AssetHierarchyViewModelArguments _parameters;
        #endregion

        #region Events
        /// <summary>
        /// Raised after a user selection in any level, once Changed is set and the selection list
        /// is rebuilt; the adding or removing of lower levels may still be running because it is
        /// not awaited.
        /// </summary>
        public event EventHandler HierarchyItemSelected;

        #endregion

        #region Commands
        /// <summary>
        /// Each read of the property creates a new command instance.
        /// </summary>
        public ICommand ToggleExpandedCommand => new MvxAsyncCommand(ToggleExpanded);
        public ICommand AssetHierarchySelectedCommand => new MvxAsyncCommand<AssetHierarchy>(AssetHierarchySelected);
        #endregion

        #region Bindable Properties
        public TextDropDownFilterViewModel<int, ICheckableViewModel> ItemTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, ICheckableViewModel>(u => u.ID);

        private bool _allowCollapse;
        /// <summary>
        /// The hierarchy picker is only worth showing when there is a choice; a null list counts as
        /// zero.
        /// </summary>
        public bool ShowAssetHierarchySelection => (AssetHierarchies?.Count ?? 0) > 1;
        public bool AllowCollapse
        {
            get => _allowCollapse;
            set => SetProperty(ref _allowCollapse, value);
        }

        private bool _expanded;
        public bool Expanded
        {
            get => _expanded;
            set => SetProperty(ref _expanded, value);
        }

        private AssetHierarchy _selectedAssetHierarchy;
        public AssetHierarchy SelectedAssetHierarchy
        {
            get => _selectedAssetHierarchy;
            set
            {
                SetProperty(ref _selectedAssetHierarchy, value);
                // The name is derived from the selected hierarchy, so its change is raised too.
                RaisePropertyChanged(() => SelectedAssetHierarchyName);
            }
        }

        public string SelectedAssetHierarchyName => SelectedAssetHierarchy?.Name;


        private bool _isMultiSelect;
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }

        private bool _disabled;
        public bool Disabled
        {
            get => _disabled;
            set
            {
                SetProperty(ref _disabled, value);
                // Pushes the flag to the levels shown now; levels created later copy the flag in
                // AddNextLevel.
                AssetHierarchyLevels?.ToList()?.ForEach(ahl => ahl.Disabled = value);
            }
        }

        /// <summary>
        /// This same list instance is passed into each new level view model and is trimmed in place
        /// with RemoveAll and Clear; UpdateSelectedItems and SelectHierarchyItems replace it with
        /// another instance.
        /// </summary>
        private List<AssetHierarchyItem> _selectedAssetHierarchyItems = new List<AssetHierarchyItem>();
        public List<AssetHierarchyItem> SelectedAssetHierarchyItems
        {
            get => _selectedAssetHierarchyItems;
            set => SetProperty(ref _selectedAssetHierarchyItems, value);
        }

        private List<AssetHierarchy> _assetHierarchies = new List<AssetHierarchy>();
        public List<AssetHierarchy> AssetHierarchies
        {
            get => _assetHierarchies;
            set
            {
                SetProperty(ref _assetHierarchies, value);
                RaisePropertyChanged(() => AssetHierarchyArray);
            }
        }

        /// <summary>
        /// Snapshot array, refreshed for bindings whenever AssetHierarchies is set.
        /// </summary>
        public AssetHierarchy[] AssetHierarchyArray => _assetHierarchies.ToArray();
        public string AssetHierarchyTitle => "Asset Hierarchy";

        private ThreadSafeObservableCollection<AssetHierarchyLevelViewModel> _assetHierarchyLevels = new ThreadSafeObservableCollection<AssetHierarchyLevelViewModel>();
        public ThreadSafeObservableCollection<AssetHierarchyLevelViewModel> AssetHierarchyLevels
        {
            get => _assetHierarchyLevels;
            set => SetProperty(ref _assetHierarchyLevels, value);
        }
        /// <summary>
        /// Set when the user changes the hierarchy or an item selection; nothing in this class
        /// resets it.
        /// </summary>
        public bool Changed { get; set; }

        #endregion

        #region Constructor
        public AssetHierarchyViewModel(IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository, IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository, IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository, IReadableRepositoryAsync<AssetHierarchyItem> assetHierarchyItemRepository, IDbSettingService dbSettingService, IContractService contractService, IPermissionsService permissionsService, bool isMultiSelect, bool allowCollapse)
        {
            _assetHierarchyRepository = assetHierarchyRepository;
            _contractAssetHierarchyRepository = contractAssetHierarchyRepository;
            _assetHierarchyLevelRepository = assetHierarchyLevelRepository;
            _assetHierarchyItemRepository = assetHierarchyItemRepository;
            _dbSettingService = dbSettingService;
            _contractService = contractService;
            _permissionsService = permissionsService;
            IsMultiSelect = isMultiSelect;
            AllowCollapse = allowCollapse;
            // Non-collapsible sections always start expanded; collapsible ones start collapsed
            // until Initialize reads the stored value.
            Expanded = !allowCollapse;
        }
        #endregion

        #region Lifecycle

        public override void Prepare(AssetHierarchyViewModelArguments parameters)
        {
            _parameters = parameters;
            // If asset hierarchy was passed, we skip updating the properties in initialize and instead use the passed in hierarchy list and selections from the parameters
            // because it may have been overridden from what has been saved in the settings
            if (parameters.AssetHierarchy != null)
            {
                // A single-entry list makes ShowAssetHierarchySelection false, so the passed
                // hierarchy cannot be switched.
                AssetHierarchies = new List<AssetHierarchy>() { parameters.AssetHierarchy };
                RaisePropertyChanged(() => ShowAssetHierarchySelection);
                SelectedAssetHierarchy = parameters.AssetHierarchy;
                _allAssetHierarchyLevels = parameters.AssetHierarchyLevels;
                _allAssetHierarchyItems = parameters.AssetHierarchyItems;
                // Selections arrive as item-to-asset links; a null link list yields no selections,
                // and only items present in the passed item list are matched.
                List<int> selectedAssetHierarchyItemIDs = parameters.AssetHierarchyItemAssets?.ConvertAll(ahia => ahia.AssetHierarchyItemID) ?? new List<int>();
                List<AssetHierarchyItem> selectedAssetHierarchyItems = _allAssetHierarchyItems.Where(ahi => selectedAssetHierarchyItemIDs.Contains(ahi._id)).ToList();
                // Not awaited because Prepare is synchronous, so levels fill in after Prepare
                // returns; Initialize's early return does not wait for this either.
                SelectHierarchyItems(selectedAssetHierarchyItems).DoNotAwait();
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // A hierarchy passed in the arguments was already applied in Prepare, so the stored
            // hierarchy, levels, items and selections are not loaded here.
            if (_parameters?.AssetHierarchy != null)
            {
                if (AllowCollapse)
                {
                    // With a passed hierarchy, only the expanded state is still read from
                    // settings.
                    Expanded = await _dbSettingService.GetBooleanValue("Hierarchy Section Expanded");
                }
                return;
            }

            //Don't allow non-Preferred contractors to show assets
            List<int> visibleContractIds = _parameters?.ContractIDs ?? (await _contractService.GetContracts(new ContractFilter() { CompanyId = App.CompanyID, UserId = App.UserID, FilterOutNotPreferred = true })).Select(contract => contract._id).ToList();

            // Contract IDs from the arguments take precedence; otherwise they are the preferred
            // contracts of the current company and user, and only active contract-to-hierarchy
            // links count.
            List<ContractAssetHierarchy> contractAssetHierarchies = await _contractAssetHierarchyRepository.WhereAsync(cah => visibleContractIds.Contains(cah.ContractID) && cah.Status == (int)DatabaseValue.Status.Active);

            List<int> validAssetHierarchyIDs = contractAssetHierarchies.ConvertAll(cah => cah.AssetHierarchyID);
            // A hierarchy qualifies when it is linked to a visible contract, is active, and was
            // either created by no company or by the current one.
            List<AssetHierarchy> assetHierarchies = await _assetHierarchyRepository.WhereAsync(ah => validAssetHierarchyIDs.Contains(ah._id) && (ah.CreatedCompanyID == null || ah.CreatedCompanyID == App.CompanyID) && ah.Status == (int)DatabaseValue.Status.Active);
            List<AssetHierarchy> validAssetHierarchies = new List<AssetHierarchy>();

            foreach (AssetHierarchy assetHierarchy in assetHierarchies)
            {
                // Each hierarchy's view permission is checked in turn, one awaited call per
                // hierarchy.
                if (await _permissionsService.IsCompanyAndUserAllowed(assetHierarchy.CompanyID, null, null, "Device - View", true, false, "AssetHierarchy", assetHierarchy._id))
                {
                    validAssetHierarchies.Add(assetHierarchy);
                }
            }

            AssetHierarchies = validAssetHierarchies;

            if (AllowCollapse)
            {
                bool expanded = await _dbSettingService.GetBooleanValue("Hierarchy Section Expanded");
                Expanded = expanded;
            }

            await RaisePropertyChanged(() => ShowAssetHierarchySelection);
            // Levels are filtered by every linked hierarchy ID from the contract links, and items
            // are then limited to those active levels.
            _allAssetHierarchyLevels = await _assetHierarchyLevelRepository.WhereAsync(ahl => validAssetHierarchyIDs.Contains(ahl.AssetHierarchyID) && ahl.Status == (int)DatabaseValue.Status.Active);
            List<int> allAssetHierarchyLevelIDs = _allAssetHierarchyLevels.ConvertAll(ahl => ahl._id);
            _allAssetHierarchyItems = await _assetHierarchyItemRepository.WhereAsync(ahi => allAssetHierarchyLevelIDs.Contains(ahi.AssetHierarchyLevelID) && ahi.Status == (int)DatabaseValue.Status.Active);

            // The stored ID picks the hierarchy; if it is missing or not among the allowed ones,
            // the first allowed hierarchy is used, and with none allowed the selection stays null.
            int? selectedAssetHierarchyID = await _dbSettingService.GetIntValue("Asset Hierarchy ID");
            AssetHierarchy selectedAssetHierarchy = AssetHierarchies.Find(ah => ah._id == selectedAssetHierarchyID);
            if (selectedAssetHierarchy == null && AssetHierarchies.Count > 0)
            {
                selectedAssetHierarchy = AssetHierarchies[0];
            }

            // Passed as a non-user change, so Changed stays false and current item selections are
            // not cleared.
            await SelectAssetHierarchy(selectedAssetHierarchy, false);
        }



        /// <summary>
        /// IDs that are not among the loaded hierarchies are ignored, as is any call made before
        /// hierarchies are loaded.
        /// </summary>
        public async Task SetSelectedAssetHierarchy(int assetHierarchyId)
        {
            if (AssetHierarchies.IsNullOrEmpty())
            {
                return;
            }

            AssetHierarchy selectedAssetHierarchy = AssetHierarchies.FirstOrDefault(ah => ah._id == assetHierarchyId);

            if (selectedAssetHierarchy != null)
            {
                await SelectAssetHierarchy(selectedAssetHierarchy, false);
            }
        }

        /// <summary>
        /// Null or empty input clears every shown level and removes them all, and then the root
        /// level is rebuilt with nothing selected. Otherwise the ancestors of each ID are added so
        /// the whole path from the root gets selected; for example, item 7 whose parent is 4, whose
        /// parent is 2, becomes the list 7, 4, 2.
        /// </summary>
        public async Task SetSelectedAssetHierarchyItems(List<int> selectedAssetHierarchyItemIDs)
        {
            if (selectedAssetHierarchyItemIDs.IsNullOrEmpty())
            {
                foreach (AssetHierarchyLevelViewModel viewModel in AssetHierarchyLevels)
                {
                    viewModel.ClearSelections();
                }
                AssetHierarchyLevels.Clear();
            }

            // The null check makes a null ID list match no items.
            List<AssetHierarchyItem> selectedAssetHierarchyItems = _allAssetHierarchyItems.Where(ahi => selectedAssetHierarchyItemIDs?.Contains(ahi._id) ?? false).ToList();

            List<AssetHierarchyItem> parentItems = new List<AssetHierarchyItem>();
            foreach (AssetHierarchyItem assetHierarchyItem in selectedAssetHierarchyItems)
            {
                AddChildItems(parentItems, _allAssetHierarchyItems, assetHierarchyItem);
            }

            selectedAssetHierarchyItems.AddRange(parentItems);
            await SelectHierarchyItems(selectedAssetHierarchyItems);
        }

        /// <summary>
        /// Recursive walk down the shown levels. With parentLevelID null, it starts by adding the
        /// root level. Each pass finds the shown level below parentLevelID that holds a selected
        /// item, selects those items, adds the next level keyed by them, and recurses with this
        /// level's ID. The walk stops at the first depth where no shown level holds a selected
        /// item.
        /// </summary>
        private async Task SelectHierarchyItems(List<AssetHierarchyItem> assetHierarchyItems, int? parentLevelID = null)
        {
            if (SelectedAssetHierarchy == null)
            {
                return;
            }

            // Replaces the selection list with the given instance, which later level view models
            // then receive.
            SelectedAssetHierarchyItems = assetHierarchyItems;
            if (parentLevelID == null)
            {
                await AddNextLevel(SelectedAssetHierarchy._id, null, null);
            }

            List<int> assetHierarchyItemIDs = assetHierarchyItems.ConvertAll(ahi => ahi._id);
            List<int> selectedItemLevelIDs = assetHierarchyItems.ConvertAll(ahi => ahi.AssetHierarchyLevelID);
            var levelToSelectItems = AssetHierarchyLevels.ToList().Find(ahl => selectedItemLevelIDs.Contains(ahl.AssetHierarchyLevelID) && ahl.ParentAssetHierarchyLevelID == parentLevelID);

            if (levelToSelectItems != null)
            {
                List<int> selectedItemIds = new List<int>();

                if (IsMultiSelect)
                {
                    // In multi-select, exactly the items whose IDs are in the set are checked, and
                    // the checked items are read back as the parent IDs for the next level.
                    levelToSelectItems.AssetHierarchyCheckableItems.ToList().ForEach(ahi => ahi.Checked = assetHierarchyItemIDs.Contains(ahi.ID));
                    selectedItemIds = levelToSelectItems.AssetHierarchyItemsChecked.ToList().ConvertAll(ahi => ahi.ID);
                }
                else
                {
                    // In single-select, only the first matching item of this level is selected.
                    levelToSelectItems.SelectedAssetHierarchyItem = levelToSelectItems.AssetHierarchyItems?.FirstOrDefault(ahi => assetHierarchyItemIDs.Contains(ahi._id));
                    if (levelToSelectItems.SelectedAssetHierarchyItem != null)
                    {
                        selectedItemIds.Add(levelToSelectItems.SelectedAssetHierarchyItem._id);
                    }
                }

                await AddNextLevel(SelectedAssetHierarchy._id, levelToSelectItems.AssetHierarchyLevelID, selectedItemIds);
                // Look at the next level down to see if it has any selections that we need to fill in too
                await SelectHierarchyItems(assetHierarchyItems, levelToSelectItems.AssetHierarchyLevelID);
            }
        }

        public async Task ToggleExpanded()
        {
            Expanded = !Expanded;
            // Persisted so that the next Initialize restores the same state.
            await _dbSettingService.SetBooleanValue("Hierarchy Section Expanded", Expanded);
        }

        /// <summary>
        /// userUpdated separates a user pick from programmatic selection; only user picks on an
        /// enabled control clear item selections, and only user picks set Changed.
        /// </summary>
        private async Task SelectAssetHierarchy(AssetHierarchy assetHierarchy, bool userUpdated)
        {
            int? existingID = SelectedAssetHierarchy?._id;
            SelectedAssetHierarchy = assetHierarchy;

            // Selecting the same hierarchy again, or null when none was selected, rebuilds
            // nothing.
            if (existingID != assetHierarchy?._id)
            {
                // This is for the case when it comes from filtering. We don't want to clear the selected hierarchy items if the hierarchy disabled. 
                // We don't want to load in the hierarchy items again since they're already coming in from the filter's item viewmodel in this case.
                if (!Disabled && userUpdated)
                {
                    SelectedAssetHierarchyItems.Clear();
                }

                // Regardless of whether we clear the selected items, we need to always clear out the existing shown levels, 
                // since they could have been visible because of showing all assets when viewed from the map
                AssetHierarchyLevels.Clear();
                if (assetHierarchy != null)
                {
                    // Re-applies the remaining selections, possibly none, which rebuilds the
                    // levels from the root of the new hierarchy.
                    List<int> itemIDs = SelectedAssetHierarchyItems.ConvertAll(ahi => ahi._id);
                    await SetSelectedAssetHierarchyItems(itemIDs);
                }
            }

            if (userUpdated)
            {
                Changed = true;
            }
        }

        public async Task AssetHierarchySelected(AssetHierarchy assetHierarchy)
        {
            await SelectAssetHierarchy(assetHierarchy, true);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Finds the hierarchy's level whose parent is parentLevelID, where null means the root. If
        /// no shown level sits under that parent yet, one is created, but only when some item
        /// exists under the parent items; otherwise the existing child is given the current
        /// selections. The loop then walks down the chain of shown levels, rebuilding each with its
        /// parent's current selections, dropping selections whose parent is no longer selected, and
        /// removing a level whose parent has nothing selected.
        /// </summary>
        public async Task AddNextLevel(int assetHierarchyID, int? parentLevelID, List<int> parentItemIDs)
        {
            await _addRowLock.WaitAsync();
            try
            {
                var hierarchyLevelToAdd = _allAssetHierarchyLevels.Find(ahl => ahl.ParentAssetHierarchyLevelID == parentLevelID && ahl.AssetHierarchyID == assetHierarchyID);

                if (hierarchyLevelToAdd != null)
                {
                    var parentLevelViewModel = AssetHierarchyLevels.FirstOrDefault(ahl => ahl.AssetHierarchyLevelID == parentLevelID);
                    var childLevelViewModel = AssetHierarchyLevels.FirstOrDefault(ahl => ahl.ParentAssetHierarchyLevelID == parentLevelID);

                    if (childLevelViewModel == null)
                    {
                        // At the root, parentItemIDs is null and items without a parent qualify;
                        // below the root, an item qualifies when its parent ID is among the parent
                        // items, with a null parent read as 0.
                        if (!_allAssetHierarchyItems.Any(ahi => ahi.AssetHierarchyLevelID == hierarchyLevelToAdd._id && (parentItemIDs == null && ahi.ParentAssetHierarchyItemID == null || parentItemIDs.Contains(ahi.ParentAssetHierarchyItemID ?? 0))))
                        {
                            return;
                        }

                        AssetHierarchyLevelViewModel assetHierarchyLevelViewModel = new AssetHierarchyLevelViewModel(_allAssetHierarchyLevels, hierarchyLevelToAdd._id, _allAssetHierarchyItems, parentItemIDs, SelectedAssetHierarchyItems, IsMultiSelect);
                        assetHierarchyLevelViewModel.ItemsSelected += Level_ItemsSelected;
                        assetHierarchyLevelViewModel.Disabled = Disabled;
                        AssetHierarchyLevels.Add(assetHierarchyLevelViewModel);
                    }
                    else
                    {
                        childLevelViewModel.UpdateSelectedItems(SelectedAssetHierarchyItems);
                    }

                    // Delete or add subsequent levels if need be
                    while (childLevelViewModel != null)
                    {
                        // On the first pass at the root, there is no parent level view model, so
                        // the walk just steps down.
                        if (parentLevelViewModel != null)
                        {
                            // For example, if the parent level now selects items 10 and 11, a
                            // selection at this level with parent 12 is dropped and one with
                            // parent 10 is kept.
                            var itemIDsOfSelectionsToRemoveFromLevel = SelectedAssetHierarchyItems.Where(ahi => ahi.AssetHierarchyLevelID == childLevelViewModel.AssetHierarchyLevelID && !parentLevelViewModel.SelectedAssetHierarchyItemIDs.Contains(ahi.ParentAssetHierarchyItemID ?? 0)).Select(ahi => ahi._id);
                            SelectedAssetHierarchyItems.RemoveAll(ahi => itemIDsOfSelectionsToRemoveFromLevel.Contains(ahi._id));

                            // A new instance is built instead of updating in place, so that the
                            // items this level offers follow the parent's current selection.
                            AssetHierarchyLevelViewModel replacementLevelViewModel = new AssetHierarchyLevelViewModel(_allAssetHierarchyLevels, childLevelViewModel.AssetHierarchyLevelID, _allAssetHierarchyItems, parentLevelViewModel.SelectedAssetHierarchyItemIDs, SelectedAssetHierarchyItems, IsMultiSelect);
                            replacementLevelViewModel.ItemsSelected += Level_ItemsSelected;
                            replacementLevelViewModel.Disabled = Disabled;

                            // We've reached the last level
                            if (!_allAssetHierarchyItems.Any(ahi => ahi.AssetHierarchyLevelID == childLevelViewModel.AssetHierarchyLevelID && parentLevelViewModel.SelectedAssetHierarchyItemIDs.Contains(ahi.ParentAssetHierarchyItemID ?? 0)))
                            {
                                // When the parent's selection has no children at this level, the
                                // walk stops and this level and deeper levels are left as they
                                // are.
                                return;
                            }

                            // The replacement is inserted at the old position to keep display
                            // order; when the parent has nothing selected, the old level is only
                            // removed.
                            int index = AssetHierarchyLevels.IndexOf(childLevelViewModel);
                            if (index >= 0)
                            {
                                AssetHierarchyLevels.Remove(childLevelViewModel);
                                if (!parentLevelViewModel.SelectedAssetHierarchyItemIDs.IsNullOrEmpty())
                                {
                                    AssetHierarchyLevels.Insert(index, replacementLevelViewModel);
                                }
                            }
                            else if (!parentLevelViewModel.SelectedAssetHierarchyItemIDs.IsNullOrEmpty())
                            {
                                AssetHierarchyLevels.Add(replacementLevelViewModel);
                            }
                        }

                        // Steps down one level: the level just handled, which is the replacement
                        // if one was inserted, becomes the parent, and its child is looked up by
                        // parent level ID.
                        parentLevelViewModel = AssetHierarchyLevels.FirstOrDefault(ahl => ahl.AssetHierarchyLevelID == childLevelViewModel.AssetHierarchyLevelID);
                        childLevelViewModel = AssetHierarchyLevels.FirstOrDefault(ahl => ahl.ParentAssetHierarchyLevelID == childLevelViewModel.AssetHierarchyLevelID);
                    }
                }
            }
            finally
            {
                // Released in finally so that the early returns and any exception do not leave the
                // shared lock held.
                _addRowLock.Release();
            }
        }

        /// <summary>
        /// Runs after a level's selection changes. It removes everything below that level when
        /// there is nothing to show: no child level in the data, no child items under the
        /// selection, nothing checked or selected, or a level ID of 0. Otherwise it delegates to
        /// AddNextLevel, starting from that level.
        /// </summary>
        private async Task DeleteOrAddLevels(AssetHierarchyLevelViewModel parentLevelViewModel)
        {
            if (parentLevelViewModel == null) { return; }

            // Find the existing child level for the parent level so that we can compare it to the child items underneath the selected hierarchy items
            var childLevel = _allAssetHierarchyLevels.Find(ahl => ahl.ParentAssetHierarchyLevelID == parentLevelViewModel.AssetHierarchyLevelID);

            // we've reached the last level
            if (childLevel == null ||
                !_allAssetHierarchyItems.Any(ahi => ahi.AssetHierarchyLevelID == childLevel._id && parentLevelViewModel.SelectedAssetHierarchyItemIDs.Contains(ahi.ParentAssetHierarchyItemID ?? 0)) ||
                (IsMultiSelect && parentLevelViewModel.AssetHierarchyItemsChecked.Length == 0) ||
                (!IsMultiSelect && parentLevelViewModel.SelectedAssetHierarchyItem == null) ||
                parentLevelViewModel.AssetHierarchyLevelID == 0)
            {
                DeleteLevelViewModelForParent(parentLevelViewModel);
                return;
            }
            // A hierarchy ID of 0 is used when no hierarchy is selected.
            await AddNextLevel(SelectedAssetHierarchy?._id ?? 0, parentLevelViewModel.AssetHierarchyLevelID, parentLevelViewModel.SelectedAssetHierarchyItemIDs);
        }

        /// <summary>
        /// Recursively removes the given level's child and all of that child's descendants. At each
        /// removed level it first trims selections whose parent is not selected above, then clears
        /// the level's own selections.
        /// </summary>
        private void DeleteLevelViewModelForParent(AssetHierarchyLevelViewModel parentLevelViewModel)
        {
            AssetHierarchyLevelViewModel levelToRemove = AssetHierarchyLevels.FirstOrDefault(ahl => ahl.ParentAssetHierarchyLevelID == parentLevelViewModel?.AssetHierarchyLevelID);
            if (levelToRemove != null)
            {
                var itemIDsOfSelectionsToRemoveFromLevel = SelectedAssetHierarchyItems.Where(ahi => ahi.AssetHierarchyLevelID == levelToRemove.AssetHierarchyLevelID && !parentLevelViewModel.SelectedAssetHierarchyItemIDs.Contains(ahi.ParentAssetHierarchyItemID ?? 0)).Select(ahi => ahi._id);
                SelectedAssetHierarchyItems.RemoveAll(ahi => itemIDsOfSelectionsToRemoveFromLevel.Contains(ahi._id));
                levelToRemove.ClearSelections();
                AssetHierarchyLevels.Remove(levelToRemove);
                DeleteLevelViewModelForParent(levelToRemove);
            }
        }

        /// <summary>
        /// The order matters: the flag is set first, then the selection list is rebuilt from all
        /// levels, then the level update starts without being awaited, and finally the event is
        /// raised.
        /// </summary>
        void Level_ItemsSelected(object sender, EventArgs e)
        {
            Changed = true;
            UpdateSelectedItems();
            DeleteOrAddLevels(sender as AssetHierarchyLevelViewModel).DoNotAwait();
            HierarchyItemSelected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds a new list from the selected IDs of every shown level, keeping the order of the
        /// full item list, and replaces SelectedAssetHierarchyItems with it.
        /// </summary>
        private void UpdateSelectedItems()
        {
            var allSelectedItemIDs = new List<int>();

            AssetHierarchyLevels.ToList().ForEach(ahl => allSelectedItemIDs.AddRange(ahl.SelectedAssetHierarchyItemIDs));

            SelectedAssetHierarchyItems = _allAssetHierarchyItems.Where(ahi => allSelectedItemIDs.Contains(ahi._id)).ToList();
        }

        /// <summary>
        /// Walks upward through parent links: it adds the item's parent to the destination if it is
        /// not already present, then recurses from that parent until an item has no parent in the
        /// list. For example, item 7 with parent 4, whose parent is 2, adds 4 and 2; an item
        /// without a parent adds nothing.
        /// </summary>
        internal static void AddChildItems(List<AssetHierarchyItem> destinationList, List<AssetHierarchyItem> allAssetHierarchyItems, AssetHierarchyItem assetHierarchyItem)
        {
            var parentItem = allAssetHierarchyItems.Find(ahi => ahi._id == assetHierarchyItem.ParentAssetHierarchyItemID);
            if (parentItem != null)
            {
                if (!destinationList.Any(ahi => ahi._id == parentItem._id))
                {
                    destinationList.Add(parentItem);
                }
                AddChildItems(destinationList, allAssetHierarchyItems, parentItem);
            }
        }

        #endregion
    }
}
