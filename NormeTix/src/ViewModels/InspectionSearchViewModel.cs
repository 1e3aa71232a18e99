/*
 * Backs an inspection search form built on MvvmCross. Prepare stores the incoming filter.
 * Initialize reads settings and permissions, restores that filter into the Selected* properties
 * and loads the company/user list. The other drop-downs fill lazily through the Populate*Function
 * delegates, and each selection cascades downward: a region reloads contracts, a contract reloads
 * asset types and assets, and an asset type reloads assets. SearchCommand packs the current
 * selections into a result and closes the view; CloseCommand closes it with a null result.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetTypeWithCompanyNames;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.RegionWithCompanyNames;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using Contract = NormeTix.Models.Contract;


namespace NormeTix.ViewModels {
	public class InspectionSearchViewModel : MvxViewModel<InspectionSearchViewModelArgument, InspectionSearchViewModelResult>, IClosableViewModel {
		/// <summary>
		/// Awaited, when set, in ScanAssetBarcode after matches are found and before an asset is
		/// selected or the choice sheet is shown. When it is left null that wait is skipped.
		/// </summary>
		public Func<Task> WaitUntilTopmost { get; set; } = null;

		/// <summary>
		/// The filter keys assets by their _id.
		/// </summary>
		public TextDropDownFilterViewModel<int, AssetCore> AssetTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, AssetCore>(a => a._id);
		/// <summary>
		/// The key prefixes the id with C for a company entry and U for a user entry, so a company
		/// and a user sharing the same number still get distinct keys.
		/// </summary>
		public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; } = new TextDropDownFilterViewModel<string, CompanyOrSystemUser>(u => u.Company == null ? $"U{u.SystemUser?._id}" : $"C{u.Company._id}");


		private readonly IMvxNavigationService _navigationService;
		private readonly IUserDialogs _userDialogService;
		private readonly ILocationTrackingService _locationTrackingService;
		private readonly IDbSettingService _dbSettingService;
		private readonly IBarcodeScannerService _barcodeScannerService;
		private readonly IPermissionsService _permissionsService;
		private InspectionSearchViewModelArgument _parameter;
		/// <summary>
		/// Null when the user may view inspections assigned to others; otherwise it holds
		/// App.UserID. That user is then preselected and the company/user picker is disabled.
		/// </summary>
		private int? _inspectionAssignToUserIdLocked;
		private bool _companyOrUserAllowed = true;
		/// <summary>
		/// Read from the "RoleID" setting. When present it is preselected as a user id and takes
		/// precedence over every other preselection, and it also disables the picker.
		/// </summary>
		private int? _roleId;

		/// <summary>
		/// Token of the newest asset load. Each load cancels the previous one and installs its own,
		/// so an older load stops at its next Cancelled check.
		/// </summary>
		private TaskCancel _populateAssetToken;
		private bool _assetsLoading;
		private bool _scanAssetEnabled;

		public InspectionSearchViewModel(IMvxNavigationService navigationService, IUserDialogs userDialogService, ILocationTrackingService locationTrackingService, IDbSettingService dbSettingService, IBarcodeScannerService barcodeScannerService, IPermissionsService permissionsService) {
			_navigationService = navigationService;
			_userDialogService = userDialogService;
			_locationTrackingService = locationTrackingService;
			_dbSettingService = dbSettingService;
			_barcodeScannerService = barcodeScannerService;
			_permissionsService = permissionsService;
		}

		/// <summary>
		/// Only stores the argument, which may be null; all loading waits for Initialize.
		/// </summary>
		public override void Prepare(InspectionSearchViewModelArgument parameter) {
			_parameter = parameter;
		}

		public async override Task Initialize() {
			await base.Initialize();
			_scanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);
			ContractTitle = MvxIoCProvider.Instance.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Contract);

			_inspectionAssignToUserIdLocked = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others", true) ? (int?)null : App.UserID;
			_roleId = await _dbSettingService.GetIntValue("RoleID", null);
			// The picker is usable only when the user is neither locked to their own inspections
			// nor bound to a role id.
			CompanyOrUserAllowed = _inspectionAssignToUserIdLocked.HasValue == false && _roleId.HasValue == false;

			if (_parameter != null) {
				// The progress dialog is disposed when the using block ends, after every lookup
				// below has been awaited.
				using (IProgressDialog progress = _userDialogService.LoadingWithCatch("Loading...", maskType: MaskType.Black)) {
					// Routed through the string setter: an id of 42 becomes "42" and parses back
					// to 42, while a null id becomes an empty string, which fails to parse and
					// leaves the id null.
					InspectionIDString = _parameter.InspectionID.ToString();
					StatusScheduled = _parameter.Scheduled ?? false;
					StatusRunning = _parameter.Running ?? false;
					StatusPaused = _parameter.Paused ?? false;
					StatusCompleted = _parameter.Completed ?? false;
					// Setting this clears Assets and SelectedAsset, so it must come before the
					// asset is restored below or that asset would be wiped.
					ArchivedAssetData = _parameter.ArchivedAssetData;

					// With a locked contract the region is taken from the contract's RegionID
					// rather than from the argument. If no contract is found, the lookup uses
					// region id 0.
					if (_parameter.OnlyAllowedContractID != null) {
						IContractService contractService = MvxIoCProvider.Instance.Resolve<IContractService>();
						IRegionWithCompanyNameService regionService = MvxIoCProvider.Instance.Resolve<IRegionWithCompanyNameService>();

						OnlyAllowedContractID = _parameter.OnlyAllowedContractID;

						Contract contract = await contractService.WithID(_parameter.OnlyAllowedContractID.Value);
						RegionWithCompanyName region = await regionService.WithID(contract?.RegionID ?? 0);
						SelectedRegion = region;
						SelectedContract = contract;

						// The argument's ids are overwritten so they match the locked contract and
						// its region.
						_parameter.ContractId = SelectedContract?._id;
						_parameter.RegionId = SelectedRegion?._id;
					} else {
						// Without a lock, region and contract are each looked up from their own
						// argument id, with no check that the two agree.
						if (_parameter.RegionId != null) {
							RegionWithCompanyName region = await MvxIoCProvider.Instance.Resolve<IRegionWithCompanyNameService>().WithID(_parameter.RegionId.Value);
							SelectedRegion = region;
						}

						if (_parameter.ContractId != null) {
							Contract contract = await MvxIoCProvider.Instance.Resolve<IContractService>().WithID(_parameter.ContractId.Value);
							SelectedContract = contract;
						}
					}

					// The asset type and asset are looked up directly, without filling their
					// drop-down lists; those lists load later through the populate delegates.
					if (_parameter.AssetTypeId != null) {
						AssetTypeWithCompanyName assetType = await MvxIoCProvider.Instance.Resolve<IAssetTypeWithCompanyNameService>().WithID(_parameter.AssetTypeId.Value);
						SelectedAssetType = assetType;
					}

					if (_parameter.AssetId != null) {
						AssetCore asset = await MvxIoCProvider.Instance.Resolve<IAssetService>().FindAssetCore(_parameter.AssetId.Value);
						SelectedAsset = asset;
					}

					DateCreatedFrom = _parameter.DateCreatedFrom;
					DateCreatedTo = _parameter.DateCreatedTo;
				}
			}

			// Loaded eagerly with a forced reload because the preselection of user, role or
			// company happens while this list is built.
			await PopulateCompanyOrUser(true);
		}

		/// <summary>
		/// The "All users" entry is always present, so a length of 1 means no real choices are
		/// available. A null array compares as false here.
		/// </summary>
		public bool CompanyOrUserDisabled => CompaniesOrUsers?.Length <= 1 || CompanyOrUserAllowed == false;


		public override void ViewAppearing() {
			base.ViewAppearing();
			// Location tracking runs only while the view is visible, and ViewDisappearing stops
			// it.
			_locationTrackingService?.Start();
		}

		public override void ViewDisappearing() {
			base.ViewDisappearing();
			_locationTrackingService?.Stop();
		}

		public ICommand SearchCommand => new MvxCommand(SearchCommandAction);
		private void SearchCommandAction() {
			// For each status: ticked gives true; unticked while another status is ticked gives
			// false; nothing ticked gives null for all four. For example, ticking only Running
			// yields Running true and the other three false.
			InspectionSearchViewModelResult result = new InspectionSearchViewModelResult {
				InspectionID = _inspectionID,
				Running = StatusRunning == true ? true : (StatusPaused || StatusCompleted || StatusScheduled) == true ? false : (bool?)null,
				Paused = StatusPaused == true ? true : (StatusRunning || StatusCompleted || StatusScheduled) == true ? false : (bool?)null,
				Completed = StatusCompleted == true ? true : (StatusRunning || StatusPaused || StatusScheduled) == true ? false : (bool?)null,
				Scheduled = StatusScheduled == true ? true : (StatusRunning || StatusPaused || StatusCompleted) == true ? false : (bool?)null,
				RegionId = SelectedRegion?._id,
				ContractId = SelectedContract?._id,
				AssetTypeId = SelectedAssetType?._id,
				AssetId = SelectedAsset?._id,
				SystemUserId = SelectedCompanyOrUser?.SystemUser?._id,
				CompanyId = SelectedCompanyOrUser?.Company?._id,
				DateCreatedFrom = DateCreatedFrom,
				DateCreatedTo = DateCreatedTo,
				ArchivedAssetData = this.ArchivedAssetData
			};
			// The result goes back to whichever view model opened this search.
			_navigationService.Close(this, result);
		}

		public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
		/// <summary>
		/// A null result lets the caller tell a cancel apart from a search.
		/// </summary>
		public async Task CloseCommandAction() => await _navigationService.Close<InspectionSearchViewModelResult>(this, null);

		/// <summary>
		/// The drop-downs call these delegates so that data is fetched only when a list is needed.
		/// </summary>
		public Func<Task> PopulateRegionFunction => async () => await PopulateRegion();
		public async Task PopulateRegion() {
			// Regions starts as an empty array, so the list loads once and later calls reuse it.
			if (Regions.Any() == false) {
				List<RegionWithCompanyName> regions = await MvxIoCProvider.Instance.Resolve<IRegionWithCompanyNameService>().GetRegions();
				// Id 0 is the "no filter" sentinel; RegionSelected turns it back into a null
				// selection.
				regions.Insert(0, new RegionWithCompanyName() { _id = 0, Name = "All regions" });

				// Names that occur once lose their CompanyName, while duplicates keep it so they
				// can be told apart. Two regions both named North keep their company names, but a
				// lone South drops it; the sentinel is also a lone name.
				IEnumerable<IGrouping<string, RegionWithCompanyName>> a = regions.GroupBy(assetType => assetType.Name).Where(group => group.Count() <= 1);
				foreach (IGrouping<string, RegionWithCompanyName> assetTypeNameGroup in a) {
					assetTypeNameGroup.ElementAt(0).CompanyName = null;
				}
				Regions = regions.ToArray();
			}
		}

		public ICommand RegionSelectedCommand => new MvxAsyncCommand<RegionWithCompanyName>(RegionSelected);
		public async Task RegionSelected(RegionWithCompanyName region) {
			// Any region change forces the contract list to reload for the new region.
			SelectedRegion = region?._id == 0 ? null : region;
			await PopulateContract(true);
		}

		public Func<Task> PopulateContractFunction => async () => await PopulateContract(false);
		public async Task PopulateContract(bool reload) {
			// A forced reload is used when the region changes; otherwise the list is fetched only
			// while it is empty.
			if (reload || Contracts.Any() == false) {
				IContractService contractService = MvxIoCProvider.Instance.Resolve<IContractService>();
				ContractFilter filter = new ContractFilter {
					RegionId = SelectedRegion?._id,
					FilterOutNotPreferred = true
				};

				List<Contract> contracts = await contractService.GetContracts(filter);
				// Id 0 marks "All contracts"; ContractSelected maps it to null.
				contracts.Insert(0, new Contract { _id = 0, Name = "All contracts" });

				Contracts = contracts.ToArray();
			}

			// A contract that is missing from the newly filtered list is reset, which in turn
			// reloads asset types and assets. Matching is by id, because a contract passed in is
			// loaded apart from the list.
			if (Contracts.Any(contract => contract._id == SelectedContract?._id) == false) {
				await ContractSelected(null);
			}
		}

		public ICommand ContractSelectedCommand => new MvxAsyncCommand<Contract>(ContractSelected);
		public async Task ContractSelected(Contract contract) {
			// Asset types are reloaded before assets because the asset list depends on the
			// selected type as well as on the contract.
			SelectedContract = contract?._id == 0 ? null : contract;
			await PopulateAssetType(true);
			await PopulateAsset(true);
		}

		public Func<Task> PopulateAssetTypeFunction => async () => await PopulateAssetType(false);
		public async Task PopulateAssetType(bool reload) {
			if (reload || AssetTypes.Any() == false) {
				// A null id is passed when no contract is chosen.
				List<AssetTypeWithCompanyName> assetTypes = await MvxIoCProvider.Instance.Resolve<IAssetTypeWithCompanyNameService>().GetAssetTypes(SelectedContract?._id);
				assetTypes.Insert(0, new AssetTypeWithCompanyName { _id = 0, Name = "All asset types" });

				// Same rule as for regions: only duplicated names keep their company name.
				IEnumerable<IGrouping<string, AssetTypeWithCompanyName>> a = assetTypes.GroupBy(assetType => assetType.Name).Where(group => group.Count() <= 1);
				foreach (IGrouping<string, AssetTypeWithCompanyName> assetTypeNameGroup in a) {
					assetTypeNameGroup.ElementAt(0).CompanyName = null;
				}

				AssetTypes = assetTypes.ToArray();
			}
		}

		public ICommand AssetTypeSelectedCommand => new MvxAsyncCommand<AssetTypeWithCompanyName>(AssetTypeSelected);
		public async Task AssetTypeSelected(AssetTypeWithCompanyName assetType) {
			// Clearing to the sentinel makes the following PopulateAsset drop the asset list and
			// selection.
			SelectedAssetType = assetType?._id == 0 ? null : assetType;
			await PopulateAsset(true);
		}

		public Func<Task> PopulateAssetFunction => async () => await PopulateAsset(false);
		public async Task PopulateAsset(bool reload) {
			// Asset choice depends on a real asset type being selected, so the list is dropped
			// here rather than filled with assets from every type; the chosen asset is dropped
			// with it.
			if (SelectedAssetType == null || SelectedAssetType._id == 0) {
				Assets = null;
				SelectedAsset = null;
				return;
			}

			// The load runs when forced or when no assets are held, for example after
			// ArchivedAssetData has cleared the list.
			if (reload || Assets.IsNullOrEmpty()) {
				_populateAssetToken?.Cancel();
				TaskCancel token = new TaskCancel();
				_populateAssetToken = token;

				// Disables the asset picker and scan button until the list arrives.
				AssetsLoading = true;

				IAssetService assetService = MvxIoCProvider.Instance.Resolve<IAssetService>();

				// Ids from the "Preferred Assets" setting are excluded from the results.
				List<int> ignoreAssetIDs = await _dbSettingService.GetIDList("Preferred Assets", "0");
				AssetFilter assetFilter = new AssetFilter() {
					RegionId = SelectedRegion?._id,
					ContractIds = SelectedContract == null ? null : new List<int> { SelectedContract._id },
					AssetTypeIds = SelectedAssetType == null ? null : new List<int> { SelectedAssetType._id },
					NotAssetIds = ignoreAssetIDs
				};
				// Checked after each await so that a load superseded by a newer selection never
				// overwrites the newer list.
				if (token.Cancelled) return;

				List<AssetCore> assets = await assetService.GetAssetCores(assetFilter, ArchivedAssetData);
				if (token.Cancelled) return;
				// Id 0 marks "All assets"; AssetSelected maps it to null.
				assets.Insert(0, new AssetCore { _id = 0, Name = "All assets" });
				if (token.Cancelled) return;

				// When archived data is included, assets whose ContractAssetStatus is 2 get "
				// (Archived)" appended to their display name.
				if (ArchivedAssetData) {
					assets.Where(a => a.ContractAssetStatus == 2).ToList().ForEach(a => {
						a.Name = a.Name + " (Archived)";
					});
				}

				Assets = assets.ToArray();

				AssetsLoading = false;
				if (token.Cancelled) return;
			}

			// A previously chosen asset that is absent from the fresh list is dropped, so the
			// search never carries an asset the filters exclude.
			if (SelectedAsset != null && Assets?.ToList()?.ConvertAll(asset => asset._id)?.Contains(SelectedAsset._id) == false) {
				SelectedAsset = null;
			}

		}

		public ICommand AssetSelectedCommand => new MvxAsyncCommand<AssetCore>(AssetSelected);
		public async Task AssetSelected(AssetCore asset) {
			// Picking "All assets" clears the filter.
			SelectedAsset = asset?._id == 0 ? null : asset;
		}

		/// <summary>
		/// Private because only PopulateAsset toggles it. The setter raises the computed flags that
		/// depend on it.
		/// </summary>
		private bool AssetsLoading {
			get => _assetsLoading;
			set {
				_assetsLoading = value;
				this.RaisePropertyChanged(() => AssetEnabled);
				this.RaisePropertyChanged(() => ScanBarcodeEnabled);
			}
		}

		/// <summary>
		/// The asset picker stays off while a load is running and until a real asset type is
		/// chosen.
		/// </summary>
		public bool AssetEnabled => AssetsLoading == false && SelectedAssetType != null && SelectedAssetType._id != 0;

		/// <summary>
		/// Also requires the "Asset Barcode Enabled" setting that Initialize read.
		/// </summary>
		public bool ScanBarcodeEnabled => AssetEnabled && _scanAssetEnabled;

		public ICommand ScanAssetBarcodeCommand => new MvxAsyncCommand(ScanAssetBarcode);
		public async Task ScanAssetBarcode() {
			string assetBarcode = await _barcodeScannerService.ScanBarcode();
			// An empty or whitespace scan does nothing. Because _id is an int, the check really
			// requires that some asset type be selected.
			if (!string.IsNullOrWhiteSpace(assetBarcode) && SelectedAssetType?._id != null) {
				// The search matches the barcode and the selected contract; it does not filter by
				// asset type.
				List<AssetCore> foundAssets = await MvxIoCProvider.Instance.Resolve<IAssetService>().GetAssetCores(new AssetFilter { Barcode = assetBarcode, ContractIds = SelectedContract == null ? null : new List<int> { SelectedContract._id } }, ArchivedAssetData);
				if (foundAssets.IsNullOrEmpty() == false) {
					if (WaitUntilTopmost != null) await WaitUntilTopmost();

					// Auto select if only one match
					if (foundAssets.Count == 1) {
						await AssetSelected(foundAssets[0]);
						return;
					}

					// List the multiple assets we found for the barcode and let them chose which one to use
					List<ActionSheetOption> multipleAssetOptions = new List<ActionSheetOption>();
					foreach (AssetCore foundAsset in foundAssets) {
						// Each option's action selects its own asset when the user picks it.
						multipleAssetOptions.Add(new ActionSheetOption(foundAsset.ToString(), null) { Action = async () => await AssetSelected(foundAsset) });
					}
					// The sheet is not awaited; selection happens later in the chosen option's
					// action.
					_userDialogService.ActionSheet(new ActionSheetConfig() { Title = "Found multiple assets for that barcode.  Pick one:", Options = multipleAssetOptions });
				}
			}
		}

		public bool CompanyOrUserAllowed {
			get => _companyOrUserAllowed;
			set {
				// Also raises CompanyOrUserDisabled, which depends on this flag.
				SetProperty(ref _companyOrUserAllowed, value);
				this.RaisePropertyChanged(() => CompanyOrUserDisabled);
			}
		}
		public Func<Task> PopulateCompanyOrUserFunction => async () => await PopulateCompanyOrUser(false);
		public async Task PopulateCompanyOrUser(bool reload) {
			if (reload || CompaniesOrUsers.Any() == false) {
				CompanyOrSystemUserFilter filter = new CompanyOrSystemUserFilter() {
					HasAdministrator = true,
					ShowMyCompany = true,
					ShowSelfIfNotShowInList = true
				};

				List<CompanyOrSystemUser> companiesOrUsers = await MvxIoCProvider.Instance.Resolve<ICompanyOrSystemUserService>().GetCompaniesOrUsers(filter);
				// The "All users" sentinel is appended at the end, so index 0 (the fallback index)
				// is the first real entry rather than the sentinel.
				companiesOrUsers.Add(new CompanyOrSystemUser { SystemUser = new SystemUser() { _id = 0, Name = "All users" } });

				CompaniesOrUsers = companiesOrUsers.ToArray();

				// Always true, because the sentinel was just added.
				if (CompaniesOrUsers.Length > 0) {
					// Precedence is role id, then the argument's user or the locked user, then the
					// argument's company. For example, a role id of 5 selects user 5 even if the
					// argument named user 7.
					if (_roleId != null) {
						SelectUserOrCompany(null, _roleId, 0);
					} else if (_parameter?.SystemUserId != null || _inspectionAssignToUserIdLocked != null) {
						SelectUserOrCompany(null, _parameter?.SystemUserId ?? _inspectionAssignToUserIdLocked, 0);
					} else if (_parameter?.CompanyId != null) {
						SelectUserOrCompany(_parameter.CompanyId, null, 0);
					}
				}
			}
		}
		/// <summary>
		/// Selects the entry whose company id or user id matches, checking company first. FindIndex
		/// returns -1 for no match, and Math.Max turns that into 0, so a missing id selects the
		/// first entry.
		/// </summary>
		private void SelectUserOrCompany(int? companyId, int? userId, int defaultIndex = 0) {
			int foundIndex = defaultIndex;
			if (companyId != null) {
				foundIndex = Math.Max(0, CompaniesOrUsers.ToList().FindIndex(companyOrUser => companyOrUser.Company?._id == companyId));
			}
			else if (userId != null) {
				foundIndex = Math.Max(0, CompaniesOrUsers.ToList().FindIndex(companyOrUser => companyOrUser.SystemUser?._id == userId));
			}
			SelectedCompanyOrUser = CompaniesOrUsers[foundIndex];
		}

		public ICommand CompanyOrUserSelectedCommand => new MvxAsyncCommand<CompanyOrSystemUser>(CompanyOrUserSelected);
		public async Task CompanyOrUserSelected(CompanyOrSystemUser companyOrUser) {
			// Only a user id of 0 counts as the sentinel; a company entry without a SystemUser is
			// kept as chosen.
			SelectedCompanyOrUser = companyOrUser?.SystemUser?._id == 0 ? null : companyOrUser;
		}

		public ICommand DateFromCommand => new MvxAsyncCommand(DateFromCommandAction);
		public async Task DateFromCommandAction() {
			DatePromptResult fromDateDialogResult = await _userDialogService.DatePromptAsync("Date from", DateCreatedFrom?.Date);
			// Cancelling the date dialog clears the date, so the filter covers all dates.
			DateCreatedFrom = fromDateDialogResult.Ok ? (DateTime?)fromDateDialogResult.SelectedDate : null;
		}

		public ICommand DateToCommand => new MvxAsyncCommand(DateToCommandAction);
		public async Task DateToCommandAction() {
			DatePromptResult toDateDialogResult = await _userDialogService.DatePromptAsync("Date to", DateCreatedTo?.Date);
			// Same as the from date: cancelling clears the filter.
			DateCreatedTo = toDateDialogResult.Ok ? (DateTime?)toDateDialogResult.SelectedDate : null;
		}


		/// <summary>
		/// The backing field shared by InspectionID and InspectionIDString.
		/// </summary>
		private int? _inspectionID;
		public int? InspectionID {
			set { SetProperty(ref _inspectionID, value); }
			get => _inspectionID;
		}
		public string InspectionIDString {
			// "12" stores 12, while "abc" or an empty string stores null.
			set {
				if (int.TryParse(value, out int result)) {
					SetProperty(ref _inspectionID, result);
				} else {
					SetProperty(ref _inspectionID, (int?)null);
				}
			}
			get => _inspectionID?.ToString();
		}

		/// <summary>
		/// Each command flips one status flag; SearchCommandAction turns these flags into the
		/// result's nullable values.
		/// </summary>
		public ICommand StatusScheduledToggleCommand => new MvxCommand(() => StatusScheduled = !StatusScheduled);
		public ICommand StatusRunningToggleCommand => new MvxCommand(() => StatusRunning = !StatusRunning);
		public ICommand StatusPausedToggleCommand => new MvxCommand(() => StatusPaused = !StatusPaused);
		public ICommand StatusCompletedToggleCommand => new MvxCommand(() => StatusCompleted = !StatusCompleted);
		private bool _statusScheduled;
		public bool StatusScheduled {
			set { SetProperty(ref _statusScheduled, value); }
			get => _statusScheduled;
		}
		private bool _statusRunning;
		public bool StatusRunning {
			set { SetProperty(ref _statusRunning, value); }
			get => _statusRunning;
		}
		private bool _statusPaused;
		public bool StatusPaused {
			set { SetProperty(ref _statusPaused, value); }
			get => _statusPaused;
		}
		private int? _onlyAllowedContractID;
		public int? OnlyAllowedContractID {
			set {
				// Also raises ContractDisabled, which is derived from this id.
				SetProperty(ref _onlyAllowedContractID, value);
				this.RaisePropertyChanged(() => ContractDisabled);
			}
			get => _onlyAllowedContractID;
		}
		/// <summary>
		/// The contract picker is disabled whenever a contract was locked in by the argument.
		/// </summary>
		public bool ContractDisabled => OnlyAllowedContractID != null;
		private bool _statusCompleted;
		public bool StatusCompleted {
			set { SetProperty(ref _statusCompleted, value); }
			get => _statusCompleted;
		}
		private bool _archivedAssetData = false;
		public bool ArchivedAssetData {
			// Changing the flag clears the asset list and selection so the next PopulateAsset
			// fetches again with the new flag.
			set {
				SetProperty(ref _archivedAssetData, value);
				SelectedAsset = null;
				Assets = null;
			}
			get => _archivedAssetData;
		}
		public ICommand ArchivedAssetDataToggleCommand => new MvxCommand(() => ArchivedAssetData = !ArchivedAssetData);

		/// <summary>
		/// Lists start as empty arrays so the Any() checks in the populate methods work before the
		/// first load.
		/// </summary>
		private RegionWithCompanyName[] _regions = new RegionWithCompanyName[0];
		public RegionWithCompanyName[] Regions {
			set { SetProperty(ref _regions, value); }
			get => _regions;
		}
		private RegionWithCompanyName _selectedRegion;
		public RegionWithCompanyName SelectedRegion {
			set { SetProperty(ref _selectedRegion, value); }
			get => _selectedRegion;
		}

		private string _contractTitle;
		public string ContractTitle {
			set {
				SetProperty(ref _contractTitle, value);
				this.RaisePropertyChanged(() => ContractDetailsTitle);
			}
			get => _contractTitle;
		}
		/// <summary>
		/// Derived from the configured terminology: a contract title of "Job" would give "Job
		/// Details".
		/// </summary>
		public string ContractDetailsTitle => ContractTitle + " Details";

		private Contract[] _contracts = new Contract[0];
		public Contract[] Contracts {
			set { SetProperty(ref _contracts, value); }
			get => _contracts;
		}
		private Contract _selectedContract;
		public Contract SelectedContract {
			set { SetProperty(ref _selectedContract, value); }
			get => _selectedContract;
		}

		private AssetTypeWithCompanyName[] _assetTypes = new AssetTypeWithCompanyName[0];
		public AssetTypeWithCompanyName[] AssetTypes {
			set { SetProperty(ref _assetTypes, value); }
			get => _assetTypes;
		}
		private AssetTypeWithCompanyName _selectedAssetType;
		public AssetTypeWithCompanyName SelectedAssetType {
			// Also raises AssetEnabled and ScanBarcodeEnabled, since both depend on the selected
			// type.
			set {
				SetProperty(ref _selectedAssetType, value);
				this.RaisePropertyChanged(() => AssetEnabled);
				this.RaisePropertyChanged(() => ScanBarcodeEnabled);
			}
			get => _selectedAssetType;
		}

		private AssetCore[] _assets = new AssetCore[0];
		public AssetCore[] Assets {
			set { SetProperty(ref _assets, value); }
			get => _assets;
		}
		private AssetCore _selectedAsset;
		public AssetCore SelectedAsset {
			set { SetProperty(ref _selectedAsset, value); }
			get => _selectedAsset;
		}

		private CompanyOrSystemUser[] _companiesOrUsers = new CompanyOrSystemUser[0];
		public CompanyOrSystemUser[] CompaniesOrUsers {
			// Also raises CompanyOrUserDisabled, which depends on the list length.
			set { SetProperty(ref _companiesOrUsers, value); this.RaisePropertyChanged(() => CompanyOrUserDisabled); }
			get => _companiesOrUsers;
		}
		private CompanyOrSystemUser _selectedCompanyOrUser;
		public CompanyOrSystemUser SelectedCompanyOrUser {
			set { SetProperty(ref _selectedCompanyOrUser, value); }
			get => _selectedCompanyOrUser;
		}

		private DateTime? _dateFrom;
		/// <summary>
		/// Private; the view shows DisplayDateFrom, which this setter refreshes.
		/// </summary>
		private DateTime? DateCreatedFrom {
			set {
				SetProperty(ref _dateFrom, value);
				this.RaisePropertyChanged(() => DisplayDateFrom);
			}
			get => _dateFrom;
		}
		/// <summary>
		/// A null date displays as "ALL DATES"; otherwise the date is formatted with
		/// CompanySettings.DateFormat.
		/// </summary>
		public string DisplayDateFrom => _dateFrom == null ? "ALL DATES" : _dateFrom.Value.ToString(CompanySettings.DateFormat);

		private DateTime? _dateTo;
		private DateTime? DateCreatedTo {
			set {
				SetProperty(ref _dateTo, value);
				this.RaisePropertyChanged(() => DisplayDateTo);
			}
			get => _dateTo;
		}
		/// <summary>
		/// Same rule as DisplayDateFrom, applied to the end date.
		/// </summary>
		public string DisplayDateTo => _dateTo == null ? "ALL DATES" : _dateTo.Value.ToString(CompanySettings.DateFormat);
	}
}
