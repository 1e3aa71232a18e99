/*
 * Holds the bindable state for confirming a job (assignment, scheduling, made-safe and linked
 * child job, child job completion) and for the contract card that picks a region and a contract.
 * Most properties wrap a backing field through SetProperty and then raise the computed properties
 * that depend on them, so the view refreshes derived text and flags. A saved job's card is loaded
 * by LoadContractCardFromJob, then LoadContractCardFromContractId, then
 * UpdateContractDependencies. User picking runs PopulateRegion, then RegionSelected, then
 * PopulateContract, then ContractSelected. RegionLoading and ContractLoading are set around these
 * async lookups so the view can show progress.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.ViewModels;

public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
{
    public bool AssignedUserAutomaticallySet
    {
        get => _assignedUserAutomaticallySet;
        set => SetProperty(ref _assignedUserAutomaticallySet, value);
    }
    /// <summary>
    /// Setting this also notifies CanEditScheduling, which reads SchedulingAllowed.
    /// </summary>
    public bool SchedulingAllowed
    {
        get => _schedulingAllowed;
        set
        {
            SetProperty(ref _schedulingAllowed, value);
            RaisePropertyChanged(() => CanEditScheduling);
        }
    }
    public bool AssignUserEnabled
    {
        get => _assignUserEnabled;
        set => SetProperty(ref _assignUserEnabled, value);
    }
    /// <summary>
    /// AssignUserEnabled is true only while users are not loading and a change of assignment is
    /// requested; the UserLoading setter applies the same rule from the other side.
    /// </summary>
    public bool ChangeAssignment
    {
        get => _changeAssignment;
        set
        {
            SetProperty(ref _changeAssignment, value);

            AssignUserEnabled = !UserLoading && value;
            // Turning assignment change off clears a displayed validation error, but only when
            // that error belongs to the assigned user field, so errors on other fields stay
            // visible.
            if (!value && InvalidDisplayed && InvalidField == Field.AssignedUser)
            {
                InvalidDisplayed = false;
                InvalidField = null;
                InvalidMessage = null;
            }
        }
    }
    public bool SchedulingJob
    {
        get => _schedulingJob;
        set
        {
            // The breadcrumb is recorded on every set, even when the value does not change.
            _crashReportingService.RecordAction($"EditJobViewModel - SchedulingJob", $"EditJobViewModel");
            SetProperty(ref _schedulingJob, value);
            RaisePropertyChanged(() => ShowScheduledDates);
        }
    }
    /// <summary>
    /// False when the job is completed, when the confirm mode is NoAction or Complete, or when
    /// scheduling is not allowed.
    /// </summary>
    public bool CanEditScheduling => !Completed && _confirmMode != SaveMode.NoAction && _confirmMode != SaveMode.Complete && SchedulingAllowed;
    public bool ShowScheduledDates => _confirmMode != SaveMode.NoAction && _confirmMode != SaveMode.Complete && SchedulingJob;
    public int? ScheduledUserID
    {
        get => _scheduledUserID;
        set => SetProperty(ref _scheduledUserID, value);
    }
    public DateTime? ScheduledFrom
    {
        get => _scheduledFrom;
        set
        {
            SetProperty(ref _scheduledFrom, value);
            RaisePropertyChanged(() => ScheduledFromString);
        }
    }
    /// <summary>
    /// Null when no start date is set; otherwise the date is formatted with the shared long
    /// date-only format.
    /// </summary>
    public string ScheduledFromString => ScheduledFrom?.ToString(Constants.LongDateOnlyFormat);
    public DateTime? ScheduledTo
    {
        get => _scheduledTo;
        set
        {
            SetProperty(ref _scheduledTo, value);
            RaisePropertyChanged(() => ScheduledToString);
        }
    }
    public string ScheduledToString => ScheduledTo?.ToString(Constants.LongDateOnlyFormat);

    public string LinkedJobDescription => $"Create a linked job with the details of this job";
    public string MadeSafeDescription
    {
        get => _madeSafeDescription;
        set => SetProperty(ref _madeSafeDescription, value);
    }
    public bool MadeSafeDisplayed
    {
        get => _madeSafeDisplayed;
        set => SetProperty(ref _madeSafeDisplayed, value);
    }
    public bool MadeSafe
    {
        get => _madeSafe;
        set
        {
            SetProperty(ref _madeSafe, value);
            // When made safe is ticked and the made-safe option is shown and requires a child, a
            // linked job is forced on and its checkbox is locked. SetCreateLinkedJob runs without
            // being awaited. In every other case the checkbox is enabled unless a child job is
            // mandatory. This branch does not call SetCreateLinkedJob, so CreateLinkedJob keeps
            // whatever value it had.
            if (value && _madeSafeDisplayed && _madeSafeRequiresChild)
            {
                CreateLinkedJobEnabled = false;
                SetCreateLinkedJob(true).DoNotAwait();
            }
            else
            {
                CreateLinkedJobEnabled = !_mustCreateChildJob;
            }
        }
    }

    public bool ShowCreateLinkedJob
    {
        get => _showCreateLinkedJob;
        set => SetProperty(ref _showCreateLinkedJob, value);
    }
    public bool CreateLinkedJobEnabled
    {
        get => _createLinkedJobEnabled;
        set => SetProperty(ref _createLinkedJobEnabled, value);
    }
    public bool CreateLinkedJob
    {
        get => _createLinkedJob;
        set => SetProperty(ref _createLinkedJob, value);
    }
    public bool CreateLinkedJobOnSave
    {
        get => _createLinkedJobOnSave;
        set => SetProperty(ref _createLinkedJobOnSave, value);
    }
    public bool ChildJobInterventionLoading
    {
        get => _childJobInterventionLoading;
        set
        {
            SetProperty(ref _childJobInterventionLoading, value);
            RaisePropertyChanged(() => ChildJobInterventionLoading);
        }
    }

    public List<InterventionAndActivity> ChildJobInterventions
    {
        get => _childJobInterventions;
        set
        {
            SetProperty(ref _childJobInterventions, value);
            RaisePropertyChanged(() => ChildJobInterventionNames);
        }
    }
    /// <summary>
    /// Copies the list into an array for the picker. ChildJobInterventions must be assigned before
    /// this is read.
    /// </summary>
    public InterventionAndActivity[] ChildJobInterventionNames => _childJobInterventions.ToArray();
    public InterventionAndActivity SelectedChildJobIntervention
    {
        get => _selectedChildJobIntervention;
        set
        {
            SetProperty(ref _selectedChildJobIntervention, value);
            RaisePropertyChanged(() => SelectedChildJobInterventionName);
        }
    }
    /// <summary>
    /// If the intervention code already starts with the activity code, the activity code is left
    /// out so it is not shown twice. For example, with activity "AB", code "AB12" and name "Patch"
    /// this gives "AB12 Patch", while code "X12" gives "AB X12 Patch". With nothing selected the
    /// comparison is not true, so the else branch yields only the two separating spaces.
    /// </summary>
    public string SelectedChildJobInterventionName => _selectedChildJobIntervention?.InterventionCode?.StartsWith(_selectedChildJobIntervention?.ActivityCode) == true 
            ? $"{_selectedChildJobIntervention?.InterventionCode} {_selectedChildJobIntervention?.InterventionName}"
            : $"{_selectedChildJobIntervention?.ActivityCode} {_selectedChildJobIntervention?.InterventionCode} {_selectedChildJobIntervention?.InterventionName}";

    public Unit ChildJobSelectedUnit
    {
        get => _childJobSelectedUnit;
        set
        {
            SetProperty(ref _childJobSelectedUnit, value);
            // Unit.Type is a bit set of dimensions, and each input is shown when its bit is
            // present. A type with the Length and Width bits set shows length and width but hides
            // depth.
            ChildJobShowLength = (_childJobSelectedUnit.Type & (int)DatabaseValue.Unit.Length) > 0;
            ChildJobShowWidth = (_childJobSelectedUnit.Type & (int)DatabaseValue.Unit.Width) > 0;
            ChildJobShowDepth = (_childJobSelectedUnit.Type & (int)DatabaseValue.Unit.Depth) > 0;
            RaisePropertyChanged(() => ChildJobSelectedUnitName);
        }
    }
    public string ChildJobSelectedUnitName => _childJobSelectedUnit?.Name;
    public bool ChildJobShouldCalculateQuantity
    {
        get => _childJobShouldCalculateQuantity;
        set => SetProperty(ref _childJobShouldCalculateQuantity, value);
    }

    public bool ChildJobShowLength
    {
        get => _childJobShowLength;
        set => SetProperty(ref _childJobShowLength, value);
    }
    public decimal? ChildJobLength
    {
        get => _childJobLength;
        set => SetProperty(ref _childJobLength, value);
    }
    public bool ChildJobShowWidth
    {
        get => _childJobShowWidth;
        set => SetProperty(ref _childJobShowWidth, value);
    }
    public decimal? ChildJobWidth
    {
        get => _childJobWidth;
        set => SetProperty(ref _childJobWidth, value);
    }
    public bool ChildJobShowDepth
    {
        get => _childJobShowDepth;
        set => SetProperty(ref _childJobShowDepth, value);
    }
    public decimal? ChildJobDepth
    {
        get => _childJobDepth;
        set => SetProperty(ref _childJobDepth, value);
    }
    public decimal? ChildJobQuantity
    {
        get => _childJobQuantity;
        set
        {
            // A new quantity re-evaluates whether saving is enabled and hides any validation
            // message currently displayed.
            SetProperty(ref _childJobQuantity, value);
            SetConfirmSaveEnabled();
            InvalidDisplayed = false;
        }
    }
    public string CannotCompleteChildJobText { get; set; }

    public bool CompleteChildJob
    {
        get => _completeChildJob;
        set
        {
            SetProperty(ref _completeChildJob, value);
            // The open-linked-job caption changes with the completion choice. The rate picker's
            // visibility depends on this flag, so it is notified too.
            if (value)
            {
                OpenChildJobText = $"Open the linked job";
            }
            else
            {
                OpenChildJobText = $"Open the linked job for editing";
            }

            RaisePropertyChanged(() => ShowChildJobCompanyRate);
        }
    }
    public string ChildJobCompanyRateTitle
    {
        get => _childJobCompanyRateTitle;
        set => SetProperty(ref _childJobCompanyRateTitle, value);
    }
    public CompanyRate SelectedChildJobCompanyRate
    {
        get => _selectedChildJobCompanyRate;
        set => SetProperty(ref _selectedChildJobCompanyRate, value);
    }
    public List<CompanyRate> ChildJobCompanyRates
    {
        get => _childJobCompanyRates;
        set => SetProperty(ref _childJobCompanyRates, value);
    }
    public CompanyRate[] ChildJobCompanyRateNames => _childJobCompanyRates.ToArray();
    /// <summary>
    /// The rate picker appears only when completing the child job and there is more than one rate
    /// to choose from. A null rate list compares as false.
    /// </summary>
    public bool ShowChildJobCompanyRate => CompleteChildJob && _childJobCompanyRates?.Count > 1;
    public ChildJobCompletionMode[] ChildJobCompletionModeNames => ChildJobCompletionModes.ToArray();

    public bool OpenChildJob
    {
        get => _openChildJob;
        set => SetProperty(ref _openChildJob, value);
    }
    public string OpenChildJobText
    {
        get => _openChildJobText;
        set => SetProperty(ref _openChildJobText, value);
    }
    public string ChildJobUniqueId { get; set; }
    public ThreadSafeObservableCollection<JobToCompleteViewModel> ChildJobsToComplete
    {
        get => _childJobsToComplete;
        set => SetProperty(ref _childJobsToComplete, value);
    }
    /// <summary>
    /// A null collection counts as having no child jobs to complete.
    /// </summary>
    public bool AnyChildJobsToComplete => ChildJobsToComplete?.Any() == true;
    public string ConfirmResponseTime
    {
        get => _confirmResponseTime;
        set => SetProperty(ref _confirmResponseTime, value);
    }

    public bool UserLoading
    {
        get => _userLoading;
        set
        {
            SetProperty(ref _userLoading, value);

            // Mirrors the ChangeAssignment setter, so the assign picker stays disabled until
            // loading finishes.
            AssignUserEnabled = !value && ChangeAssignment;
        }
    }
    public List<CompanyOrSystemUser> CompaniesAndUsers
    {
        get => _companiesAndUsers;
        set
        {
            SetProperty(ref _companiesAndUsers, value);
            RaisePropertyChanged(() => CompaniesAndUserNames);
        }
    }
    public CompanyOrSystemUser[] CompaniesAndUserNames => _companiesAndUsers.ToArray();
    public CompanyOrSystemUser SelectedAssignedCompanyOrUser
    {
        get => _selectedAssignedUserOrCompany;
        set
        {
            SetProperty(ref _selectedAssignedUserOrCompany, value);
            RaisePropertyChanged(() => SelectedAssignedCompanyOrUserName);
        }
    }
    /// <summary>
    /// Shows the company name when the selection is a company, otherwise the user's first and last
    /// name. With no selection both parts are null and the result is a single space.
    /// </summary>
    public string SelectedAssignedCompanyOrUserName => _selectedAssignedUserOrCompany?.Company != null 
        ?_selectedAssignedUserOrCompany.Company.Name
        :_selectedAssignedUserOrCompany?.SystemUser.Firstname + " " + _selectedAssignedUserOrCompany?.SystemUser.Lastname;

    public event EventHandler ContractChanged;

    private async Task LoadContractCardFromJob()
    {
        // Without a job, the failure is logged as critical and the standard error alert is shown,
        // and no contract lookup is attempted.
        if (Job == null)
        {
            await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to load job {Job?._id}", null);
            ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
            return;
        }

        await LoadContractCardFromContractId(Job.ContractID);
    }

    private async Task LoadContractCardFromContractId(int contractId)
    {
        // Both loading flags are set before the lookups and cleared only at the end of the method.
        RegionLoading = true;
        ContractLoading = true;

        var contracts = await _contractService.WhereAsync(c => c._id == contractId);
        SelectedContract = contracts?.FirstOrDefault();
        // A missing contract shows an alert and stops before any contract-dependent settings are
        // loaded.
        if (SelectedContract == null)
        {
            await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to select contract {contractId} for job {Job?._id ?? 0}", null);
            ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
            return;
        }

        // The priorities setting and the contract dependencies are loaded before the region, so
        // they are in place even if the region lookup fails.
        await DetermineShowInterventionsWithoutPriorities(SelectedContract._id);

        await UpdateContractDependencies();

        var regions = await _regionService.WhereAsync(r => r._id == SelectedContract.RegionID);
        SelectedRegion = regions?.FirstOrDefault();
        // A missing region is only logged. No alert is shown and loading still finishes.
        if (SelectedRegion == null)
        {
            await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to select region {SelectedContract?.RegionID} for job {Job?._id ?? 0}", null);
        }

        RegionLoading = false;
        ContractLoading = false;
    }

    /// <summary>
    /// Public holidays are found in two steps: first the link rows for the contract, then the
    /// holidays whose ids appear in those rows. The link rows are keyed on Job.ContractID, so Job
    /// must already be set.
    /// </summary>
    private async Task UpdateContractDependencies()
    {
        await LoadContractSettings();

        var publicHolidayContracts = await _publicHolidayContractRepository.WhereAsync(phc => phc.ContractID == Job.ContractID);
        var publicHolidayIDs = publicHolidayContracts.ConvertAll(phc => phc.PublicHolidayID);
        var publicHolidays = await _publicHolidayRepository.WhereAsync(phc => publicHolidayIDs.Contains(phc._id));
        PublicHolidays = publicHolidays;

        await DetermineAssetType();
        await DetermineInterCompanyPermissions();
        await DetermineIfAllJobTypesUseSameWorkflowId();
    }

    private bool ValidateContractCard()
    {
        // Checks run in order (region, contract, asset type), and each later check runs only if
        // the earlier ones passed. The message reported is therefore for the first field that
        // fails.
        var validContractCard = ValidateField(SelectedRegion, Field.Region, "Please select a region");
        validContractCard = validContractCard && ValidateField(SelectedContract, Field.Contract, $"Please select a {_termService.GetTerminology(TerminologyKey.Contract)}");

        // A contract with no matching asset type is rejected unless all asset types are in use.
        if (validContractCard && AssetType == null && !_useAllAssetTypes)
        {
            InvalidField = Field.Contract;
            InvalidMessage = $"The selected asset type doesn't appear to apply to this {_termService.GetTerminology(TerminologyKey.Contract)}. Please contact support if you believe this is in error.";
            validContractCard = false;
        }

        return validContractCard;
    }

    public async Task PopulateRegion(bool reload = false)
    {
        // Regions are fetched only on an explicit reload or when none are loaded yet.
        if (reload || Regions.Count == 0)
        {
            RegionLoading = true;

            List<AssetType> assetTypes;
            // With no allow-list, all active asset types are used. With an allow-list, the listed
            // ids are used whatever their status.
            if (_allowedAssetTypeIds == null)
            {
                assetTypes = await _assetTypeService.Repository.WhereAsync(at => at.Status == (int)DatabaseValue.Status.Active);
            }
            else
            {
                assetTypes = await _assetTypeService.Repository.WhereAsync(at => _allowedAssetTypeIds.Contains(at._id));
            }

            // Distinct owning company ids of those asset types narrow the regions; asset types
            // without a company contribute nothing.
            List<int> assetTypeCompanyIds = assetTypes
                .Where(at => at.CompanyID != null)
                .Select(at => at.CompanyID.Value)
                .Distinct()
                .ToList();

            var filter = new RegionFilter
            {
                AssetTypeIdsInContract = _allowedAssetTypeIds,
                UserId = App.UserID,
                FilterOutNotPreferred = true,
                AssetTypeCompanyIds = assetTypeCompanyIds,
            };
            var regionsGrouped = (await _regionService.GetRegions(filter)).GroupBy(region => region.Name);

            // Regions are grouped by name and only the first of each group is kept. Two regions
            // both named "North" therefore appear as one entry, and contracts are later filtered
            // by that name.
            Regions = regionsGrouped.Select(regionGroup => regionGroup.ElementAt(0)).ToList();

            // A single region is picked automatically, passing false so ContractChanged is not
            // triggered by this automatic pick.
            if (Regions.Count == 1)
                await RegionSelected(0, false);

            RegionLoading = false;
        }
    }

    /// <summary>
    /// A null index clears the region. A non-null index must be within Regions.
    /// </summary>
    public async Task RegionSelected(int? index)
    {
        await RegionSelected(index == null ? null : Regions[index.Value]);
    }
    public async Task RegionSelected(int? index, bool triggerContractChanged)
    {
        await RegionSelected(index == null ? null : Regions[index.Value], triggerContractChanged);
    }

    public async Task RegionSelected(Region region, bool triggerContractChanged = true)
    {
        _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(RegionSelected)} - {region}", nameof(EditJobViewModel));

        // Changed compares references, so picking another instance counts as a change even if it
        // is equal by value. Once true, it stays true here.
        Changed = Changed || !ReferenceEquals(SelectedRegion, region);
        SelectedRegion = region;
        // Contracts are always reloaded for the new region before the card is validated.
        await PopulateContract(true, triggerContractChanged);
        Validate();
    }
    public async Task PopulateContract(bool reload, bool triggerContractChanged = true)
    {
        // Contracts are fetched only on reload or when none are loaded yet.
        if (reload || Contracts.Count == 0)
        {
            ContractLoading = true;

            List<AssetType> assetTypes;
            if (_allowedAssetTypeIds == null)
            {
                assetTypes = await _assetTypeService.Repository.WhereAsync(at => at.Status == (int)DatabaseValue.Status.Active);
            }
            else
            {
                assetTypes = await _assetTypeService.Repository.WhereAsync(at => _allowedAssetTypeIds.Contains(at._id));
            }

            List<int> assetTypeCompanyIds = assetTypes
                .Where(at => at.CompanyID != null)
                .Select(at => at.CompanyID.Value)
                .Distinct()
                .ToList();

            // The contract filter uses the region name rather than its id, matching the
            // name-merged region list. With no region the name is null.
            var filter = new ContractFilter
            {
                RegionName = SelectedRegion?.Name,
                AssetTypeIdsInContract = _allowedAssetTypeIds,
                UserId = App.UserID,
                FilterOutNotPreferred = true,
                AssetTypeCompanyIds = assetTypeCompanyIds,
            };
            Contracts = await _contractService.GetContracts(filter);

            // A previously selected contract is cleared if it is not among the contracts returned
            // for the new region.
            if (SelectedContract != null && !Contracts.Any(contract => contract._id == SelectedContract._id))
            {
                SelectedContract = null;
            }

            // A single contract is selected automatically, passing triggerContractChanged on to
            // ContractSelected.
            if (Contracts.Count == 1)
            {
                await ContractSelected(0, triggerContractChanged);

                // After the automatic selection, the current location is used only when that is
                // allowed and no default asset was provided.
                if (_allowAutomaticUseCurrentLocation && _defaultAsset == null)
                {
                    await UseCurrentLocation(false, null, null, null);
                }
            }

            ContractLoading = false;
        }
    }

    private async Task DetermineShowInterventionsWithoutPriorities(int contractID)
    {
        // Only an active setting with this exact name for the contract is considered.
        var contractSetting = await _contractSettingRepository.FindAsync(cs => cs.ContractID == contractID && cs.Status == (int)DatabaseValue.Status.Active && cs.Name == "ShowInterventionsWithPrioritiesOnly");
        // The value is lower-cased before comparison, so "True" and "TRUE" also count. A missing
        // setting or value yields false.
        ShowInterventionsWithPrioritiesOnly = contractSetting?.Value?.ToLower() == "true";
    }

    /// <summary>
    /// A null index clears the contract. A non-null index must be within Contracts.
    /// </summary>
    public async Task ContractSelected(int? index)
    {
        await ContractSelected(index == null ? null : Contracts[index.Value]);
    }
    public async Task ContractSelected(int? index, bool triggerContractChanged)
    {
        await ContractSelected(index == null ? null : Contracts[index.Value], triggerContractChanged);
    }
}
