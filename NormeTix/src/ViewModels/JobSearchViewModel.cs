/*
 * Backs a job search screen. Prepare and Initialize take a JobSearchViewModelArgument, the user
 * narrows the search through chained dropdowns and toggles, and the screen closes with a
 * JobSearchViewModelResult built from the current selections. The dropdowns form a cascade: region
 * feeds contract, contract feeds asset type, asset and activity category, asset type feeds asset,
 * and category and activity feed intervention. Each Selected handler reloads the lists below it,
 * and each Populate method drops a selection whose id is no longer in its new list. The region,
 * contract, asset type, asset, category, activity and intervention lists each begin with an "All
 * ..." entry of id 0, and choosing that entry stores null as the selection. Permissions and the
 * RoleID setting read in Initialize decide whether the assigned user can be changed and which
 * company or user is preselected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using Acr.UserDialogs;
using DatabaseValue = NormeTix.DatabaseValue;
using NormeTix.LocalModels;
using MvvmCross;
using MvvmCross.Commands;
using NormeTix.Services;
using MvvmCross.Navigation;
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices.Notifications;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.RegionWithCompanyNames;
using NormeTix.Data.DataServices.AssetTypeWithCompanyNames;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.ViewModels.DropDown;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Closes either with a JobSearchViewModelResult from SearchCommandAction or with a null result
    /// from CloseCommandAction, so a caller can tell a search from a plain close.
    /// </summary>
    public class JobSearchViewModel : MvxViewModel<JobSearchViewModelArgument, JobSearchViewModelResult>, IClosableViewModel
    {
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IBarcodeScannerService _barcodeScannerService;
        private readonly IPermissionsService _permissionsService;

        /// <summary>
        /// Kept from Prepare so that Initialize and PopulateCompanyOrUser can read the incoming
        /// filter values. Initialize also writes the resolved ContractId and RegionId back into it
        /// when a contract is fixed.
        /// </summary>
        private JobSearchViewModelArgument _parameter;
        /// <summary>
        /// Job type entries supplied by the caller. PopulateJobTypes places them between the "All
        /// Activity Types" entry (-1) and the "Capital Works" entry (0).
        /// </summary>
        private List<JobTypeSubFilter> _jobTypeFilters;

        /// <summary>
        /// One token per list that loads in the background. Each new load cancels the token of the
        /// load before it and installs its own, then checks only its own token after awaiting, so a
        /// slower earlier load returns instead of replacing the list that a later load produced.
        /// </summary>
        private TaskCancel _populateContractToken;
        private TaskCancel _populateAssetTypeToken;
        private TaskCancel _populateAssetToken;
        private TaskCancel _populateActivityCategoryToken;

        /// <summary>
        /// Set to App.UserID when the permission to view others' jobs (and, on the next field,
        /// others' capital works) is denied, and null otherwise. Together with _roleId they decide
        /// AssignedToUserAllowed and the preselected user.
        /// </summary>
        private int? _jobAssignToUserIdLocked;
        private int? _capitalWorkAssignToUserIdLocked;
        private int? _roleId;
        /// <summary>
        /// Read from the "Asset Barcode Enabled" setting in Initialize. ScanBarcodeEnabled combines
        /// it with AssetEnabled.
        /// </summary>
        private bool _scanAssetEnabled;

		/// <summary>
		/// The lists start as empty arrays so that the Any() checks in the Populate methods work
		/// before the first load. Assets alone can later become null; see PopulateAsset.
		/// </summary>
		private RegionWithCompanyName[] _regions = Array.Empty<RegionWithCompanyName>();
        private Contract[] _contracts = Array.Empty<Contract>();
        private AssetTypeWithCompanyName[] _assetTypes = Array.Empty<AssetTypeWithCompanyName>();
        private AssetCore[] _assets = Array.Empty<AssetCore>();
        private ActivityCategory[] _activityCategories = Array.Empty<ActivityCategory>();
        private Activity[] _activities = Array.Empty<Activity>();
        private JobTypeSubFilter[] _jobTypes = Array.Empty<JobTypeSubFilter>();
        private Intervention[] _interventions = Array.Empty<Intervention>();
        private CompanyOrSystemUser[] _companiesOrUsers = Array.Empty<CompanyOrSystemUser>();

		/// <summary>
		/// Backing field shared by JobId and JobIDString.
		/// </summary>
		private int? _jobId;
        private JobSearchMode _searchMode = JobSearchMode.JobsAndCapitalWorks;
        private bool _statusOpen;
        private bool _statusApproved;
        private bool _statusCompleted;
        private bool _statusNoAction;
		private RegionWithCompanyName _selectedRegion;
        private string _contractTitle;
        private Contract _selectedContract;
        private AssetTypeWithCompanyName _selectedAssetType;
        private AssetCore _selectedAsset;
        private bool _assetsLoading;
        private bool _archivedAssetData;
        private ActivityCategory _selectedActivityCategory;
        private Activity _selectedActivity;
        private JobTypeSubFilter _selectedJobTypeType;
        private Intervention _selectedIntervention;
        private CompanyOrSystemUser _selectedCompanyOrUser;
        /// <summary>
        /// Holds the end of the chosen day rather than its start; see DateToCommandAction.
        /// </summary>
        private DateTime? _dateFrom;
        private DateTime? _dateTo;
        private bool _provisionalVisible = false;
        private int? _onlyAllowedContractID;
        private bool _assignedToUserAllowed = true;

        /// <summary>
        /// Optional hook set from outside. ScanAssetBarcode awaits it after the scanner returns,
        /// before it changes the selection or shows a picker.
        /// </summary>
        public Func<Task> WaitUntilTopmost { get; set; }

        /// <summary>
        /// Keys are "U" plus the user id or "C" plus the company id, so a user and a company with
        /// the same number get different keys: user 7 gives "U7" and company 7 gives "C7".
        /// </summary>
        public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; } =
            new(u => u.Company == null ? $"U{u.SystemUser?._id}" : $"C{u.Company._id}");
        /// <summary>
        /// Assets are keyed by their _id.
        /// </summary>
        public TextDropDownFilterViewModel<int, AssetCore> AssetTextFilterViewModel { get; } = 
            new((a) => a._id);

        public JobSearchViewModel(IMvxNavigationService navigationService, IUserDialogs userDialogService, IContractService contractService,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository, IDbSettingService dbSettingService, IBarcodeScannerService barcodeScannerService, IPermissionsService permissionsService)
        {
            _navigationService           = navigationService;
            _userDialogService           = userDialogService;
            _contractService             = contractService;
            _contractSettingRepository   = contractSettingRepository;
            _dbSettingService            = dbSettingService;
            _barcodeScannerService       = barcodeScannerService;
            _permissionsService          = permissionsService;
        }
        /// <summary>
        /// Runs before Initialize. PopulateJobTypes contains no await, so it runs to the end inside
        /// this call, and JobTypes is already filled when Initialize searches it.
        /// </summary>
        public override void Prepare(JobSearchViewModelArgument parameter)
        {
            _parameter = parameter;
            _jobTypeFilters = parameter?.JobTypeFilters;
            // A missing SearchMode falls back to JobsAndCapitalWorks. Assigning through the
            // property also raises JobIDTitle and SearchingJobs.
            SearchMode = parameter.SearchMode ?? JobSearchMode.JobsAndCapitalWorks;

            TaskExtensions.DoNotAwait(PopulateJobTypes());
        }
        /// <summary>
        /// Loads the contract terminology and the scan setting. When an argument was given, it then
        /// restores every filter from it under a loading dialog, turning stored ids into entity
        /// objects through the data services. The company/user list loads last because its
        /// preselection reads _roleId and the lock fields that are set here.
        /// </summary>
        public override async Task Initialize()
        {
            ContractTitle = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Contract);

            _scanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);

            if (_parameter != null)
            {
                // The dialog is disposed when this if block ends, after all the lookups below have
                // finished.
                using var _ = _userDialogService.LoadingWithCatch("Loading...");

                // A null JobId turns into an empty string, which the JobIDString setter turns back
                // into null because int.TryParse fails on it.
                JobIDString = _parameter.JobId.ToString();
                StatusOpen = _parameter.Open ?? false;
                StatusApproved = _parameter.Approved ?? false;
                StatusCompleted = _parameter.Completed ?? false;
                StatusNoAction = _parameter.NoActionRequired ?? false;
                // Set before SelectedAsset is restored further down, because the ArchivedAssetData
                // setter clears both SelectedAsset and Assets.
                ArchivedAssetData = _parameter.ArchivedAssetData;

                // Maps the argument onto the ids used in JobTypes: -1 for all types, 0 for capital
                // works only, otherwise the filter's own DisplayedJobTypeID. ShowOnlyCapitalWorks
                // takes precedence over SelectedJobTypeFilter.
                int selectedJobTypeID = -1;

                if (_parameter.ShowOnlyCapitalWorks == true)
                    selectedJobTypeID = 0;
                else if (_parameter.SelectedJobTypeFilter != null)
                    selectedJobTypeID = _parameter.SelectedJobTypeFilter.DisplayedJobTypeID;

                // If no entry has the wanted id, selectedType is null and JobTypeSelected leaves
                // the job type unset.
                JobTypeSubFilter selectedType = JobTypes.FirstOrDefault(jt => jt.DisplayedJobTypeID == selectedJobTypeID);
                
                // Runs after the status flags are restored. As a result, a concrete
                // non-provisional job type clears StatusApproved even when the argument set it.
                JobTypeSelected(selectedType);

                //Cannot assign to another user if the user role has an id set
                _roleId = await _dbSettingService.GetIntValue("RoleID");

                bool viewJobsAssignedToOthersAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others", true);

                // Without the permission, job searches are locked to the current user.
                _jobAssignToUserIdLocked = viewJobsAssignedToOthersAllowed ? null : App.UserID;

                bool viewCWAssignedToOthersAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Others", true); ;

                _capitalWorkAssignToUserIdLocked = viewCWAssignedToOthersAllowed ? null : App.UserID;

                // Worked example: jobs locked to the user, capital works not locked and no RoleID
                // gives !(false || false), so AssignedToUserAllowed is true. Both fields locked,
                // or any RoleID value, makes it false.
                AssignedToUserAllowed = !((_jobAssignToUserIdLocked.HasValue && _capitalWorkAssignToUserIdLocked.HasValue) || _roleId.HasValue);

                // A fixed contract overrides the argument's region and contract. The region is
                // looked up from the contract's RegionID, using 0 when the contract lookup returns
                // null. Both ids are then written back into _parameter so that later reads agree.
                // Setting OnlyAllowedContractID also makes ContractDisabled true.
                if (_parameter.OnlyAllowedContractID is { } allowedContractID)
                {
                    IContractService contractService = Mvx.IoCProvider.Resolve<IContractService>();
                    IRegionWithCompanyNameService regionService = Mvx.IoCProvider.Resolve<IRegionWithCompanyNameService>();

                    OnlyAllowedContractID = _parameter.OnlyAllowedContractID;

                    Contract selectedContract = await contractService.WithID(allowedContractID);
                    RegionWithCompanyName selectedRegion = await regionService.WithID(selectedContract?.RegionID ?? 0);

                    SelectedRegion = selectedRegion;
                    SelectedContract = selectedContract;

                    _parameter.ContractId = SelectedContract?._id;
                    _parameter.RegionId = SelectedRegion?._id;
                }
                else
                {
                    // Without a fixed contract, region and contract are restored independently
                    // from their ids. Only the selected objects are set here; no dropdown list is
                    // loaded.
                    if (_parameter.RegionId is { } regionId)
                    {
                        RegionWithCompanyName selectedRegion = await Mvx.IoCProvider.Resolve<IRegionWithCompanyNameService>().WithID(regionId);
                        SelectedRegion = selectedRegion;
                    }

                    if (_parameter.ContractId is { } contractId)
                    {
                        Contract selectedContract = await Mvx.IoCProvider.Resolve<IContractService>().WithID(contractId);
                        SelectedContract = selectedContract;
                    }
                }

                // Each remaining id is resolved the same way and assigned straight to its Selected
                // property, so the dependent lists are not reloaded at this point.
                if (_parameter.AssetTypeId is { } assetTypeId)
                {
                    AssetTypeWithCompanyName selectedAssetType = await Mvx.IoCProvider.Resolve<IAssetTypeWithCompanyNameService>().WithID(assetTypeId);
                    SelectedAssetType = selectedAssetType;
                }
                if (_parameter.AssetId is { } assetId)
                {
                    AssetCore selectedAsset = await Mvx.IoCProvider.Resolve<IAssetService>().FindAssetCore(assetId);
                    SelectedAsset = selectedAsset;
                }

                if (_parameter.ActivityCategoryId is { } activityCategoryId)
                {
                    ActivityCategory selectedActivityCategory = await Mvx.IoCProvider.Resolve<IActivityCategoryService>().Repository.FindAsync(activityCategoryId);
                    SelectedActivityCategory = selectedActivityCategory;
                }
                if (_parameter.ActivityId is { } activityId)
                {
                    Activity selectedActivity = await Mvx.IoCProvider.Resolve<IActivityService>().Repository.FindAsync(activityId);
                    SelectedActivity = selectedActivity;
                }
                if (_parameter.InterventionId is { } interventionId)
                {
                    Intervention selectedIntervention = await Mvx.IoCProvider.Resolve<IInterventionService>().Repository.FindAsync(interventionId);
                    SelectedIntervention = selectedIntervention;
                }

                // Both dates are copied as stored, without the end-of-day adjustment that
                // DateToCommandAction applies.
                DateCreatedFrom = _parameter.DateCreatedFrom;
                DateCreatedTo = _parameter.DateCreatedTo;
            }

            // Runs with or without an argument, after _roleId and the lock fields have been set.
            await PopulateCompanyOrUser(true);

        }
		/// <summary>
		/// Builds the result from the current selections, so null selections, including any "All"
		/// choice, produce null ids.
		/// </summary>
		private void SearchCommandAction()
        {
            // The job type maps back the same way Initialize reads it: an id above 0 becomes
            // SelectedJobTypeFilter, id 0 sets ShowOnlyCapitalWorks to true, and -1 or no type
            // leaves both null.
            JobSearchViewModelResult output = new()
            {
                JobOrCapitalWorkId = _jobId,

                Open = StatusOpen,
                Approved = StatusApproved,
                Completed = StatusCompleted,
                NoActionRequired = StatusNoAction,

                RegionId = SelectedRegion?._id,
                ContractId = SelectedContract?._id,
                AssetTypeId = SelectedAssetType?._id,
                AssetId = SelectedAsset?._id,
                ActivityCategoryId = SelectedActivityCategory?._id,
                ActivityId = SelectedActivity?._id,
                InterventionId = SelectedIntervention?._id,
                SystemUserId = SelectedCompanyOrUser?.SystemUser?._id,
                CompanyId = SelectedCompanyOrUser?.Company?._id,

                DateCreatedFrom = DateCreatedFrom,
                DateCreatedTo = DateCreatedTo,

                SelectedJobTypeFilter = SelectedJobType?.DisplayedJobTypeID > 0 ? SelectedJobType : null,
                ShowOnlyCapitalWorks = SelectedJobType?.DisplayedJobTypeID == 0 ? true : null,

                ArchivedAssetData = ArchivedAssetData
            };

            // The close task is not awaited here, because SearchCommand wraps this method in a
            // plain MvxCommand.
            _navigationService.Close(this, output);
        }
        /// <summary>
        /// Closes with a null result instead of a JobSearchViewModelResult.
        /// </summary>
        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this, null);
        }

        /// <summary>
        /// Loads regions only while the list is empty. Unlike the other Populate methods it has no
        /// reload flag and no token, and its query takes no filter from other selections.
        /// </summary>
        public async Task PopulateRegion()
        {
            if (!Regions.Any())
            {
                List<RegionWithCompanyName> regions = await Mvx.IoCProvider.Resolve<IRegionWithCompanyNameService>().GetRegions();

                // The "All regions" entry is inserted before grouping, so it goes through the same
                // duplicate-name check as any real region.
                regions.Insert(0, new RegionWithCompanyName { _id = 0, Name = "All regions" });

                //Get groups with only one item in for identifying the unique names
                IEnumerable<IEnumerable<RegionWithCompanyName>> uniqueRegions = regions.GroupBy(assetType => assetType.Name).Where(group => group.Count() <= 1);

                //Blank out the company names for unique names since the company is only needed to tell duplicates apart
                foreach (IEnumerable<RegionWithCompanyName> regionGroup in uniqueRegions)
                {
                    // Worked example: two regions named North from two companies and one region
                    // named South give groups of sizes 2 and 1. Only South has its CompanyName
                    // cleared, so the two Norths can still be told apart.
                    regionGroup.ElementAt(0).CompanyName = null;
                }

                Regions = regions.ToArray();
            }

            // Drops a restored or earlier selection whose id is not in the loaded list.
            if (SelectedRegion != null && Regions?.ToList().ConvertAll(region => region._id).Contains(SelectedRegion._id) == false)
            {
                SelectedRegion = null;
            }
        }
        /// <summary>
        /// regionChanged compares ids before the assignment. Picking "All regions" while nothing is
        /// selected still counts as a change, since 0 differs from null, and it triggers the
        /// reloads.
        /// </summary>
        public void RegionSelected(RegionWithCompanyName region)
        {
            bool regionChanged = region?._id != SelectedRegion?._id;

            SelectedRegion = region?._id == 0 ? null : region;

            if (regionChanged)
            {
                // All four dependent lists reload without being awaited, so they run side by side.
                // Their tokens stop older runs of the same list from overwriting newer results.
                TaskExtensions.DoNotAwait(PopulateContract(true));
                TaskExtensions.DoNotAwait(PopulateAssetType(true));
                TaskExtensions.DoNotAwait(PopulateAsset(true));
                TaskExtensions.DoNotAwait(PopulateActivityCategory(true));
            }
        }

        /// <summary>
        /// Reloads when asked to or when the list is still empty. The query filters by the selected
        /// region (null for all regions) and sets FilterOutNotPreferred.
        /// </summary>
        public async Task PopulateContract(bool reload)
        {
            if (reload || !Contracts.Any())
            {
                TaskCancel taskToken = new TaskCancel();
                // The previous run is cancelled before this run's token is installed, so only the
                // latest call for this list may assign Contracts.
                _populateContractToken?.Cancel();
                _populateContractToken = taskToken;

                IContractService contractService = Mvx.IoCProvider.Resolve<IContractService>();
                ContractFilter contractFilter = new ContractFilter { RegionId = SelectedRegion?._id, FilterOutNotPreferred = true };


                if (taskToken.Cancelled)
                {
                    return;
                }

                List<Contract> contracts = await contractService.GetContracts(contractFilter);
                contracts.Insert(0, new Contract { _id = 0, Name = "All contracts" });

                if (taskToken.Cancelled)
                {
                    return;
                }

                Contracts = contracts.ToArray();

                if (taskToken.Cancelled)
                {
                    return;
                }
            }

            // A selected contract that is missing from the new list goes through
            // ContractSelected(null), not just a null assignment, so asset types, assets and
            // activity categories are also reloaded for the cleared contract.
            if (SelectedContract != null && Contracts?.ToList().ConvertAll(contract => contract._id).Contains(SelectedContract._id) == false)
            {
                await ContractSelected(null);
            }
        }
        /// <summary>
        /// Asset types are awaited before assets start, so PopulateAsset sees SelectedAssetType
        /// after it has been checked against the new asset type list. Assets are then started
        /// without awaiting, and activity categories are awaited.
        /// </summary>
        public async Task ContractSelected(Contract contract)
        {
            bool contractChanged = contract?._id != SelectedContract?._id;

            // The "All contracts" entry (id 0) is stored as null.
            SelectedContract = contract?._id == 0 ? null : contract;

            if (contractChanged)
            {
                await PopulateAssetType(true);
                TaskExtensions.DoNotAwait(PopulateAsset(true));
                await PopulateActivityCategory(true);
            }
        }

        /// <summary>
        /// Follows the same load, token and selection-check pattern as PopulateContract, filtered
        /// by the selected contract id, and adds the duplicate-name handling used for regions.
        /// </summary>
        public async Task PopulateAssetType(bool reload)
        {
            if (reload || !AssetTypes.Any())
            {
                TaskCancel taskToken = new TaskCancel();
                _populateAssetTypeToken?.Cancel();
                _populateAssetTypeToken = taskToken;

                if (taskToken.Cancelled)
                {
                    return;
                }

                List<AssetTypeWithCompanyName> assetTypes = await Mvx.IoCProvider.Resolve<IAssetTypeWithCompanyNameService>().GetAssetTypes(SelectedContract?._id);

                if (taskToken.Cancelled)
                {
                    return;
                }

                // Inserted before grouping, so "All asset types" has its company name handled like
                // any unique name.
                assetTypes.Insert(0, new AssetTypeWithCompanyName { _id = 0, Name = "All asset types" });

                //Get groups with only one item in for identifying the unique names
                IEnumerable<IEnumerable<AssetTypeWithCompanyName>> uniqueAssetTypes = assetTypes.GroupBy(assetType => assetType.Name).Where(group => group.Count() <= 1);

                //Blank out the company names for unique names since the company is only needed to tell duplicates apart
                foreach (IEnumerable<AssetTypeWithCompanyName> assetTypeGroup in uniqueAssetTypes)
                {
                    assetTypeGroup.ElementAt(0).CompanyName = null;
                }

                if (taskToken.Cancelled)
                {
                    return;
                }

                AssetTypes = assetTypes.ToArray();

                if (taskToken.Cancelled)
                {
                    return;
                }
            }

            // Unlike a missing contract, a missing asset type is only set to null here; this
            // method does not reload the assets.
            if (SelectedAssetType != null && AssetTypes?.ToList().ConvertAll(at => at._id).Contains(SelectedAssetType._id) == false)
            {
                SelectedAssetType = null;
            }
        }

        /// <summary>
        /// Runs two queries. The first gets the ids of contracts whose Status equals the Active
        /// value. The second gets the contract settings that have one of the five listed names and
        /// belong to one of those contracts. If there are no active contracts, the result is empty
        /// because Contains matches nothing.
        /// </summary>
        private async Task<List<ContractSetting>> GetContractSettings()
        {
            List<string> contactSettingNames = new List<string>()
                {
                    "ShowHazard",
                    "ShowDefect",
                    "ShowProvisional",
                    "ShowProgrammed",
                    "ShowETS"
                };


            List<Contract> contracts = await _contractService.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);
            List<int> contractIDs = contracts.ConvertAll(c => c._id);

            List<ContractSetting> contractSettings = await _contractSettingRepository.WhereAsync(s => contactSettingNames.Contains(s.Name) && contractIDs.Contains(s.ContractID));
            return contractSettings;
        }
        /// <summary>
        /// Any concrete job type (id other than -1) that is not Provisional clears StatusApproved.
        /// "All Activity Types", provisional types and a null argument keep the flag, since ?? maps
        /// null to -1.
        /// </summary>
        public void JobTypeSelected(JobTypeSubFilter jobType)
        {
            SelectedJobType = jobType;

            if ((SelectedJobType?.DisplayedJobTypeID ?? -1) != -1 && SelectedJobType.ActivityType != DatabaseValue.ActivityType.Provisional)
            {
                StatusApproved = false;
            }
        }
        /// <summary>
        /// Builds the list as "All Activity Types" (-1), then the caller's filters in their given
        /// order, then "Capital Works" (0). With no caller filters, only the two fixed entries
        /// remain and ProvisionalVisible stays false.
        /// </summary>
        public async Task PopulateJobTypes()
        {
            List<JobTypeSubFilter> jobTypes = new List<JobTypeSubFilter>();
            ProvisionalVisible = false;
            ITerminologyService terminology = Mvx.IoCProvider.Resolve<ITerminologyService>();

            jobTypes.Add(new JobTypeSubFilter { DisplayedJobTypeID = -1, Name = "All Activity Types" });

            if (_jobTypeFilters != null)
            {
                // True when any supplied filter is Provisional or PreApproved. ShowApprovedFilter
                // depends on this flag.
                ProvisionalVisible = _jobTypeFilters.Any(jt => jt.ActivityType == DatabaseValue.ActivityType.Provisional || jt.ActivityType == DatabaseValue.ActivityType.PreApproved);

                jobTypes.AddRange(_jobTypeFilters);
            }

            jobTypes.Add(new JobTypeSubFilter { DisplayedJobTypeID = 0, Name = "Capital Works" });

            JobTypes = jobTypes.ToArray();
        }

        /// <summary>
        /// Only the asset list depends on the asset type, so only that list is reloaded, and
        /// without awaiting.
        /// </summary>
        public void AssetTypeSelected(AssetTypeWithCompanyName assetType)
        {
            bool assetTypeChanged = assetType?._id != SelectedAssetType?._id;

            SelectedAssetType = assetType?._id == 0 ? null : assetType;

            if (assetTypeChanged)
            {
                TaskExtensions.DoNotAwait(PopulateAsset(true));
            }
        }

        /// <summary>
        /// Apart from the asset type, the query filters by region and contract when they are
        /// selected, and passes the ArchivedAssetData flag to the service.
        /// </summary>
        public async Task PopulateAsset(bool reload)
        {
            // With no concrete asset type the list is cleared to null, and the chosen asset with
            // it. Later reads use Assets?. or IsNullOrEmpty because of this.
            if (SelectedAssetType == null || SelectedAssetType._id == 0)
            {
                Assets = null;
                SelectedAsset = null;
                return;
            }

            // Assets may be null here, so IsNullOrEmpty is used instead of Any. The
            // ArchivedAssetData setter depends on this to force a fresh fetch.
            if (reload || Assets.IsNullOrEmpty())
            {
                // The old token is cancelled before the new one is created. The effect is the same
                // as the order used in the other Populate methods.
                _populateAssetToken?.Cancel();

                TaskCancel taskToken = new TaskCancel();
                _populateAssetToken = taskToken;

                // While true, AssetEnabled and ScanBarcodeEnabled read false. The flag is set back
                // to false once the new list has been assigned.
                AssetsLoading = true;

                IAssetService assetService = Mvx.IoCProvider.Resolve<IAssetService>();
                // The ids read from the "Preferred Assets" setting, with default "0", are passed
                // to the filter as NotAssetIds.
                List<int> notAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");

                AssetFilter assetFilter = new AssetFilter
                {
                    RegionId = SelectedRegion?._id,
                    ContractIds = SelectedContract != null ? new List<int>() { SelectedContract._id } : null,
                    AssetTypeIds = SelectedAssetType != null ? new List<int>() { SelectedAssetType._id } : null,
                    NotAssetIds = notAssetIds
                };

                if (taskToken.Cancelled)
                {
                    return;
                }

                List<AssetCore> assets = await assetService.GetAssetCores(assetFilter, ArchivedAssetData);

                if (taskToken.Cancelled)
                {
                    return;
                }

                assets.Insert(0, new AssetCore { _id = 0, Name = "All assets" });

                if (taskToken.Cancelled)
                {
                    return;
                }

                // The suffix is appended to the freshly fetched objects before they are published
                // through Assets.
                if(ArchivedAssetData)
                {
                    //Mark assets whose contract asset status is archived in their names.
                    assets.Where(a => a.ContractAssetStatus == 2).ToList().ForEach(a => a.Name = a.Name + " (Archived)");
                }

                Assets = assets.ToArray();
                AssetsLoading = false;

                if (taskToken.Cancelled)
                {
                    return;
                }
            }

            // As in the other Populate methods, a selection that is no longer in the list is
            // dropped.
            if(SelectedAsset != null && Assets?.ToList().ConvertAll(asset => asset._id).Contains(SelectedAsset._id) == false)
            {
                SelectedAsset = null;
            }
        }

        /// <summary>
        /// Used by both the asset dropdown and the barcode scan. The "All assets" entry (id 0)
        /// becomes null.
        /// </summary>
        public void AssetSelected(AssetCore asset)
        {
            SelectedAsset = asset?._id == 0 ? null : asset;
        }

        /// <summary>
        /// Filters by the selected contract's SpecificationID, so with no contract selected the
        /// filter's SpecificationId is null.
        /// </summary>
        public async Task PopulateActivityCategory(bool reload)
        {
            if (reload || !ActivityCategories.Any())
            {
                TaskCancel taskToken = new TaskCancel();
                _populateActivityCategoryToken?.Cancel();
                _populateActivityCategoryToken = taskToken;

                IActivityCategoryService activityCategoryService = Mvx.IoCProvider.Resolve<IActivityCategoryService>();
                ActivityCategoryFilter activityCategoryFilter = new ActivityCategoryFilter { SpecificationId = SelectedContract?.SpecificationID };

                if (taskToken.Cancelled)
                {
                    return;
                }

                List<ActivityCategory> activityCategories = await activityCategoryService.GetActivityCategories(activityCategoryFilter);
                activityCategories.Insert(0, new ActivityCategory { _id = 0, Name = "All activity categories" });

                if (taskToken.Cancelled)
                {
                    return;
                }

                ActivityCategories = activityCategories.ToArray();

                if (taskToken.Cancelled)
                {
                    return;
                }
            }

            if (SelectedActivityCategory != null && ActivityCategories?.ToList().ConvertAll(rw => rw._id).Contains(SelectedActivityCategory._id) == false)
            {
                SelectedActivityCategory = null;
            }
        }
        /// <summary>
        /// There is no changed-check here: activities and interventions reload on every selection.
        /// Activities are awaited first so that the intervention filter uses the activity selection
        /// after it has been checked against the new activity list.
        /// </summary>
        public async Task ActivityCategorySelected(ActivityCategory activityCategory)
        {
            SelectedActivityCategory = activityCategory?._id == 0 ? null : activityCategory;

            await PopulateActivity(true);
            await PopulateIntervention(true);
        }

        /// <summary>
        /// No cancellation token is used in this method; both of its callers await it.
        /// </summary>
        public async Task PopulateActivity(bool reload)
        {
            if (reload || !Activities.Any())
            {
                IActivityService activityService = Mvx.IoCProvider.Resolve<IActivityService>();
                // Filtered by both the category and the contract's specification, either of which
                // may be null.
                ActivityFilter activityFilter = new ActivityFilter{ ActivityCategoryId = SelectedActivityCategory?._id, SpecificationId = SelectedContract?.SpecificationID };

                List<Activity> activities = await activityService.GetActivities(activityFilter);
                activities.Insert(0, new Activity { _id = 0, Name = "All activities" });

                Activities = activities.ToArray();
            }

            if (SelectedActivity != null && Activities?.ToList().ConvertAll(rw => rw._id).Contains(SelectedActivity._id) == false)
            {
                SelectedActivity = null;
            }
        }

        /// <summary>
        /// Only interventions depend on the activity, so only they are reloaded.
        /// </summary>
        public async Task ActivitySelected(Activity activity)
        {
            SelectedActivity = activity?._id == 0 ? null : activity;

            await PopulateIntervention(true);
        }

        /// <summary>
        /// The filter combines the specification, category and activity selections, each of which
        /// is null when unset.
        /// </summary>
        public async Task PopulateIntervention(bool reload)
        {
            if (reload || !Interventions.Any())
            {
                IInterventionService interventionService = Mvx.IoCProvider.Resolve<IInterventionService>();
                InterventionFilter interventionFilter = new InterventionFilter
                {
                    SpecificationId = SelectedContract?.SpecificationID,
                    ActivityCategoryId = SelectedActivityCategory?._id,
                    ActivityId = SelectedActivity?._id
                };

                List<Intervention> interventions = await interventionService.GetInterventions(interventionFilter);
                interventions.Insert(0, new Intervention { _id = 0, Name = "All interventions" });

                Interventions = interventions.ToArray();
            }

            if (SelectedIntervention != null && Interventions?.ToList().ConvertAll(asset => asset._id).Contains(SelectedIntervention._id) == false)
            {
                SelectedIntervention = null;
            }
        }

        public void InterventionSelected(Intervention intervention)
        {
            SelectedIntervention = intervention?._id == 0 ? null : intervention;
        }

        /// <summary>
        /// "All users" is appended at the end rather than inserted first. It carries a SystemUser
        /// with id 0, which CompanyOrUserSelected maps to null.
        /// </summary>
        public async Task PopulateCompanyOrUser(bool reload)
        {
            if (reload || !CompaniesOrUsers.Any())
            {
                ICompanyOrSystemUserService companyOrUserService = Mvx.IoCProvider.Resolve<ICompanyOrSystemUserService>();
                CompanyOrSystemUserFilter companyOrUserFilter = new CompanyOrSystemUserFilter
                                                                {
                                                                    HasAdministrator = true,
                                                                    ShowMyCompany = true,
                                                                    ShowSelfIfNotShowInList = true
                                                                };

                List<CompanyOrSystemUser> companiesOrUsers = (await companyOrUserService.GetCompaniesOrUsers(companyOrUserFilter));

                companiesOrUsers.Add(new CompanyOrSystemUser { SystemUser = new SystemUser { _id = 0, Name = "All users" } });
                CompaniesOrUsers = companiesOrUsers.ToArray();

                // Preselection order: a RoleID selects the entry whose user id equals that value.
                // Otherwise, a user id from the argument is used, or the current user when both
                // lock fields hold the same id. Otherwise, a company from the argument is used. If
                // none of these applies, the selection is left unchanged.
                if (CompaniesOrUsers.Any())
                {
                    if (_roleId != null)
                    {
                        SelectUserOrCompany(null, _roleId, 0);
                    }
                    else if (_parameter.SystemUserId != null || (_jobAssignToUserIdLocked != null && _capitalWorkAssignToUserIdLocked == _jobAssignToUserIdLocked))
                    {
                        SelectUserOrCompany(null, _parameter.SystemUserId ?? _jobAssignToUserIdLocked);
                    }
                    else if (_parameter.CompanyId != null)
                    {
                        SelectUserOrCompany(_parameter.CompanyId, null);
                    }

                }
            }
        }

        /// <summary>
        /// FindIndex returns -1 when nothing matches, and Math.Max turns that into 0. With entries
        /// [company 3, user 5, All users], userId 9 gives -1, then 0, so company 3 is selected.
        /// defaultIndex is used only when both ids are null.
        /// </summary>
        private void SelectUserOrCompany(int? companyId, int? userId, int defaultIndex = 0)
        {
            int index = defaultIndex;

            //Do by company first then by user to prefer a selected company.
            if (companyId != null)
            {
                index = Math.Max(0, CompaniesOrUsers.ToList().FindIndex(companyOrUser => companyOrUser.Company?._id == companyId));
            }
            else if (userId != null)
            {
                index = Math.Max(0, CompaniesOrUsers.ToList().FindIndex(companyOrUser => companyOrUser.SystemUser?._id == userId));
            }

            SelectedCompanyOrUser = CompaniesOrUsers[index];
        }

        /// <summary>
        /// Compares the SystemUser id, so the "All users" entry becomes null. An entry whose
        /// SystemUser is null compares as not equal to 0 and is kept.
        /// </summary>
        public void CompanyOrUserSelected(CompanyOrSystemUser companyOrUser)
        {
            SelectedCompanyOrUser = companyOrUser?.SystemUser?._id == 0 ? null : companyOrUser;
        }

        /// <summary>
        /// Cancelling the prompt clears the date instead of keeping the old one. The time part is
        /// dropped, so the range starts at midnight of the chosen day.
        /// </summary>
        public async Task DateFromCommandAction()
        {
            var datePromptConfig = await _userDialogService.DatePromptAsync("Date from", DateCreatedFrom?.Date);
            DateCreatedFrom = datePromptConfig.Ok ? datePromptConfig.SelectedDate.Date : (DateTime?)null;
        }
        public async Task DateToCommandAction()
        {
            var datePromptConfig = await _userDialogService.DatePromptAsync("Date to", DateCreatedTo?.Date);
            // Stores the last millisecond of the chosen day: a day D gives D 00:00:00.000 plus one
            // day minus 1 ms, which is D 23:59:59.999. Anything created during D therefore falls
            // inside the range.
            DateCreatedTo = datePromptConfig.Ok ? datePromptConfig.SelectedDate.Date.AddDays(1).AddMilliseconds(-1) : (DateTime?)null;
        }

        /// <summary>
        /// Requires an asset type other than "All", no asset load in progress, and the barcode
        /// setting switched on.
        /// </summary>
        public bool ScanBarcodeEnabled => AssetEnabled && _scanAssetEnabled;

        /// <summary>
        /// Each read creates a new command object, as the other command properties below do.
        /// </summary>
        public ICommand ScanAssetBarcodeCommand => new MvxAsyncCommand(ScanAssetBarcode);
        /// <summary>
        /// Searches by barcode within the selected asset type, and within the contract if one is
        /// selected, passing ArchivedAssetData to the service; the region is not part of this
        /// filter. A blank scan result, or an asset type that is null or has id 0 or below, does
        /// nothing.
        /// </summary>
        public async Task ScanAssetBarcode()
        {
            string barcode = await _barcodeScannerService.ScanBarcode();
            if (!string.IsNullOrWhiteSpace(barcode) && SelectedAssetType is { _id: > 0 } assetType)
            {
                IAssetService assetService = Mvx.IoCProvider.Resolve<IAssetService>();

                AssetFilter assetFilter = new AssetFilter
                {
                    Barcode = barcode,
                    AssetTypeIds = new() { SelectedAssetType._id },
                    ContractIds = SelectedContract != null ? new List<int>() { SelectedContract._id } : null
                };

                List<AssetCore> assets = await assetService.GetAssetCores(assetFilter, ArchivedAssetData);
                if (!assets.IsNullOrEmpty())
                {
                    if (WaitUntilTopmost != null)
                    {
                        await WaitUntilTopmost();
                    }

                    // A single match is selected directly. Several matches open an action sheet
                    // whose options each select their own asset. No match leaves the selection
                    // unchanged.
                    if (assets.Count == 1)
                    {
                        AssetSelected(assets[0]);
                    }
                    else
                    {
                        var options = new List<ActionSheetOption>();
                        foreach (var foundAsset in assets)
                        {
                            // The label comes from the asset's ToString. Each lambda captures its
                            // own loop variable, so every option selects the asset it was built
                            // for.
                            options.Add(new($"{foundAsset}", action: () => AssetSelected(foundAsset)));
                        }

                        _userDialogService.ActionSheet(
                            new ActionSheetConfig
                            {
                                Title = "Found multiple assets for that barcode.  Pick one:",
                                Options = options
                            }
                        );
                    }
                }
            }
        }

        public int? JobId { get { return _jobId; } set { SetProperty(ref _jobId, value); } }

        /// <summary>
        /// JobIDTitle and SearchingJobs are computed from SearchMode, so they are raised whenever
        /// it is assigned.
        /// </summary>
        public JobSearchMode SearchMode { 
            
            get => _searchMode;

            set 
            { 
                SetProperty(ref _searchMode, value);
                RaisePropertyChanged(() => JobIDTitle);
                RaisePropertyChanged(() => SearchingJobs);
            }
        }

        /// <summary>
        /// True for the two modes that include jobs; false for both capital-work-only modes.
        /// </summary>
        public bool SearchingJobs => SearchMode == JobSearchMode.JobsAndCapitalWorks || SearchMode == JobSearchMode.JobsOnly;

        public string JobIDTitle
        {
            get
            {
                switch(SearchMode)
                {
                    case JobSearchMode.JobsAndCapitalWorks: return "Job or Capital Work ID";
                    case JobSearchMode.JobsOnly: return "Job ID";
                    case JobSearchMode.CapitalWorksOnly: return "Capital Work ID";
                    case JobSearchMode.CapitalWorkTasksOnly: return "Capital Work or Capital Work Task ID";
                    default: return "Job or Capital Work ID";
                }
            }
        }

        //Id Field - Binding can't handle nullable types so actual ID value is concealed by this string value.
        public string JobIDString { get { return _jobId?.ToString(); } set { if (int.TryParse(value, out int i)) { SetProperty(ref _jobId, i); } else { SetProperty(ref _jobId, null); } } }

        //Hard Filters Mulitvalue Filters
        public bool StatusOpen { get { return _statusOpen; } set { SetProperty(ref _statusOpen, value); } }
        public bool StatusApproved { get { return _statusApproved; } set { SetProperty(ref _statusApproved, value); } }
        public bool StatusCompleted { get { return _statusCompleted; } set { SetProperty(ref _statusCompleted, value); } }
        public bool StatusNoAction { get { return _statusNoAction; } set { SetProperty(ref _statusNoAction, value); } }

        //Single select dropdowns

        public RegionWithCompanyName[] Regions { get { return _regions; } set { SetProperty(ref _regions, value); } }
        public RegionWithCompanyName SelectedRegion { get { return _selectedRegion; } set { SetProperty(ref _selectedRegion, value); } }
        /// <summary>
        /// ContractDetailsTitle is derived from this value, so it is raised together with the
        /// title.
        /// </summary>
        public string ContractTitle { 
            get { return _contractTitle; } 
            set 
            { 
                SetProperty(ref _contractTitle, value); 
                RaisePropertyChanged(() => ContractDetailsTitle); 
            } 
        }

        public string ContractDetailsTitle => ContractTitle + " Details";
        public Contract[] Contracts { get { return _contracts; } set { SetProperty(ref _contracts, value); } }
        /// <summary>
        /// The enabled flags for category, activity and intervention all read SelectedContract, so
        /// they are refreshed on every assignment.
        /// </summary>
        public Contract SelectedContract { 
            get => _selectedContract; 
            set 
            {
                SetProperty(ref _selectedContract, value);
                RaisePropertyChanged(() => ActivityCategoryEnabled);
                RaisePropertyChanged(() => ActivityEnabled);
                RaisePropertyChanged(() => InterventionEnabled);
            }
        }
        public AssetTypeWithCompanyName[] AssetTypes { get { return _assetTypes; } set { SetProperty(ref _assetTypes, value); } }
        public AssetTypeWithCompanyName SelectedAssetType 
        { 
            get => _selectedAssetType; 
            set 
            { 
                SetProperty(ref _selectedAssetType, value);
                RaisePropertyChanged(() => AssetEnabled);
                RaisePropertyChanged(() => ScanBarcodeEnabled);
            } 
        }
        /// <summary>
        /// Can be null after PopulateAsset or ArchivedAssetData clears it.
        /// </summary>
        public AssetCore[] Assets { get { return _assets; } set { SetProperty(ref _assets, value); } }
        public AssetCore SelectedAsset { get { return _selectedAsset; } set { SetProperty(ref _selectedAsset, value); } }
        
        /// <summary>
        /// Private, and set without SetProperty, so it raises only the two derived flags and not
        /// its own name.
        /// </summary>
        private bool AssetsLoading 
        { 
            get => _assetsLoading;
            set 
            {
                _assetsLoading = value;
                RaisePropertyChanged(() => AssetEnabled);
                RaisePropertyChanged(() => ScanBarcodeEnabled);
            } 
        }

        /// <summary>
        /// False while assets are loading, when no asset type is selected, or when the asset type
        /// is the "All asset types" id 0.
        /// </summary>
        public bool AssetEnabled => !AssetsLoading && SelectedAssetType != null && SelectedAssetType._id != 0;

        /// <summary>
        /// Switching the flag discards the asset list and the asset selection, so the next
        /// PopulateAsset fetches again with the new flag.
        /// </summary>
        public bool ArchivedAssetData 
        { 
            get => _archivedAssetData; 
            set 
            {
                SetProperty(ref _archivedAssetData, value);
                SelectedAsset = null;
                Assets = null;
            } 
        }

        public ActivityCategory[] ActivityCategories { get { return _activityCategories; } set { SetProperty(ref _activityCategories, value); } }
        public ActivityCategory SelectedActivityCategory { get { return _selectedActivityCategory; } set { SetProperty(ref _selectedActivityCategory, value); } }
        public bool ActivityCategoryEnabled => SelectedContract != null;
        public Activity[] Activities { get { return _activities; } set { SetProperty(ref _activities, value); } }
        public Activity SelectedActivity 
        { 
            get => _selectedActivity;
            set 
            {
                SetProperty(ref _selectedActivity, value);
                RaisePropertyChanged(() => InterventionEnabled);
            }
        }
        public bool ActivityEnabled => SelectedContract != null;
        public JobTypeSubFilter SelectedJobType
        {
            get => _selectedJobTypeType;
            set
            {
                SetProperty(ref _selectedJobTypeType, value);
                RaisePropertyChanged(() => OpenFilterText);
                RaisePropertyChanged(() => ShowApprovedFilter);
            }
        }

        public JobTypeSubFilter[] JobTypes
        {
            get => _jobTypes;
            set => SetProperty(ref _jobTypes, value);
        }
        public Intervention[] Interventions { get { return _interventions; } set { SetProperty(ref _interventions, value); } }
        public Intervention SelectedIntervention { get { return _selectedIntervention; } set { SetProperty(ref _selectedIntervention, value); } }
        /// <summary>
        /// Interventions require both a contract and an activity to be selected.
        /// </summary>
        public bool InterventionEnabled => SelectedContract != null && SelectedActivity != null;
        /// <summary>
        /// Assigning the list also refreshes SystemUserDisabled, which depends on its length.
        /// </summary>
        public CompanyOrSystemUser[] CompaniesOrUsers 
        { 
            get => _companiesOrUsers; 
            set 
            {
                SetProperty(ref _companiesOrUsers, value);
                RaisePropertyChanged(() => SystemUserDisabled);
            }
        }
        public CompanyOrSystemUser SelectedCompanyOrUser { get { return _selectedCompanyOrUser; } set { SetProperty(ref _selectedCompanyOrUser, value); } }

        //DateTime

        private DateTime? DateCreatedFrom { get { return _dateFrom; } set { SetProperty(ref _dateFrom, value); RaisePropertyChanged(() => DisplayDateFrom); } }
        /// <summary>
        /// Shows "ALL DATES" when no start date is set, and otherwise formats the date with
        /// CompanySettings.DateFormat.
        /// </summary>
        public string DisplayDateFrom { get { return _dateFrom?.ToString(CompanySettings.DateFormat) ?? "ALL DATES"; } }
        private DateTime? DateCreatedTo { get { return _dateTo; } set { SetProperty(ref _dateTo, value); RaisePropertyChanged(() => DisplayDateTo); } }
        public string DisplayDateTo { get { return _dateTo?.ToString(CompanySettings.DateFormat) ?? "ALL DATES"; } }
        /// <summary>
        /// ShowApprovedFilter reads this flag, so it is raised on every assignment.
        /// </summary>
        public bool ProvisionalVisible 
        { 
            get => _provisionalVisible; 
            set 
            {
                SetProperty(ref _provisionalVisible, value);
                RaisePropertyChanged(() => ShowApprovedFilter);
            }
        }

        public int? OnlyAllowedContractID
        { 
            get => _onlyAllowedContractID; 
            set 
            {
                SetProperty(ref _onlyAllowedContractID, value);
                RaisePropertyChanged(() => ContractDisabled);
            }
        }

        public bool AssignedToUserAllowed 
        { 
            get => _assignedToUserAllowed; 
            set 
            {
                SetProperty(ref _assignedToUserAllowed, value);
                RaisePropertyChanged(() => SystemUserDisabled);
            }
        }

        /// <summary>
        /// Disabled when the list holds at most one entry (only "All users") or when assignment is
        /// locked. A null list compares as false, which leaves it enabled unless assignment is
        /// locked.
        /// </summary>
        public bool SystemUserDisabled => CompaniesOrUsers?.Length <= 1 || !AssignedToUserAllowed;

        public bool ContractDisabled => OnlyAllowedContractID != null;

        /// <summary>
        /// A Provisional type gives "Submitted". A concrete type, including Capital Works with id
        /// 0, or a search mode without jobs gives "Open". All types while searching jobs gives
        /// "Open / Submitted".
        /// </summary>
        public string OpenFilterText
        {
            get
            {
                if (SelectedJobType?.ActivityType == DatabaseValue.ActivityType.Provisional) return "Submitted";
                else return ((SelectedJobType?.DisplayedJobTypeID ?? -1) != -1) || !SearchingJobs ? "Open" : "Open / Submitted";
            }
        }

        /// <summary>
        /// Since ?: binds more loosely than ||, this reads (all types || Provisional ||
        /// PreApproved) ? ProvisionalVisible : false. Example: a Provisional type with
        /// ProvisionalVisible true shows the filter, while any other concrete type hides it.
        /// </summary>
        public bool ShowApprovedFilter => (SelectedJobType?.DisplayedJobTypeID ?? -1) == -1 || (SelectedJobType?.ActivityType == DatabaseValue.ActivityType.Provisional || SelectedJobType?.ActivityType == DatabaseValue.ActivityType.PreApproved) ? ProvisionalVisible : false;
        /// <summary>
        /// These delegates pass reload false, so each list is fetched only while it is still empty;
        /// the Selected handlers pass true to force a refresh.
        /// </summary>
        public Func<Task> PopulateRegionFunction => async () => { await PopulateRegion(); };
        public Func<Task> PopulateContractFunction => async () => { await PopulateContract(false); };
        public Func<Task> PopulateAssetTypeFunction => async () => { await PopulateAssetType(false); };
        public Func<Task> PopulateJobTypesFunction => async () => { await PopulateJobTypes(); };
        public Func<Task> PopulateAssetFunction => async () => { await PopulateAsset(false); };
        public Func<Task> PopulateActivityCategoryFunction => async () => { await PopulateActivityCategory(false); };
        public Func<Task> PopulateActivityFunction => async () => { await PopulateActivity(false); };
        public Func<Task> PopulateInterventionFunction => async () => { await PopulateIntervention(false); };
        public Func<Task> PopulateCompanyOrUserFunction => async () => { await PopulateCompanyOrUser(false); };
        
        /// <summary>
        /// SearchCommand closes through the synchronous SearchCommandAction, and the status toggles
        /// flip their flags directly.
        /// </summary>
        public ICommand SearchCommand => new MvxCommand(SearchCommandAction);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand StatusOpenToggleCommand => new MvxCommand(() => StatusOpen = !StatusOpen);
        public ICommand StatusApprovedToggleCommand => new MvxCommand(() => StatusApproved = !StatusApproved);
        public ICommand StatusCompletedToggleCommand => new MvxCommand(() => StatusCompleted = !StatusCompleted);
        public ICommand StatusNoActionToggleCommand => new MvxCommand(() => StatusNoAction = !StatusNoAction);
        public ICommand ContractSelectedCommand => new MvxAsyncCommand<Contract>(ContractSelected);
        public ICommand JobTypeSelectedCommand => new MvxCommand<JobTypeSubFilter>(JobTypeSelected);
        public ICommand ActivityCategorySelectedCommand => new MvxAsyncCommand<ActivityCategory>(ActivityCategorySelected);
        public ICommand ActivitySelectedCommand => new MvxAsyncCommand<Activity>(ActivitySelected);

        public ICommand RegionSelectedCommand => new MvxCommand<RegionWithCompanyName>(RegionSelected);
        public ICommand AssetTypeSelectedCommand => new MvxCommand<AssetTypeWithCompanyName>(AssetTypeSelected);
        public ICommand AssetSelectedCommand => new MvxCommand<AssetCore>(AssetSelected);
        public ICommand InterventionSelectedCommand => new MvxCommand<Intervention>(InterventionSelected);
        public ICommand CompanyOrUserSelectedCommand => new MvxCommand<CompanyOrSystemUser>(CompanyOrUserSelected);
        public ICommand DateFromCommand => new MvxAsyncCommand(DateFromCommandAction);
        public ICommand DateToCommand => new MvxAsyncCommand(DateToCommandAction);
        public ICommand ArchivedAssetDataToggleCommand => new MvxCommand(() => ArchivedAssetData = !ArchivedAssetData);
    }
}
