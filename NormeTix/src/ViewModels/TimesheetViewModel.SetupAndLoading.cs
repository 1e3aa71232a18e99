/*
 * Sets up and loads the timesheet screen's view model: it takes its services from the caller or
 * the MvvmCross container, stores the navigation arguments in Prepare, and does all loading in
 * Initialize behind a loading dialog. Initialize works out which record the timesheet belongs to,
 * then either loads an existing group of related timesheets or starts a new one. It then decides
 * whether the date may be edited, fetches which asset types may be viewed, and builds the asset
 * types. Last, each section counts the other items the current user created on the same day. If no
 * timesheet can be found, the user is alerted and the view model closes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
        private readonly IPermissionsService _permissionsService;
        private readonly ITimesheetWithCompaniesService _timesheetService;
        private readonly IWritableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly ITimesheetItemService _timesheetItemService;
        private readonly IMvxMessenger _messenger;
        private readonly IAssetService _assetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IReadableRepositoryAsync<AssetTypeParent> _assetTypeParentRepository;
        private readonly IReadableRepositoryAsync<AssetGroup> _assetGroupRepository;
        private readonly IReadableRepositoryAsync<AssetDefinition> _assetDefinitionRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IReadableRepositoryAsync<Unit> _unitRepository;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly ILogService _logService;
        private readonly IAppInfoService _appInfoService;
        /// <summary>
        /// Navigation arguments stored by Prepare and read by Initialize, LoadTimesheet and
        /// CreateTypeViewModelFromTypeAndItem.
        /// </summary>
        private TimesheetViewArguments _parameter;
        /// <summary>
        /// True when the arguments name an existing timesheet by unique ID or by numeric ID, false
        /// for a new one.
        /// </summary>
        private bool _loadingTimesheet;
        /// <summary>
        /// The related timesheets shown together. LoadTimesheet looks them up only while this is
        /// null or empty, so a list passed in the arguments wins over any repository lookup.
        /// </summary>
        private List<Timesheet> _timesheets;
        private bool _isPlannedResource;
        /// <summary>
        /// The token is kept in a field because the MvvmCross messenger ends a subscription once
        /// its token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
        /// <summary>
        /// Together with _sourceTableID, identifies the record the timesheet belongs to ("Job",
        /// "CapitalWork", "CapitalWorkTask" or "Inspection"). It is set from the arguments, or from
        /// the first loaded timesheet.
        /// </summary>
        private string _sourceTableName;
        private int _sourceTableID;
        /// <summary>
        /// Cached owner company. When LoadTimesheet sets it, SetOwnerCompanyAndPermissions reuses
        /// it instead of asking the service again.
        /// </summary>
        private int? _ownerCompanyId;
        /// <summary>
        /// Creator of the loaded timesheet. When it is set, only that user may edit the date.
        /// </summary>
        private int? _createdUserId;
        private bool _workEffortSectionIsShowing;
        private TimesheetCompanyRateViewModel _defaultCompanyRate;
        /// <summary>
        /// Stays null if the asset type service returns no permissions object.
        /// </summary>
        private List<int> _allowedViewAssetTypeIds;

        /// <summary>
        /// Replaces the configured timesheet terminology in titles and alerts for planned
        /// resources.
        /// </summary>
        private const string PlannedResource = "Planned Resource";

        private bool _dateEditable;
        private DateTime _timesheetDate;
        private string _comments;
        private string _timesheetTitle;
        private bool _showHeaderAndFooter;

        /// <summary>
        /// Resolves every dependency from the MvvmCross container and then chains to the injecting
        /// constructor. The sync subscription therefore already exists before ShowHeaderAndFooter
        /// is set.
        /// </summary>
        public TimesheetViewModel(bool showHeaderAndFooter) : this(
            Mvx.IoCProvider.Resolve<IMvxNavigationService>(),
            Mvx.IoCProvider.Resolve<IUserDialogs>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CompanyRate>>(),
            Mvx.IoCProvider.Resolve<IPermissionsService>(),
            Mvx.IoCProvider.Resolve<ITimesheetWithCompaniesService>(),
            Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Timesheet>>(),
            Mvx.IoCProvider.Resolve<ITimesheetItemService>(),
            Mvx.IoCProvider.Resolve<IMvxMessenger>(),
            Mvx.IoCProvider.Resolve<IAssetService>(),
            Mvx.IoCProvider.Resolve<IAssetTypeService>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetTypeParent>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetGroup>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetDefinition>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAssetType>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAsset>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractSetting>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Unit>>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>(),
            Mvx.IoCProvider.Resolve<IDbSettingService>(),
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CompanyContract>>(),
            Mvx.IoCProvider.Resolve<ICrashReportingService>(),
            Mvx.IoCProvider.Resolve<ILogService>(),
            Mvx.IoCProvider.Resolve<IAppInfoService>())
        {
            // SetOwnerCompanyAndPermissions later uses this flag to gate DateEditable, so date
            // editing is off when the header and footer are hidden.
            ShowHeaderAndFooter = showHeaderAndFooter;            
        }

        public TimesheetViewModel(IMvxNavigationService navigationService,
            IUserDialogs userDialogService,
            IReadableRepositoryAsync<CompanyRate> companyRateRepository,
            IPermissionsService permissionsService,
            ITimesheetWithCompaniesService timesheetService,
            IWritableRepositoryAsync<Timesheet> timesheetRepository,
            ITimesheetItemService timesheetItemService,
            IMvxMessenger messenger,
            IAssetService assetService,
            IAssetTypeService assetTypeService,
            IReadableRepositoryAsync<AssetTypeParent> assetTypeParentRepository,
            IReadableRepositoryAsync<AssetGroup> assetGroupRepository,
            IReadableRepositoryAsync<AssetDefinition> assetDefinitionRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IReadableRepositoryAsync<Unit> unitRepository,
            IReadableRepositoryAsync<Company> companyRepository,
            IDbSettingService dbSettingService,
            IReadableRepositoryAsync<CompanyContract> companyContractRepository,
            ICrashReportingService crashReportingService,
            ILogService logService,
            IAppInfoService appInfoService)
        {
            _navigationService = navigationService;
            _userDialogService = userDialogService;
            _companyRateRepository = companyRateRepository;
            _permissionsService = permissionsService;
            _timesheetService = timesheetService;
            _timesheetRepository = timesheetRepository;
            _timesheetItemService = timesheetItemService;
            _messenger = messenger;
            _assetService = assetService;
            _assetTypeService = assetTypeService;
            _assetTypeParentRepository = assetTypeParentRepository;
            _assetGroupRepository = assetGroupRepository;
            _assetDefinitionRepository = assetDefinitionRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractAssetRepository = contractAssetRepository;
            _contractSettingRepository = contractSettingRepository;
            _unitRepository = unitRepository;
            _companyRepository = companyRepository;
            _dbSettingService = dbSettingService;
            _companyContractRepository = companyContractRepository;
            _crashReportingService = crashReportingService;
            _logService = logService;
            _appInfoService = appInfoService;

            // Records that this view model was opened, for the crash reporting service.
            _crashReportingService.RecordAction(nameof(TimesheetViewModel));

            // OnSyncMessage receives every SyncMessage published while the token in
            // _syncMessageSubscription is alive.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);                       
        }

        /// <summary>
        /// MvvmCross calls Prepare with the arguments before Initialize, so _parameter is set by
        /// the time loading starts.
        /// </summary>
        public override void Prepare(TimesheetViewArguments parameter)
        {
            _parameter = parameter;
            // For example, an empty TimesheetUniqueID and a null TimesheetID give false, which
            // means a new timesheet.
            _loadingTimesheet = !parameter.TimesheetUniqueID.IsNullOrEmpty() || parameter.TimesheetID != null;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The using block disposes the loading indicator on every exit, including the early
            // return after a failed load.
            using (_userDialogService.LoadingWithCatch("Loading..."))
            {
                // Runs first so that both LoadTimesheet and SetOwnerCompanyAndPermissions have a
                // source table and ID. LoadTimesheet may then overwrite them from the stored
                // timesheet.
                SetSourceTableNameAndId(_parameter);

                if (!_parameter.TimesheetUniqueID.IsNullOrEmpty() || _parameter.TimesheetID != null)
                {
                    // A false result means LoadFailed has already shown an alert and closed this
                    // view model, so nothing more is done.
                    if (!await LoadTimesheet(_parameter.TimesheetUniqueID, _parameter.TimesheetID,
                        _parameter.TimesheetRelatedTimesheetUniqueID, _parameter.RelatedTimesheets,
                        _parameter.TimesheetItems, _parameter.TimesheetTypes, _parameter.QuantityUnit,
                        _parameter.PrefillQuantity))                        
                        return;
                }
                else
                {
                    // A new timesheet takes its planned flag from the arguments. A loaded one gets
                    // it from its first timesheet inside LoadTimesheet.
                    _isPlannedResource = _parameter.PlannedResource;
                }

                // Planned resources skip the owner company and permission lookups, and their date
                // is always editable.
                if (_isPlannedResource)
                {
                    DateEditable = true;
                }
                else
                {
                    await SetOwnerCompanyAndPermissions(_parameter);
                }

                // Sets _allowedViewAssetTypeIds, which CreateTypeViewModelFromTypeAndItem passes
                // to each type view model.
                await GetAssetTypeViewPermissions();

                // New timesheet: it is dated now, and its asset types are built with no existing
                // timesheets or items and the prefill values from the arguments.
                if (_parameter.TimesheetUniqueID.IsNullOrEmpty() && _parameter.TimesheetID == null)
                {
                    TimesheetDate = DateTime.Now;
                    await BuildAssetTypes(_parameter.TimesheetTypes, null, null, true, _parameter.PrefillQuantity,
                        _parameter.QuantityUnit);
                    var timesheetTerminology = Mvx.IoCProvider.Resolve<ITerminologyService>()
                        .GetTerminology(TerminologyKey.Timesheet);
                    if (_parameter.PlannedResource)
                    {
                        timesheetTerminology = PlannedResource;
                    }
                    // For example, a planned resource gets the title "Create Planned Resource".
                    TimesheetTitle = "Create " + timesheetTerminology;

                }

                // Fetches the current user's timesheet items created on the timesheet's calendar
                // day. The range runs from midnight to one millisecond before the next midnight,
                // so items from the following day are left out.
                var itemsOnTimesheetDate = await _timesheetItemService.GetList(new TimesheetItemFilter
                {
                    TimesheetCreatedUserID = App.UserID,
                    TimesheetCreatedDateFrom = _timesheetDate.Date,
                    TimesheetCreatedDateTo = _timesheetDate.Date.AddDays(1).AddMilliseconds(-1)
                });

                // Each section is given the same list and is awaited one at a time.
                foreach (var timesheetSectionViewModel in _timesheetSections)
                {
                    await
                        timesheetSectionViewModel.CalculateOtherTimesheetCounts(itemsOnTimesheetDate);
                }
            }
        }

        /// <summary>
        /// Picks the source record by fixed precedence: Job, then CapitalWork, then
        /// CapitalWorkTask, then Inspection. The first non-null ID wins, so JobID 5 with
        /// InspectionID 9 gives "Job" and 5. If no ID is set, both fields keep their current
        /// values.
        /// </summary>
        private void SetSourceTableNameAndId(TimesheetViewArguments parameter)
        {

            if (parameter.JobID != null)
            {
                _sourceTableName = "Job";
                _sourceTableID = parameter.JobID.Value;
                return;

            }

            if (parameter.CapitalWorkID != null)
            {
                _sourceTableName = "CapitalWork";
                _sourceTableID = parameter.CapitalWorkID.Value;
                return;

            }

            if (parameter.CapitalWorkTaskID != null)
            {
                _sourceTableName = "CapitalWorkTask";
                _sourceTableID = parameter.CapitalWorkTaskID.Value;
                return;

            }

            if (parameter.InspectionID != null)
            {
                _sourceTableName = "Inspection";
                _sourceTableID = parameter.InspectionID.Value;
            }
        }

        /// <summary>
        /// The owner company is taken from the arguments first, then from the value cached by
        /// LoadTimesheet, and only then from the service lookup by source table and ID.
        /// </summary>
        private async Task SetOwnerCompanyAndPermissions(TimesheetViewArguments parameter)
        {
            _ownerCompanyId = parameter.OwnerCompanyID ??
                              _ownerCompanyId ??
                              await _timesheetService.GetOwnerCompanyId(_sourceTableName, _sourceTableID);

            // Both the argument ID and the source table name are checked, because a loaded
            // timesheet sets only _sourceTableName. A "CapitalWork" source matches no branch, so
            // DateEditable keeps its earlier value. A missing owner company is passed as 0.
            if (parameter.JobID != null || _sourceTableName == "Job")
            {
                DateEditable = await _permissionsService.IsCompanyAndUserAllowed(
                    _ownerCompanyId.GetValueOrDefault(), parameter.ContractID, "Job",
                    "Device - Edit Timesheet Date", true, false);
            }
            else if (parameter.CapitalWorkTaskID != null || _sourceTableName == "CapitalWorkTask")
            {
                // Capital work tasks are checked against the "Capital Work" permission area.
                DateEditable = await _permissionsService.IsCompanyAndUserAllowed(_ownerCompanyId.GetValueOrDefault(),
                    parameter.ContractID, "Capital Work", "Device - Edit Timesheet Date", true, false);
            }
            else if (parameter.InspectionID != null || _sourceTableName == "Inspection")
            {
                DateEditable = await _permissionsService.IsCompanyAndUserAllowed(_ownerCompanyId.GetValueOrDefault(),
                    parameter.ContractID, "Inspection", "Device - Edit Timesheet Date", true, false);
            }

            // On an existing timesheet, only its creator may change the date, whatever the
            // permission check returned.
            if (_createdUserId != null)
            {
                DateEditable = DateEditable && _createdUserId == App.UserID;
            }

            DateEditable = DateEditable && ShowHeaderAndFooter;
        }

        /// <summary>
        /// Requests the "Device - View" permission for asset types, passing null as the first
        /// argument.
        /// </summary>
        private async Task GetAssetTypeViewPermissions()
        {
            var assetTypePermissions = await _assetTypeService.GetAssetTypePermissions(null, new List<string>{"Device - View"});
            _allowedViewAssetTypeIds = assetTypePermissions?.AllowedViewAssetTypeIds;
        }

        /// <summary>
        /// Walks up the asset type hierarchy one level per round. Each round finds the active
        /// parent links of the current IDs, adds their parent IDs to the result, and uses those
        /// parents in the next round. For example, if 3's parent is 2 and 2's parent is 1, input
        /// [3] gives [2, 1]. The input IDs are not included, and Distinct applies to link rows
        /// rather than IDs, so an ancestor reached by two paths appears twice.
        /// </summary>
        private async Task<List<int>> GetParentAssetTypesIDs(List<int> assetTypeIDs)
        {
            List<AssetTypeParent> nodes = null;

            var childAssetTypeIDs = assetTypeIDs;
            var allParentAssetTypeIDs = new List<int>();
            
            // Because nodes starts as null, the first round always runs. The loop stops after a
            // round finds no parent links.
            while(nodes == null || nodes.Count > 0)
            {
                nodes = (await _assetTypeParentRepository.WhereAsync(atp => childAssetTypeIDs.Contains(atp.ChildAssetTypeID) && atp.Status == (int)DatabaseValue.Status.Active)).Distinct().ToList();
                childAssetTypeIDs = nodes.ConvertAll(atp =>
                {
                    return atp.ParentAssetTypeID;
                });
                allParentAssetTypeIDs.AddRange(childAssetTypeIDs);           
            }

            return allParentAssetTypeIDs;
        }

        private async Task<bool> LoadTimesheet(string uniqueId, int? id, string relatedTimesheetUniqueId,
            List<Timesheet> timesheets, List<TimesheetItem> timesheetItems,
            List<TimesheetTypeWithCompany> timesheetTypes, string quantityUnit, decimal? prefillQuantity)
        {
            // A list kept from an earlier call is reused. Otherwise the list from the arguments is
            // taken, which may be null.
            if (_timesheets == null)
            {
                _timesheets = timesheets;
            }

            // Lookups are tried in order until one yields timesheets: the passed list, the
            // related-group ID, the unique ID, then the numeric ID.
            if (_timesheets.IsNullOrEmpty() && !relatedTimesheetUniqueId.IsNullOrEmpty())
            {
                _timesheets =
                    await _timesheetRepository.WhereAsync(
                        ts => ts.RelatedTimesheetUniqueID == relatedTimesheetUniqueId && ts.Status == (int)DatabaseValue.Status.Active);
            }

            if (_timesheets.IsNullOrEmpty() && !uniqueId.IsNullOrEmpty())
            {
                var timesheet =
                    await _timesheetRepository.FindAsync(t => t.UniqueID == uniqueId);

                // A timesheet that belongs to a related group is expanded to all active members of
                // that group. Otherwise it is shown on its own.
                if (timesheet?.RelatedTimesheetUniqueID != null)
                {
                    _timesheets =
                        await _timesheetRepository.WhereAsync(ts =>
                            ts.RelatedTimesheetUniqueID == timesheet.RelatedTimesheetUniqueID && ts.Status == (int)DatabaseValue.Status.Active);
                }
                else if (timesheet != null)
                {
                    _timesheets = new List<Timesheet> {timesheet};
                }
            }

            if (_timesheets.IsNullOrEmpty() && id != null)
            {
                var timesheet =
                    await _timesheetRepository.FindAsync(id);

                if (timesheet?.RelatedTimesheetUniqueID != null)
                {
                    _timesheets =
                        await _timesheetRepository.WhereAsync(ts =>
                            ts.RelatedTimesheetUniqueID == timesheet.RelatedTimesheetUniqueID && ts.Status == (int)DatabaseValue.Status.Active);
                }
                else if (timesheet != null)
                {
                    _timesheets = new List<Timesheet> {timesheet};
                }
            }

            // When no lookup found anything, the user is alerted, the view is closed, and
            // Initialize is told to stop.
            if (_timesheets.IsNullOrEmpty())
            {
                await LoadFailed();
                return false;
            }

            // The first timesheet in the group supplies the planned flag, source record, date,
            // creator and comments.
            _isPlannedResource = !_timesheets.IsNullOrEmpty() ? (_timesheets[0].Planned == true) : _parameter.PlannedResource;
            _sourceTableName = _timesheets[0].SourceTableName;
            _sourceTableID = _timesheets[0].SourceTableID;
            TimesheetDate = _timesheets[0].CreatedDate.AsUnixTime();
            // The owner company found here is cached, so a later call to
            // SetOwnerCompanyAndPermissions reuses it.
            _ownerCompanyId = _parameter?.OwnerCompanyID ??
                              await _timesheetService.GetOwnerCompanyId(_sourceTableName, _sourceTableID);
            _createdUserId = _timesheets[0].CreatedUserID;

            await BuildAssetTypes(timesheetTypes, _timesheets, timesheetItems, false, prefillQuantity,
                quantityUnit);

            // The whole view model becomes read-only when no section is editable. This also
            // happens when there are no sections at all, because All returns true on an empty
            // collection.
            if (TimesheetSections.All(ts =>
                !ts.Editable
            ))
            {
                Editable = false;
            }

            Comments = _timesheets[0].Comments;

            var timesheetTerminology = Mvx.IoCProvider.Resolve<ITerminologyService>()
                .GetTerminology(TerminologyKey.Timesheet);
            if (_timesheets[0].Planned == true)
            {
                timesheetTerminology = PlannedResource;
            }
            // When the date can't be edited, the title shows the creation date in the company date
            // format, since there is no date picker to show it.
            if (DateEditable)
            {
                TimesheetTitle = "Update " + timesheetTerminology;
            }
            else
            {
                TimesheetTitle = "Update " + timesheetTerminology + " - " + _timesheets[0].CreatedDate.AsUnixTime().ToString(CompanySettings.DateFormat);
            }

            return true;
        }

        /// <summary>
        /// Starts as true and is set to false only by LoadTimesheet when no section is editable.
        /// </summary>
        private bool _editable = true;
        public ICommand ChangeDateCommand
        {
            // Each read of the property builds a new command instance.
            get { return new MvxAsyncCommand(ChangeDateCommandAction); }
        }

        private ThreadSafeObservableCollection<TimesheetSectionViewModel> _timesheetSections =
            new ThreadSafeObservableCollection<TimesheetSectionViewModel>();
        
        /// <summary>
        /// Builds a type view model for a template type and, when editing, its existing item. For a
        /// new entry the item is null, so the hours, minutes, multiplier, dates and quantity stay
        /// null. A missing ContractID is passed as 0.
        /// </summary>
        private TimesheetTypeViewModel CreateTypeViewModelFromTypeAndItem(TimesheetTypeWithCompany templateType,
            TimesheetItem timesheetItem, AssetType assetType, List<AssetType> assetTypes, List<AssetGroup> assetGroups, List<AssetDefinition> assetDefinitions)
        {
            return new TimesheetTypeViewModel(_assetService, _unitRepository, _contractAssetRepository, _contractSettingRepository, _assetTypeService, _dbSettingService, _crashReportingService, _navigationService, _logService, _userDialogService,templateType, assetType, timesheetItem,  assetTypes, assetGroups, assetDefinitions, _parameter.ContractID.GetValueOrDefault(), _allowedViewAssetTypeIds )
            {
                HoursInt = timesheetItem?.Hours,
                MinutesInt = timesheetItem?.Minutes,
                MultiplierInt = timesheetItem?.Multiplier,
                StartDate = timesheetItem?.StartDate?.AsUnixTime(),
                EndDate = timesheetItem?.EndDate?.AsUnixTime(),
                QuantityDecimal = timesheetItem?.Quantity
            };
        }

        /// <summary>
        /// Shows an alert and then closes this view model. When it is called from LoadTimesheet,
        /// _timesheets is null or empty, so the configured timesheet terminology is used in the
        /// messages.
        /// </summary>
        private async Task LoadFailed()
        {
            var timesheetTerminology = Mvx.IoCProvider.Resolve<ITerminologyService>()
                .GetTerminology(TerminologyKey.Timesheet);
            if (_timesheets?.FirstOrDefault()?.Planned == true)
            {
                timesheetTerminology = PlannedResource;
            }
            await _userDialogService.AlertAsync(
                "We were unable to find the data for this " + timesheetTerminology + ", please try again.",
                "Unable to open " + timesheetTerminology);
            await _navigationService.Close(this);
        }
    }
}
