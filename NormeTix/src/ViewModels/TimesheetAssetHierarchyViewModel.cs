/*
 * Drives one level of a chain of asset pickers on a timesheet: each level holds an asset type, its
 * groups, its assets and the current selection. A child level's ParentInHierarchy setter installs
 * the child's ParentSelected as the parent's ParentSelectedCommand. The parent's SelectedAsset
 * setter executes that command, so every change of the parent's asset clears the child, reloads
 * the child's assets under the new parent and auto-selects a sole result. PopulateAssets builds
 * the asset filter from the asset type, the contract, the parent's asset, the selected group, a
 * settings-based ID list and a contract setting. Selections raise AssetSelectedEvent and may show
 * alert notes from the contract-asset link and the asset itself.
 */
using NormeTix.Data;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class TimesheetAssetHierarchyViewModel : MvxViewModel
    {
        IAssetService _assetService { get; }
        IReadableRepositoryAsync<AssetGroup> _assetGroupRepository;
        IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
        IReadableRepositoryAsync<ContractSetting> _contractSettingRepository { get; }
        IDbSettingService _dbSettingService { get; }
        ILogService _logService;
        IUserDialogs _userDialogService;


        /// <summary>
        /// Supplies the ID matched against the contract setting's value and the Type that decides
        /// whether zero-quantity exclusion can apply.
        /// </summary>
        TimesheetType _timesheetType;

        /// <summary>
        /// Assigned by a child level's ParentInHierarchy setter and executed by this level's
        /// SelectedAsset setter with the new asset. It is a public field, so assigning it raises no
        /// change notification.
        /// </summary>
        public ICommand ParentSelectedCommand;

        /// <summary>
        /// Raised by GroupSelected, AssetSelected and the single-asset case of ParentSelected;
        /// after GroupSelected the Asset is always null, because that path clears the selection and
        /// PopulateAssets never sets it.
        /// </summary>
        public event EventHandler<AssetSelectedEventArgs> AssetSelectedEvent;

        public TextDropDownFilterViewModel<int, AssetCore> AssetTextFilterViewModel { get; } =
            new TextDropDownFilterViewModel<int, AssetCore>(a => a._id);

        public TextDropDownFilterViewModel<int, AssetGroup> AssetGroupTextFilterViewModel { get; } =
            new TextDropDownFilterViewModel<int, AssetGroup>(ag => ag._id);

        /// <summary>
        /// companyID and assetType bound the group query in PopulateGroups, and contractID bounds
        /// both the asset filter and the contract lookups.
        /// </summary>
        public TimesheetAssetHierarchyViewModel(
            IAssetService assetService,
            IReadableRepositoryAsync<AssetGroup> assetGroupRepository,
            IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IDbSettingService dbSettingService,
            ILogService logService,
            IUserDialogs userDialogService,
            int companyID,
            AssetType assetType,
            List<AssetGroup> assetGroups,
            string assetGroupName,
            bool isChildLevel,
            int contractID,
            TimesheetType timesheetType,
            List<AssetCore> assets = null)
        {
            _assetService = assetService;
            _assetGroupRepository = assetGroupRepository;
            _contractAssetRepository = contractAssetRepository;
            _contractSettingRepository = contractSettingRepository;
            _dbSettingService = dbSettingService;
            _logService = logService;
            _userDialogService = userDialogService;

            // The values go through the property setters, so change notifications fire.
            // AssetGroupName and AssetList are set before GroupList because the GroupList setter
            // reads both when deciding whether to add the "No ..." group.
            AssetType = assetType;
            CompanyID = companyID;
            AssetGroupName = assetGroupName;
            AssetList = assets;
            GroupList = assetGroups;
            IsChildLevel = isChildLevel;
            ContractID = contractID;
            _timesheetType = timesheetType;

            // A single top-level asset is picked up front; a null asset list picks nothing, and
            // child levels skip the check.
            if (!isChildLevel && AssetList?.Count == 1)
            {
                SelectedAsset = AssetList[0];
                // For example, a sole asset with AssetGroupID 7 selects the group whose _id is 7;
                // with no such group, or a null GroupList, SelectedGroup stays null.
                SelectedGroup = GroupList?.Find(g => g._id == SelectedAsset.AssetGroupID);
                ParentSelectedCommand?.Execute(_selectedAsset);
            }
        }

        /// <summary>
        /// When true, ParentSelected returns at once, so this level keeps its selection and its
        /// list when the parent changes.
        /// </summary>
        public bool IgnoreParentSelection { get; set; }

        /// <summary>
        /// Both selections are cleared before the reload, so PopulateAssets filters by no group and
        /// passes 0 as the always-included asset ID.
        /// </summary>
        public async Task ParentSelected()
        {
            if (IgnoreParentSelection)
            {
                return;
            }

            // Setting SelectedAsset to null executes this level's own ParentSelectedCommand with
            // null, so the level below resets before this one reloads.
            SelectedAsset = null;
            SelectedGroup = null;

            await PopulateAssets();
            // Unlike AssetSelected, this auto-selection path shows alerts whether or not this is a
            // child level.
            if (AssetList.Count == 1)
            {
                SelectedAsset = AssetList[0];
                SelectedGroup = GroupList?.Find(g => g._id == SelectedAsset.AssetGroupID);
                AssetSelectedEvent?.Invoke(this, new AssetSelectedEventArgs { Asset = SelectedAsset });

                var contractAsset = await _contractAssetRepository.FindAsync(ca => ca.AssetID == SelectedAsset._id && ca.ContractID == ContractID && ca.Status == (int)DatabaseValue.Status.Active);

                // The contract-asset note comes first and the asset's note second, separated by a
                // blank line; for example, "Gate locked" and "Heavy" show as "Gate
                // locked\n\nHeavy".
                List<string> alerts = new List<string>();
                if (!string.IsNullOrWhiteSpace(contractAsset?.AlertNotes))
                {
                    alerts.Add(contractAsset.AlertNotes);
                }
                if (!string.IsNullOrWhiteSpace(SelectedAsset?.AlertNotes))
                {
                    alerts.Add(SelectedAsset.AlertNotes);
                }
                if (!alerts.IsNullOrEmpty())
                {
                    await _userDialogService.AlertAsync(string.Join("\n\n", alerts));
                }
            }
            // IsVisible depends on the parent's selection, and that change reaches this level only
            // through this call.
            await RaisePropertyChanged(() => IsVisible);
        }


        TimesheetAssetHierarchyViewModel _parentInHierarchy;
        /// <summary>
        /// Each parent holds one command, so linking a second child to the same parent replaces the
        /// first child's link. A null value cannot be set, because the new parent's command is
        /// assigned right after it.
        /// </summary>
        public TimesheetAssetHierarchyViewModel ParentInHierarchy
        {
            get { return _parentInHierarchy; }
            set
            {
                SetProperty(ref _parentInHierarchy, value); RaisePropertyChanged(() => IsVisible);
                _parentInHierarchy.ParentSelectedCommand = new MvxAsyncCommand(ParentSelected);
            }
        }

        int _contractID;
        public int ContractID { get { return _contractID; } set { SetProperty(ref _contractID, value); } }

        int _companyID;
        public int CompanyID { get { return _companyID; } set { SetProperty(ref _companyID, value); } }

        bool _isChildLevel;
        public bool IsChildLevel { get { return _isChildLevel; } set { SetProperty(ref _isChildLevel, value); } }

        /// <summary>
        /// A top level is always visible, and a child level only once its parent has a selected
        /// asset.
        /// </summary>
        public bool IsVisible => ParentInHierarchy == null || ParentInHierarchy.SelectedAsset != null;

        AssetType _assetType;
        public AssetType AssetType
        {
            get { return _assetType; }
            set { SetProperty(ref _assetType, value); RaisePropertyChanged(() => AssetTypeName); }
        }

        public string AssetTypeName => AssetType?.Name ?? string.Empty;

        List<AssetCore> _assetList;
        public List<AssetCore> AssetList
        {
            get { return _assetList; }
            set { SetProperty(ref _assetList, value); RaisePropertyChanged(() => Assets); }
        }

        public AssetCore[] Assets => AssetList.ToArray();

        List<AssetGroup> _groupList;
        public List<AssetGroup> GroupList
        {
            get { return _groupList; }
            set
            {
                // The list passed in is changed in place. For example, with AssetGroupName "Zone",
                // groups [A, B] and one asset with no AssetGroupID, the list becomes ["No Zone",
                // A, B]. The inserted group keeps the default _id of 0, and the Find on _id 0
                // stops repeated sets from adding it twice.
                SetProperty(ref _groupList, value);

                // A null AssetList has no asset without a group, and a null group list gets no
                // no-group entry.
                var noGroupAssetAvailable = AssetList?.Any(a => !a.AssetGroupID.HasValue) == true;
                if(_groupList?.Count > 0 & noGroupAssetAvailable)
                {
                    if(_groupList.Find(g => g._id == 0) == null)
                    {
                        _groupList.Insert(0, new AssetGroup { Name = "No " + AssetGroupName });
                    }
                }

                RaisePropertyChanged(() => AssetGroups);
                RaisePropertyChanged(() => ShowAssetGroup);
            }
        }

        string _assetGroupName;
        public string AssetGroupName { get { return _assetGroupName; } set { SetProperty(ref _assetGroupName, value); } }

        public AssetGroup[] AssetGroups => GroupList.ToArray();

        /// <summary>
        /// False for both a null and an empty group list.
        /// </summary>
        public bool ShowAssetGroup => GroupList != null && GroupList?.Count > 0;

        /// <summary>
        /// A null or unmatched ID selects nothing; ID 0 selects the "No ..." entry when it is
        /// present.
        /// </summary>
        public void SetSelectedGroup(int? groupID)
        {
            SelectedGroup = GroupList.FirstOrDefault(a => a._id == groupID);
        }

        /// <summary>
        /// The lookup runs against the current AssetList, so an asset ID missing from the list
        /// leaves no selection.
        /// </summary>
        public void SetSelectedAsset(int? assetID)
        {
            SelectedAsset = AssetList.FirstOrDefault(a => a._id == assetID);
        }

        /// <summary>
        /// Each read returns a new delegate that awaits PopulateGroups.
        /// </summary>
        public Func<Task> PopulateGroupsFunction =>
            async () =>
            {
                await PopulateGroups();
            };

        /// <summary>
        /// Groups are queried only while the list is null or empty, so a list already loaded or
        /// passed in is kept. The assignment goes through the GroupList setter, which may add the
        /// "No ..." group.
        /// </summary>
        public async Task PopulateGroups()
        {
            if (AssetType == null)
            {
                return;
            }

            if (GroupList == null || GroupList.Count == 0)
            {
                var ag = await _assetGroupRepository.WhereAsync(a => a.CompanyID == CompanyID && a.AssetTypeID == AssetType._id && a.Status == (int)DatabaseValue.Status.Active);
                GroupList = ag;
            }
        }

        /// <summary>
        /// Changes Name and Quantity on the selected AssetCore object itself, which is the entry
        /// held in AssetList, and raises no change notification for SelectedAssetName.
        /// </summary>
        public void UpdateSelectedAssetDetails(AssetDetails assetDetails)
        {
            if(SelectedAsset == null || assetDetails == null)
            {
                return;
            }
            SelectedAsset.Name = assetDetails?.Name;
            SelectedAsset.Quantity = assetDetails?.Quantity;
        }

        public Func<Task> PopulateAssetsFunction =>
            async () =>
            {
                await PopulateAssets();
            };

        public async Task PopulateAssets()
        {
            try
            {
                if (AssetType == null)
                {
                    return;
                }

                // For a child level, parentAssetID is null while the parent has no selection; for
                // the top level, the filter never uses a parent.
                int? parentAssetID = ParentInHierarchy?.SelectedAsset?._id;
                bool isTopLevel = ParentInHierarchy == null;

                // The synthetic group with _id 0 and the case of no group selected both give a
                // null AssetGroupId.
                var groupID = SelectedGroup?._id == 0 ? (int?)null : SelectedGroup?._id;
                // The IDs read from the "Preferred Assets" setting are passed on as the IDs to
                // leave out.
                var notAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");
                // The setting's Value is compared as a string, so a timesheet type ID of 12
                // matches a Value of "12".
                var timesheetTypeIDString = _timesheetType._id.ToString();
                // Zero-quantity assets are excluded only when an enabled contract setting names
                // this timesheet type's ID and the type is Quantity or Number.
                var excludeZeroQuantity = await _contractSettingRepository.FindAsync(cs => cs.ContractID == ContractID && cs.Name == "ExcludeZeroQuantityResource" && cs.Value == timesheetTypeIDString && cs.Status == (int)DatabaseValue.Status.Active) != null
                                          && (_timesheetType.Type == (int)DatabaseValue.TimesheetTypeType.Quantity ||
                                              _timesheetType.Type == (int)DatabaseValue.TimesheetTypeType.Number);

                // AlwaysIncludeAssetIDs holds the current selection's ID, or 0 when there is none.
                // The new list goes through the AssetList setter, which also notifies Assets.
                AssetList = await _assetService.GetAssetCores(new AssetFilter
                {
                    AssetTypeIds = new List<int> { AssetType._id },
                    ContractIds = new List<int> { ContractID },
                    ParentAssetId = isTopLevel ? null : parentAssetID,
                    NotStages = new List<int> { (int)DatabaseValue.AssetStage.Disposed },
                    AssetGroupId = groupID,
                    NotAssetIds = notAssetIds,
                    ExcludeZeroQuantity = excludeZeroQuantity,
                    AlwaysIncludeAssetIDs = new List<int> { SelectedAsset?._id ?? 0 }
                }, true);
            }
            catch (Exception e)
            {
                // When loading fails, AssetList keeps its earlier value. The sync service is
                // resolved here only to supply its LastUsedHost to the log entry, and then the
                // user is shown an alert.
                var rwSync = MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "TimesheetAssetHierarchyViewModel", $"Unable to populate assets - Asset Type {AssetType._id}; Parent Asset ID {ParentInHierarchy?.SelectedAsset?._id}; Group {SelectedGroup?._id}", e, rwSync.LastUsedHost, false);
                await _userDialogService.AlertAsync($"We were unable to populate the list for {AssetType}. Please let us know about this error in the support section of the app.", "Asset Vision");
            }
        }

        #region Selecting Assets
        AssetCore _selectedAsset;
        public AssetCore SelectedAsset
        {
            get { return _selectedAsset; }
            // The change is notified first, and then the new asset is passed to
            // ParentSelectedCommand, so the level below reloads under it.
            set { SetProperty(ref _selectedAsset, value); RaisePropertyChanged(() => SelectedAssetName); ParentSelectedCommand?.Execute(_selectedAsset); }
        }
        public string SelectedAssetName => SelectedAsset?.ToString();

        AssetGroup _selectedGroup;
        public AssetGroup SelectedGroup { get { return _selectedGroup; } set { SetProperty(ref _selectedGroup, value); RaisePropertyChanged(() => SelectedGroupName); } }

        public string SelectedGroupName => SelectedGroup?.ToString();

        /// <summary>
        /// Each read creates a new command that wraps GroupSelected.
        /// </summary>
        public ICommand GroupSelectedCommand => new MvxAsyncCommand<AssetGroup>(GroupSelected);
        /// <summary>
        /// Clears the asset, reloads the assets for the chosen group and then raises the event, so
        /// listeners see the cleared selection.
        /// </summary>
        public async Task GroupSelected(AssetGroup assetGroup)
        {
            SetSelectedGroup(assetGroup?._id);
            SetSelectedAsset(null);
            await PopulateAssets();

            AssetSelectedEvent?.Invoke(this, new AssetSelectedEventArgs { Asset = SelectedAsset });
        }

        public ICommand AssetSelectedCommand => new MvxAsyncCommand<AssetCore>(AssetSelected);
        /// <summary>
        /// The selection is found by ID in AssetList, so the instance passed in is not stored.
        /// Alerts are shown here only for child levels.
        /// </summary>
        public async Task AssetSelected(AssetCore asset)
        {
            SetSelectedAsset(asset?._id);

            AssetSelectedEvent?.Invoke(this, new AssetSelectedEventArgs { Asset = SelectedAsset });
            var contractAsset = await _contractAssetRepository.FindAsync(ca => ca.AssetID == SelectedAsset._id && ca.ContractID == ContractID && ca.Status == (int)DatabaseValue.Status.Active);

            List<string> alerts = new List<string>();
            if (!string.IsNullOrWhiteSpace(contractAsset?.AlertNotes))
            {
                alerts.Add(contractAsset.AlertNotes);
            }
            if (!string.IsNullOrWhiteSpace(SelectedAsset?.AlertNotes))
            {
                alerts.Add(SelectedAsset.AlertNotes);
            }
            if (!alerts.IsNullOrEmpty() && IsChildLevel)
            {
                await _userDialogService.AlertAsync(string.Join("\n\n", alerts));
            }            
        }
        #endregion
    }
}
