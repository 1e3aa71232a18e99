/*
 * Builds and saves a settings screen where the user marks which contracts, councils and assets are
 * preferred and picks a default contract. Initialize loads the contracts the user may see, the
 * councils under those contracts and the active asset types with their assets, and turns each into
 * a checkbox cell whose starting value comes from the stored not-preferred ID lists. All cells go
 * into GroupedList in a fixed order: contracts at index 0, councils at index 1, then one group per
 * asset type that has assets. SaveCommandAction relies on that order. Radio events on contract
 * cells keep a single default selected until ViewDisappearing unhooks them.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewModels.CellViewModel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Exposes CloseCommand and SaveCommand, and both of them end by closing the view through the
    /// navigation service.
    /// </summary>
    public class SetAreaOperationViewModel : BaseViewModel, IClosableViewModel
    {
        private readonly IDbSettingService _dbSettingsService;
        private readonly ILogService _logService;
        private readonly IPermissionsService _permissionsService;
        private readonly IUserDialogs _userDialogService;
        private readonly ITerminologyService _termService;
        private readonly ICouncilService _councilService;
        private readonly IContractService _contractService;
        private readonly IAssetService _assetService;

        private string _contractTerm;
        private string _councilTerm;

        //Current assets and types
        private List<AssetType> _assetTypes;

        public SetAreaOperationViewModel(IDbSettingService dbSettingService,
            ILogService logService, IPermissionsService permissionsService, ITerminologyService termService, IUserDialogs userDialogService, ICouncilService councilService, 
            IContractService contractService, IAssetService assetService)
        {
            _dbSettingsService = dbSettingService;
            _logService = logService;
            _permissionsService = permissionsService;
            _termService = termService;
            _userDialogService = userDialogService;
            _councilService = councilService;
            _contractService = contractService;
            _assetService = assetService;
        }
        /// <summary>
        /// Runs every load step inside one loading dialog. Any exception is logged as critical and
        /// shown in an alert, and properties assigned before the failure are kept, so Contracts,
        /// Councils or GroupedList may stay null.
        /// </summary>
        public override async Task Initialize()
        {

            await base.Initialize();
            try
            {
                using (_userDialogService.LoadingWithCatch("Loading..."))
                {
                    //Pull the settings that list not preferred items for contracts and councils
                    await _dbSettingsService.GetAllSettings();

                    //List of contracts that the user is allowed to see
                    var listContracts = await _contractService.GetContracts(new ContractFilter { CompanyId = App.CompanyID, UserId = App.UserID });

                    // A contract cell starts at 1 unless its ID is in this list, in which case it
                    // starts at 0. For example, with the list [5], contract 5 starts at 0 and
                    // contract 7 starts at 1.
                    List<int> notPreferredContracts = await _dbSettingsService.GetIDList("Preferred Contracts", "0");


                    _contractTerm = _termService.GetTerminology(TerminologyKey.Contract);
                    _councilTerm = _termService.GetTerminology(TerminologyKey.Council);


                    // This permission decides whether the radio buttons can be used, and it also
                    // changes the contract group heading built below.
                    CanChangeDefaultContract = await _permissionsService.IsUserAllowedByUsersCompany("User Administration", "Device - Change Default Contract");
                    var defaultContractId = await _dbSettingsService.GetIntValue("Default Contract");

                    // Only the cell whose ID equals the stored default contract starts Selected.
                    // If no contract matches, no radio is selected.
                    Contracts = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(
                        listContracts.Select(x => new SettingsCheckBoxAndRadioCellViewModel(x.Name,
                            Convert.ToInt32(!notPreferredContracts.Contains(x._id)), _contractTerm, x._id)
                        { Selected = (x._id == defaultContractId), SelectionEnabled = CanChangeDefaultContract}));


                    //Hook up events for each contract
                    foreach (SettingsCheckBoxCellViewModel item in Contracts)
                    {
                        if (item is SettingsCheckBoxAndRadioCellViewModel RadioCheckBoxCell)
                        {
                            RadioCheckBoxCell.RadioSelected += ContractRadioSelected;
                            // The default contract starts Disabled, which is the same state
                            // ContractRadioSelected gives to the chosen cell.
                            RadioCheckBoxCell.Disabled = RadioCheckBoxCell.Selected;
                        }
                    }


                    // These IDs limit both the councils and the assets to contracts the user can
                    // see.
                    var contractIds = listContracts.Select(x => x._id).ToList();

                    var listCouncils = await _councilService.GetCouncils(new CouncilFilter()
                    {
                        ContractIds = contractIds
                    });

                    var notPreferredCouncils = await _dbSettingsService.GetIDList("Preferred Councils", "0");
                    
                    // Council cells are plain checkboxes with no radio, so councils have no
                    // default. Their starting 1 or 0 value follows the same rule as contracts.
                    Councils = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(
                        (listCouncils.Select(x => new SettingsCheckBoxCellViewModel(x.Name, Convert.ToInt32(!notPreferredCouncils.Contains(x._id)), _councilTerm, x._id))));


                    // A new collection is built on each Initialize. The order of the Add calls
                    // below fixes the group indexes that SaveCommandAction reads.
                    GroupedList = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>();

                    // With a contract term of "Contract", the heading is "Visible and Default
                    // Contract" when the permission is granted, and "Visible Contracts" when it is
                    // not.
                    var writeTextAfterVisible = "and Default ";
                    var pluralContract = string.Empty;
                    if (!CanChangeDefaultContract)
                    {
                        writeTextAfterVisible = string.Empty;
                        pluralContract = "s";
                    }

                    var contractGroupVM = new SettingsCheckBoxGroupViewModel()
                    {
                        GroupName = $"Visible {writeTextAfterVisible}{_contractTerm}{pluralContract}",
                        Expanded = true,
                        AllSettings = Contracts.ToList()
                    };
                    // The contract and council groups fill both Settings and AllSettings. Asset
                    // groups fill only AllSettings.
                    contractGroupVM.Settings.AddRange(Contracts);
                    GroupedList.Add(contractGroupVM);

                    var councilGroupVM = new SettingsCheckBoxGroupViewModel()
                    {
                        GroupName = _councilTerm,
                        Expanded = true,
                        AllSettings = Councils.ToList()
                    };
                    councilGroupVM.Settings.AddRange(Councils);
                    GroupedList.Add(councilGroupVM);

                    // This must run after both Adds above, because asset groups are appended and
                    // must start at index 2.
                    await LoadAssetsAndTypes(contractIds);
                }
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(SetAreaOperationViewModel), "Unable to open settings.", e);
                _userDialogService.Alert("An error occurred whilst opening your settings, please close settings and reopen to try again.", "Unable to open");
            }
        }
        public override void ViewDisappearing()
        {
            // Contracts is null if Initialize failed before assigning it, so an empty sequence
            // is used in that case.
            foreach (SettingsCheckBoxCellViewModel item in Contracts ?? Enumerable.Empty<SettingsCheckBoxCellViewModel>())
            {
                if (item is SettingsCheckBoxAndRadioCellViewModel RadioCheckBoxCell)
                {
                    RadioCheckBoxCell.RadioSelected -= ContractRadioSelected;
                }
            }

            base.ViewDisappearing();
        }

        /// <summary>
        /// Handles RadioSelected from any contract cell. It clears Selected on every other cell, so
        /// at most one contract is marked as the default.
        /// </summary>
        private void ContractRadioSelected(object sender, EventArgs e)
        {
            //Disable all other radio buttons, and set the settings one to disabled (which means it will save)
            foreach (SettingsCheckBoxCellViewModel item in Contracts)
            {
                if (item is SettingsCheckBoxAndRadioCellViewModel RadioSelected)
                {
                    if (RadioSelected != sender)
                    {
                        RadioSelected.Selected = false;
                        RadioSelected.Disabled = false;
                    }
                    else
                    {
                        // The chosen default is also forced to Value true, so the default contract
                        // is always saved as visible.
                        RadioSelected.Value = true;
                        RadioSelected.Disabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one asset group per active asset type. The asset type list is kept in a field
        /// and cleared on each call rather than replaced.
        /// </summary>
        private async Task LoadAssetsAndTypes(List<int> contractIds)
        {
            _assetTypes?.Clear();
            
            if (_assetTypes == null)
                _assetTypes = new List<AssetType>();
            
            // The repository is resolved from the MvvmCross IoC container each time this runs, not
            // injected through the constructor.
            var repo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();

            // Only asset types that are active and have an AssetClassID are loaded, and they are
            // sorted by Name. This order becomes the order of the asset groups.
            _assetTypes.AddRange((await repo.WhereAsync(assetType => assetType.Status == (int)DatabaseValue.Status.Active && assetType.AssetClassID != null)).OrderBy(at => at.Name));

            var assetTypeIds = _assetTypes.Select(assetType => assetType._id).ToList();
            
            var listAssets = await _assetService.GetAssetCores(new AssetFilter()
            {
                ContractIds = contractIds,
                AssetTypeIds = assetTypeIds
            }, true);

            //Pull the settings that lists not preferred assets
            var notPreferredAssets = await _dbSettingsService.GetIDList("Preferred Assets", "0");
            // All assets were fetched in one call above, and here they are split by AssetTypeID.
            foreach (var assetType in _assetTypes)
            {
                // Each OrderBy does a full stable re-sort, so the final order is by Code, with
                // ties kept in Name order and then in status order. Distinct keeps the first asset
                // for each _id. An asset with Code "P1" and Name "Pump" that is archived is
                // labelled "P1 Pump (Archived)", and without a code it is labelled "Pump
                // (Archived)".
                var assetTypeGrouping = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(
                    listAssets
                    .Where(asset => asset.AssetTypeID == assetType._id)
                    .OrderBy(asset => asset.ContractAssetStatus)
                    .OrderBy(asset => asset.Name)
                    .OrderBy(asset => asset.Code)
                    .Distinct(new AssetCoreEqualityComparer((a, b) => a._id == b._id, a => a._id))
                    .Select(x => new SettingsCheckBoxCellViewModel((x.Code != null ? $"{x.Code} {x.Name}{(x.ContractAssetStatus == (int)DatabaseValue.Status.Archived ? " (Archived)" : "")}" : $"{x.Name}{(x.ContractAssetStatus == (int)DatabaseValue.Status.Archived ? " (Archived)" : "")}"), Convert.ToInt32(!notPreferredAssets.Contains(x._id)), assetType.Name, x._id)));

                // Asset types with no matching assets get no group, so there can be fewer asset
                // groups than asset types.
                if (assetTypeGrouping.Count > 0)
                {
                    // The group name is read from the first cell's Group. Expanded is not set
                    // here, unlike the contract and council groups.
                    var assetGroupVM = new SettingsCheckBoxGroupViewModel()
                    {
                        GroupName = assetTypeGrouping[0].Group,
                        AllSettings = assetTypeGrouping.ToList()
                    };
                    GroupedList.Add(assetGroupVM);
                }
            }
        }

        private MvxObservableCollection<ISettingsCheckBoxGroupViewModel> _groupedList;
        public MvxObservableCollection<ISettingsCheckBoxGroupViewModel> GroupedList
        {
            get => _groupedList;
            set => SetProperty(ref _groupedList, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _councils;
        public MvxObservableCollection<SettingsCheckBoxCellViewModel> Councils
        {
            get => _councils;
            set => SetProperty(ref _councils, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _contracts;
        public MvxObservableCollection<SettingsCheckBoxCellViewModel> Contracts
        {
            get => _contracts;
            set => SetProperty(ref _contracts, value);
        }

        private bool _canChangeDefaultContract = false;
        public bool CanChangeDefaultContract
        {
            get => _canChangeDefaultContract;
            set => SetProperty(ref _canChangeDefaultContract, value);
        }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        public ICommand SaveCommand => new MvxAsyncCommand(SaveCommandAction);

        /// <summary>
        /// Saves only the cells that have changed, then removes stale IDs from the stored lists,
        /// saves the default contract and closes. If any step throws, the view stays open and an
        /// alert is shown.
        /// </summary>
        private async Task SaveCommandAction()
        {
            try
            {
                using (_userDialogService.LoadingWithCatch("Saving..."))
                {
                    // Only cells with HasChanged set are sent, so untouched contracts keep their
                    // stored entries.
                    List<SettingModel> preferredContracts = Contracts.Where(x => x.HasChanged).Select((SettingsCheckBoxCellViewModel x) => new SettingModel()
                    {
                        Text = x.Text,
                        Value = x.Value,
                        RecordId = x.Id
                    }).ToList();

                    List<SettingModel> preferredCouncils = Councils.Where(x => x.HasChanged).Select((SettingsCheckBoxCellViewModel x) => new SettingModel()
                    {
                        Text = x.Text,
                        Value = x.Value,
                        RecordId = x.Id
                    }).ToList();

                    List<SettingModel> preferredAssets = new List<SettingModel>();
                    // Starts at index 2 to skip the contract group at index 0 and the council
                    // group at index 1.
                    for (int i = 2; i < GroupedList.Count; i++)
                    {
                        // Cells that are not SettingsCheckBoxCellViewModel have no Id, so their
                        // SettingModel is built without a RecordId.
                        preferredAssets.AddRange(GroupedList[i]?.AllSettings.Where(x => x.HasChanged)
                            .Select(x => x is SettingsCheckBoxCellViewModel settingsCheckBoxCellViewModel
                                    ? new SettingModel { Text = x.Text, Value = x.Value, RecordId = settingsCheckBoxCellViewModel.Id }
                                    : new SettingModel { Text = x.Text, Value = x.Value }));                            
                    }

                    // The changed values are saved before the cleanup below, so cleanup also
                    // covers entries written just now.
                    await _dbSettingsService.SaveSettingList("Preferred Contracts", preferredContracts);
                    await _dbSettingsService.SaveSettingList("Preferred Councils", preferredCouncils);
                    await _dbSettingsService.SaveSettingList("Preferred Assets", preferredAssets);

                    //Clean up contract and council lists removing records that no longer exist
                    var listContracts = await _contractService.GetContracts(new ContractFilter { CompanyId = App.CompanyID, UserId = App.UserID });
                    var contractIds = listContracts.ConvertAll(c => c._id);
                    // Passes the current contract IDs so that entries for contracts that no longer
                    // exist are removed from the stored list.
                    await _dbSettingsService.CleanSettingList("Preferred Contracts", contractIds);


                    // Councils are fetched for the current contract IDs only, so the council
                    // cleanup follows the contract list above.
                    var listCouncils = await _councilService.GetCouncils(new CouncilFilter()
                    {
                        ContractIds = contractIds,
                        FilterOutNotPreferred = false
                    });

                    var councilIds = listCouncils.ConvertAll(c => c._id);
                    await _dbSettingsService.CleanSettingList("Preferred Councils", councilIds);

                    // Looks in group 0, which is the contract group, for the cell that is Selected
                    // as a radio.
                    var defaultContract = (GroupedList[0]
                        ?.AllSettings
                        .Find(s =>
                        {
                            var asSettingsCheckbox = s as SettingsCheckBoxAndRadioCellViewModel;
                            return asSettingsCheckbox != null && asSettingsCheckbox.Selected;
                        })) as SettingsCheckBoxAndRadioCellViewModel;
                    // If no contract is selected, the stored default contract is left unchanged.
                    if (defaultContract != null)
                        await _dbSettingsService.Save("Default Contract", defaultContract.Id.ToString());

                    // The view closes only after every save and cleanup has succeeded, because an
                    // exception skips this call.
                    await _navigationService.Close(this);
                }
            }
            catch (Exception e)
            {
                // On failure, earlier saves in this try block may already have been written.
                await _logService.AddLog(LogLevel.Critical, nameof(SetAreaOperationViewModel), "Unable to save settings.", e);
                _userDialogService.Alert("An error occurred whilst saving your settings, please close settings and reopen to try again.", "Unable to save");
            }
        }
    }
}
