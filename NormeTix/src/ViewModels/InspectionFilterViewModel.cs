/*
 * Lets the user edit an inspection filter that arrives on navigation, and hands the filter back on
 * close. Prepare stores the incoming filter. Initialize then loads role, permission and workflow
 * data, copies the filter into per-asset-type and per-inspection-type row view models, and selects
 * the assigned company or user. Property setters write each choice into the shared filter object
 * and into the settings service, and the _changed flag records whether anything moved. While
 * _loading is true, most of those write-backs are skipped. Closing returns the filter when
 * something changed and null otherwise.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using NormeTix.Data.DataServices;
using NormeTix.ViewModels.DropDown;
using NormeTix.Services;
using MvvmCross;
using NormeTix.Extensions;
using NormeTix.Settings;
using NormeTix.Extras;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Navigated to with an InspectionFilter and closed with an InspectionFilter result, which is
    /// null when nothing was changed.
    /// </summary>
    public class InspectionFilterViewModel : MvxViewModel<InspectionFilter, InspectionFilter>, IClosableViewModel
    {
        /// <summary>
        /// Filter received in Prepare, held only until Initialize passes it to LoadFromFilter.
        /// </summary>
        private InspectionFilter _parameter;
        /// <summary>
        /// The filter being edited and eventually returned. LoadFromFilter makes it the incoming
        /// object, so edits go onto that same instance. Reset swaps in a new one.
        /// </summary>
        private InspectionFilter _filter;
        /// <summary>
        /// Value of the RoleID database setting. When it is present, the assigned company or user
        /// option is not allowed, and Reset writes this value back as the assigned user id.
        /// </summary>
        private int? _roleId;
        /// <summary>
        /// Decides whether CloseCommandAction returns _filter or null. Initialize clears it at the
        /// end, so changes made during loading do not count.
        /// </summary>
        private bool _changed;
        /// <summary>
        /// True only inside Initialize. Several setters check it to skip writing to settings and
        /// the filter while the screen is being filled.
        /// </summary>
        private bool _loading;
        private string _surveillanceTitle;

        private readonly IAssetTypeService _assetTypeService;
        private readonly ICompanyOrSystemUserService _companyOrUserService;
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly IWorkflowItemService _workflowItemService;

        /// <summary>
        /// Keys each entry as C plus the company id when a company is set, otherwise U plus the
        /// system user id. A company and a user that share the number 5 therefore get the distinct
        /// keys C5 and U5.
        /// </summary>
        public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; } = new TextDropDownFilterViewModel<string, CompanyOrSystemUser>((u) =>
        {
            if (u.Company == null)
                return $"U{u.SystemUser?._id}";
            else
                return $"C{u.Company._id}";
        });

        /// <summary>
        /// Stores the injected services and starts with an empty filter, which LoadFromFilter later
        /// replaces with the navigation parameter.
        /// </summary>
        public InspectionFilterViewModel(IAssetTypeService assetTypeService,
                                         ICompanyOrSystemUserService companyOrUserService,
                                         IContractService contractService,
                                         IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
                                         IDbSettingService dbSettingService,
                                         IInspectionTypeService inspectionTypeService,
                                         IMvxNavigationService navigationService,
                                         IPermissionsService permissionsService,
                                         ISettingsService settingsService,
                                         IWorkflowItemService workflowItemService)
        {
            _assetTypeService = assetTypeService;
            _companyOrUserService = companyOrUserService;
            _contractService = contractService;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _dbSettingService = dbSettingService;
            _inspectionTypeService = inspectionTypeService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _workflowItemService = workflowItemService;
            _filter = new InspectionFilter();
            _changed = false;
        }

        /// <summary>
        /// A new command object is built on every read of this property.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        /// <summary>
        /// Toggle commands set flags on the row objects rather than on this class, so the rows'
        /// Changed flags are folded into _changed here, before closing. The separate-from-role
        /// setting becomes true only when the company or user option is on and an entry is
        /// selected. The caller receives _filter when anything changed, otherwise null.
        /// </summary>
        public async Task CloseCommandAction()
        {
            _changed = _changed || (AssetTypes?.Any(assetType => assetType.Changed) ?? false);
            _changed = _changed || (SurveillanceInspectionTypes?.Any(inspectionType => inspectionType.Changed) ?? false);
            _settingsService.InspectionAssignedUserIdSeparateFromRole = CompanyOrUserEnabled && SelectedCompanyOrUser != null;
            await _navigationService.Close(this, _changed ? _filter : null);
        }

        /// <summary>
        /// Only keeps the parameter. The asynchronous loading runs afterwards, in Initialize.
        /// </summary>
        public override void Prepare(InspectionFilter parameter)
        {
            base.Prepare();
            _parameter = parameter;
        }

        /// <summary>
        /// Order matters. Workflow items are fetched before LoadFromFilter so it can find the
        /// selected item by code. The company or user list is filled after it so the loaded
        /// filter's assigned ids are available. PopulateWorkflowItems runs while _filter is still
        /// the constructor's empty filter, so LoadFromFilter makes the real workflow selection.
        /// </summary>
        public override async Task Initialize()
        {
            _loading = true;

            _roleId = await _dbSettingService.GetIntValue("RoleID");
            bool allowed = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others", true);
            // The option is allowed only when the permission check passes and no RoleID setting is
            // stored.
            CompanyOrUserAllowed = allowed && !_roleId.HasValue;
            await PopulateWorkflowItems();
            await LoadFromFilter(_parameter);
            await PopulateAndSelectCompanyOrUser();
            SurveillanceTitle = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance);
            // Clearing _changed last discards flags raised by setters during loading, such as
            // CompanyOrUserEnabled and SelectedCompanyOrUser.
            _loading = false;
            _changed = false;
        }

        /// <summary>
        /// Makes the given filter the one being edited and reconciles the row collections with it.
        /// Each collection is created only once. A row whose id is already present is updated in
        /// place rather than duplicated, which lets Reset call this again on the same collections.
        /// Rows are added or updated here but never removed.
        /// </summary>
        private async Task LoadFromFilter(InspectionFilter filter)
        {
            _filter = filter;

            if (AssetTypes == null)
                AssetTypes = new ThreadSafeObservableCollection<FilterAssetTypeViewModel>();
            if (SurveillanceInspectionTypes == null)
            {
                SurveillanceInspectionTypes = new ThreadSafeObservableCollection<FilterInspectionTypeViewModel>();
                // The handler is attached only when the collection is created, so
                // HasSurveillanceTypes is re-announced whenever rows are added later.
                SurveillanceInspectionTypes.CollectionChanged += SurveillanceInspectionTypes_CollectionChanged;
            }

            if (filter.AssetTypeFilters != null)
            {
                foreach (InspectionAssetTypeFilter assetTypeFilter in filter.AssetTypeFilters)
                {
                    // The new row is built to read the statuses derived from this filter entry.
                    // When a row with the same id exists, the new row is dropped and its statuses
                    // are copied onto the existing one.
                    FilterAssetTypeViewModel assetType = new FilterAssetTypeViewModel(_settingsService, assetTypeFilter);
                    // If the filter lists the same asset type id twice, the second entry updates
                    // the row created for the first.
                    FilterAssetTypeViewModel cachedAssetTypeViewModel = AssetTypes.FirstOrDefault(at => at.AssetTypeID == assetType.AssetTypeID);
                    if (cachedAssetTypeViewModel != null)
                    {
                        cachedAssetTypeViewModel.SetFilter(assetTypeFilter);
                        cachedAssetTypeViewModel.Complete = assetType.Complete;
                        cachedAssetTypeViewModel.Running = assetType.Running;
                        cachedAssetTypeViewModel.Paused = assetType.Paused;
                        cachedAssetTypeViewModel.Scheduled = assetType.Scheduled;
                    }
                    else
                        AssetTypes.Add(assetType);
                }
            }

            if (filter.SurveillanceInspectionTypeFilters != null)
            {
                // The visible inspection types are fetched once per call, before the loop. Filter
                // entries whose ids are not among them get no row.
                List<int> allSurveillanceInspectionTypes = (await LoadSurveillanceInspectionTypes()).ConvertAll(inspectionType => inspectionType._id);
                foreach (SurveillanceInspectionTypeFilter itf in filter.SurveillanceInspectionTypeFilters)
                {
                    if (allSurveillanceInspectionTypes.Contains(itf.InspectionTypeID))
                    {
                        FilterInspectionTypeViewModel inspectionType = new FilterInspectionTypeViewModel(_settingsService, itf);
                        // Same in-place update as for asset types; inspection type rows carry
                        // Complete, Open and Scheduled.
                        FilterInspectionTypeViewModel cachedInspectionType = SurveillanceInspectionTypes.FirstOrDefault(at => at.InspectionTypeID == inspectionType.InspectionTypeID);
                        if (cachedInspectionType != null)
                        {
                            cachedInspectionType.SetFilter(itf);
                            cachedInspectionType.Complete = inspectionType.Complete;
                            cachedInspectionType.Open = inspectionType.Open;
                            cachedInspectionType.Scheduled = inspectionType.Scheduled;
                        }
                        else
                            SurveillanceInspectionTypes.Add(inspectionType);
                    }
                }
            }

            // A stored workflow code turns the option on and selects the matching item. If no item
            // has that code, the selection becomes null, and the SelectedWorkflowItem setter then
            // clears the code in the filter and settings as well.
            if (filter.WorkflowItemCode != null)
            {
                WorkflowEnabled = true;
                SelectedWorkflowItem = WorkflowItems.FirstOrDefault(wi => wi.Code == filter.WorkflowItemCode);
            }
            else
            {
                // Setting WorkflowEnabled to false already nulls the filter's code and the saved
                // code.
                WorkflowEnabled = false;
                SelectedWorkflowItem = null;
            }

            LoadFilterDateFields(filter);
        }

        /// <summary>
        /// Keeps HasSurveillanceTypes in step with rows being added or removed, which the
        /// collection property setter alone does not report.
        /// </summary>
        private void SurveillanceInspectionTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasSurveillanceTypes);
        }

        /// <summary>
        /// Rebuilds the date controls from stored bounds. Created dates win over completed dates,
        /// and both ends of a pair must be present. With neither pair, DateEnabled is switched off
        /// while DateField and DateDuration keep their current values.
        /// </summary>
        private void LoadFilterDateFields(InspectionFilter filter)
        {
            // Infers the duration from the span length: up to one MillisecondsPerDay is Today,
            // exactly seven of them is ThisWeek, and anything else is ThisMonth. A span of two
            // days and a span of thirty days both give ThisMonth.
            DateDuration GetDurationValue(long fromDate, long toDate)
            {
                if (toDate - fromDate <= TimeUtility.MillisecondsPerDay)
                    return DateDuration.Today;
                if (toDate - fromDate == TimeUtility.MillisecondsPerDay * 7L)
                    return DateDuration.ThisWeek;
                return DateDuration.ThisMonth;
            }

            var displayReportSetting = false;
            if (filter.CreatedDateFrom != null && filter.CreatedDateTo != null)
            {
                DateField = InspectionDateField.Open;
                // The zero fallbacks never apply here, because both values were checked for null
                // above.
                DateDuration = GetDurationValue(filter.CreatedDateFrom ?? 0, filter.CreatedDateTo ?? 0);
                displayReportSetting = true;
            }
            else if (filter.CompletedDateFrom != null && filter.CompletedDateTo != null)
            {
                DateField = InspectionDateField.Completed;
                DateDuration = GetDurationValue(filter.CompletedDateFrom ?? 0, filter.CompletedDateTo ?? 0);
                displayReportSetting = true;
            }
            // During Initialize these setters only store values. When Reset calls this with
            // _loading false, their side effects on settings, bounds and rows run too.
            DateEnabled = displayReportSetting;
        }

        /// <summary>
        /// Clears all four bounds, then writes a from/to pair for the selected DateField only. Each
        /// bound is a local calendar boundary turned into UTC by subtracting the local offset in
        /// effect on that day, then converted with ToLong.
        /// </summary>
        private void SetFilterDateFields()
        {
            Action<long> dateFromFilter = null;
            Action<long> dateToFilter = null;

            // Clearing first means only one pair is set at a time, so switching from Open to
            // Completed leaves no stale created dates behind.
            _filter.CreatedDateFrom = null;
            _filter.CreatedDateTo = null;
            _filter.CompletedDateFrom = null;
            _filter.CompletedDateTo = null;

            switch (_dateField)
            {
                case InspectionDateField.Open:
                    dateFromFilter = value => _filter.CreatedDateFrom = value;
                    dateToFilter = value => _filter.CreatedDateTo = value;
                    break;

                case InspectionDateField.Completed:
                    dateFromFilter = value => _filter.CompletedDateFrom = value;
                    dateToFilter = value => _filter.CompletedDateTo = value;
                    break;
            }

            switch (_dateDuration)
            {
                case DateDuration.Today:
                    // In a zone at UTC+2, local midnight minus 120 minutes gives 22:00 UTC of the
                    // previous day as the start. The end is exactly one day later, using the same
                    // offset.
                    var todayCurrentDST = TimeZoneInfo.Local.GetUtcOffset(DateTime.Today);
                    dateFromFilter(DateTime.Today.AddMinutes(-todayCurrentDST.TotalMinutes).ToLong());
                    dateToFilter(DateTime.Today.AddMinutes(-todayCurrentDST.TotalMinutes).AddDays(1).ToLong());
                    break;
                case DateDuration.ThisWeek:
                    // Weeks start on Monday. DayOfWeek counts Sunday as 0, so Sunday maps to 6 and
                    // Monday to Saturday map to 0 to 5. On a Wednesday the value is 2, and
                    // dateFrom is the Monday two days back.
                    int dayOfWeek = DateTime.Today.DayOfWeek == 0 ? 6 : (int)DateTime.Today.DayOfWeek - 1;
                    DateTime dateFrom = DateTime.Today.AddDays(-dayOfWeek);

                    var dateFromCurrentDST = TimeZoneInfo.Local.GetUtcOffset(dateFrom);
                    var dateFromMinusDST = dateFrom.AddMinutes(-dateFromCurrentDST.TotalMinutes);

                    dateFromFilter(dateFromMinusDST.ToLong());

                    // The end uses the offset in effect at the following Monday, so a daylight
                    // saving change during the week shifts the end bound but not the start.
                    var dateToCurrentDST = TimeZoneInfo.Local.GetUtcOffset(dateFrom.AddDays(7));
                    var dateToMinusDST = dateFrom.AddMinutes(-dateToCurrentDST.TotalMinutes);

                    dateToFilter(dateToMinusDST.AddDays(7).ToLong());
                    break;
                case DateDuration.ThisMonth:
                    // Steps back to the first of the month: on the 17th, 16 days are subtracted.
                    // The end is the first of the next month, found by adding the month's day
                    // count, so 30 days from April 1 gives May 1.
                    DateTime date = DateTime.Today.AddDays(-(DateTime.Today.Day - 1));
                    DateTime dateTo = date.AddDays(DateTime.DaysInMonth(date.Year, date.Month));

                    var dateCurrentDST = TimeZoneInfo.Local.GetUtcOffset(date);
                    var dateMinusDST = date.AddMinutes(-dateCurrentDST.TotalMinutes);

                    dateFromFilter(dateMinusDST.ToLong());

                    // Like the week end, the month end uses the offset in effect on that later
                    // date.
                    var monthEndCurrentDST = TimeZoneInfo.Local.GetUtcOffset(dateTo);
                    var monthEndMinusDST = dateTo.AddMinutes(-monthEndCurrentDST.TotalMinutes);

                    dateToFilter(monthEndMinusDST.ToLong());
                    break;
            }
        }

        /// <summary>
        /// Fetches the selectable companies and users, moves the signed-in user's entry to the
        /// front, and selects an entry. It picks the entry matching the filter's assigned user,
        /// else its assigned company, else the first entry. An assigned id turns the option on. If
        /// that id is not in the list, FindIndex returns -1 and Math.Max falls back to index 0, so
        /// the first entry is selected with the option still on. An empty list leaves nothing
        /// selected.
        /// </summary>
        public async Task PopulateAndSelectCompanyOrUser()
        {
            CompanyOrSystemUserFilter filter = new CompanyOrSystemUserFilter
            {
                HasAdministrator = true,
                ShowMyCompany = true,
                ShowSelfIfNotShowInList = true,
            };

            List<CompanyOrSystemUser> companyOrUsers = await _companyOrUserService.GetCompaniesOrUsers(filter);
            //move logged in user to the top of the list (if in the list)
            CompanyOrSystemUser self = companyOrUsers.FirstOrDefault(companyOrUser => companyOrUser.SystemUser?._id == App.UserID);
            if (self != null)
            {
                companyOrUsers.Remove(self);
                companyOrUsers.Insert(0, self);
            }
            // The property stores this same list object, so an index found in companyOrUsers is
            // also valid for CompaniesAndUsers.
            CompaniesAndUsers = companyOrUsers;
            if (CompaniesAndUsers.Count > 0)
            {
                int idx = 0;
                if (_filter.AssignedUserID.HasValue)
                {
                    idx = Math.Max(0, companyOrUsers.FindIndex(u => u.SystemUser?._id == _filter.AssignedUserID));
                    CompanyOrUserEnabled = true;
                }
                else if (_filter.AssignedCompanyId.HasValue)
                {
                    idx = Math.Max(0, companyOrUsers.FindIndex(u => u.Company?._id == _filter.AssignedCompanyId));
                    CompanyOrUserEnabled = true;
                }
                SelectedCompanyOrUser = CompaniesAndUsers[idx];
            }
        }

        /// <summary>
        /// The tapped entry becomes the selection. Once loading is over, the setter writes it to
        /// the filter and the settings.
        /// </summary>
        public ICommand CompanyOrUserSelectedCommand => new MvxAsyncCommand<CompanyOrSystemUser>(UserOrCompanySelected);

        public async Task UserOrCompanySelected(CompanyOrSystemUser userOrCompany)
        {
            SelectedCompanyOrUser = userOrCompany;
        }

        /// <summary>
        /// Loads the workflow items for the inspection-type workflow id and keeps the first item of
        /// each distinct Code and Name pair, so repeated items show only once. An empty result
        /// disallows the option and clears the selection. Otherwise the item whose code the filter
        /// holds is selected, if there is one. The SelectedWorkflowItem setter has no _loading
        /// check, so even this call writes the code to the filter and settings.
        /// </summary>
        public async Task PopulateWorkflowItems()
        {
            var workflowCodes = new List<string> { WorkflowViewModel.WorkflowContractSetting.WorkflowIDForInspectionType };
            var workflowItems = await _workflowItemService.GetWorkflowItems(workflowCodes);
            WorkflowItems = workflowItems.GroupBy(wi => new {wi.Code, wi.Name}).Select(g => g.ToList()[0]).ToList();

            if (WorkflowItems.Count == 0)
            {
                WorkflowAllowed = false;
                SelectedWorkflowItem = null;
            }
            else
            {
                WorkflowAllowed = true;
                if (_filter.WorkflowItemCode != null)
                {
                    SelectedWorkflowItem = WorkflowItems.FirstOrDefault(wi => wi.Code == _filter.WorkflowItemCode);
                }
            }
        }

        /// <summary>
        /// Same effect as WorkflowItemSelectedCommand.
        /// </summary>
        public void WorkflowItemSelected(WorkflowItem workflowItem)
        {
            SelectedWorkflowItem = workflowItem;
        }

        public string SurveillanceTitle
        {
            get { return _surveillanceTitle; }
            set { SetProperty(ref _surveillanceTitle, value); }
        }

        public ICommand ResetCommand => new MvxAsyncCommand(Reset);

        /// <summary>
        /// Each toggle flips one status on the row with the given id and ignores unknown ids.
        /// CloseCommandAction later reads the rows' Changed flags.
        /// </summary>
        private void ToggleAssetTypeScheduled(int assetTypeID)
        {
            FilterAssetTypeViewModel cachedAssetType = AssetTypes.FirstOrDefault(at => at.AssetTypeID == assetTypeID);
            if (cachedAssetType == null)
                return;

            cachedAssetType.Scheduled = !cachedAssetType.Scheduled;
        }

        private void ToggleAssetTypeRunning(int assetTypeID)
        {
            FilterAssetTypeViewModel cachedAssetType = AssetTypes.FirstOrDefault(at => at.AssetTypeID == assetTypeID);
            if (cachedAssetType == null)
                return;

            cachedAssetType.Running = !cachedAssetType.Running;
        }

        private void ToggleAssetTypePaused(int assetTypeID)
        {
            FilterAssetTypeViewModel cachedAssetType = AssetTypes.FirstOrDefault(at => at.AssetTypeID == assetTypeID);
            if (cachedAssetType == null)
                return;

            cachedAssetType.Paused = !cachedAssetType.Paused;
        }

        private void ToggleAssetTypeComplete(int assetTypeID)
        {
            FilterAssetTypeViewModel cachedAssetType = AssetTypes.FirstOrDefault(at => at.AssetTypeID == assetTypeID);
            if (cachedAssetType == null)
                return;

            cachedAssetType.Complete = !cachedAssetType.Complete;
        }

        /// <summary>
        /// These commands take the asset type id as their parameter.
        /// </summary>
        public ICommand AssetTypeScheduledCommand => new MvxCommand<int>(ToggleAssetTypeScheduled);

        public ICommand AssetTypeRunningCommand => new MvxCommand<int>(ToggleAssetTypeRunning);

        public ICommand AssetTypePausedCommand => new MvxCommand<int>(ToggleAssetTypePaused);

        public ICommand AssetTypeCompleteCommand => new MvxCommand<int>(ToggleAssetTypeComplete);

        /// <summary>
        /// Inspection type toggles follow the same pattern, keyed by inspection type id.
        /// </summary>
        private void ToggleInspectionTypeScheduled(int inspectionTypeID)
        {
            FilterInspectionTypeViewModel cachedInspectionType = SurveillanceInspectionTypes.FirstOrDefault(at => at.InspectionTypeID == inspectionTypeID);
            if (cachedInspectionType == null)
                return;

            cachedInspectionType.Scheduled = !cachedInspectionType.Scheduled;
        }

        private void ToggleInspectionTypeOpen(int inspectionTypeID)
        {
            FilterInspectionTypeViewModel cachedInspectionType = SurveillanceInspectionTypes.FirstOrDefault(at => at.InspectionTypeID == inspectionTypeID);
            if (cachedInspectionType == null)
                return;

            cachedInspectionType.Open = !cachedInspectionType.Open;
        }

        private void ToggleInspectionTypeComplete(int inspectionTypeID)
        {
            FilterInspectionTypeViewModel cachedInspectionType = SurveillanceInspectionTypes.FirstOrDefault(at => at.InspectionTypeID == inspectionTypeID);
            if (cachedInspectionType == null)
                return;

            cachedInspectionType.Complete = !cachedInspectionType.Complete;
        }

        public ICommand InspectionTypeScheduledCommand => new MvxCommand<int>(ToggleInspectionTypeScheduled);

        public ICommand InspectionTypeOpenCommand => new MvxCommand<int>(ToggleInspectionTypeOpen);

        public ICommand InspectionTypeCompleteCommand => new MvxCommand<int>(ToggleInspectionTypeComplete);

        /// <summary>
        /// Restores the defaults through the settings service, then rebuilds _filter from the
        /// settings, using the asset and inspection types of the current filter sorted by name, and
        /// reloads the screen from it. _changed is forced on so the reset filter is returned on
        /// close.
        /// </summary>
        private async Task Reset()
        {
            _settingsService.ResetInspectionFilteringToDefaults(_filter.AssetTypeFilters, _filter.SurveillanceInspectionTypeFilters);
            // With a role set, the assigned user goes back to the role id and the company or user
            // option is left as it is.
            _settingsService.InspectionAssignedUserId = _roleId;
            _settingsService.InspectionWorkflowItemCode = null;
            if (!_roleId.HasValue)
            {
                SelectedCompanyOrUser = null;
                CompanyOrUserEnabled = false;
            }
            // These setters run with _loading false, so they also write to settings. DateEnabled
            // false clears the saved date setting and all four bounds. With DateField now Open, it
            // also marks every asset type row Running and Paused.
            DateDuration = DateDuration.Today;
            DateField = InspectionDateField.Open;
            DateEnabled = false;

            // The Select is bound to the old filter's list object, so these ids still come from
            // the old filter after _filter is replaced below.
            IEnumerable<int> assetTypeIds = _filter.AssetTypeFilters.Select(atf => atf.AssetTypeID);
            List<AssetType> assetTypes = (await _assetTypeService.WhereAsync(assetType => assetTypeIds.Contains(assetType._id)))?.OrderBy(assetType => assetType.Name).ToList();

            IEnumerable<int> surveillanceInspectionTypeIds = _filter.SurveillanceInspectionTypeFilters.Select(sitf => sitf.InspectionTypeID);
            List<InspectionType> inspectionTypes = (await _inspectionTypeService.Repository.WhereAsync(it => surveillanceInspectionTypeIds.Contains(it._id)))?.OrderBy(it => it.Name).ToList();

            _filter = new InspectionFilter();
            IDbSettingService dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            // The new filter's NotContractIds and NotAssetIds come from the named database
            // settings, and NotInspectionTypeCategories holds Form and Container.
            _filter.NotContractIds = await dbSettingService.GetIDList("Preferred Contracts", "0");
            _filter.NotAssetIds = await dbSettingService.GetIDList("Preferred Assets", "0");
            _filter.NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory> { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container };
            await _filter.LoadFromSettings(_settingsService, assetTypes, inspectionTypes);
            // LoadFromFilter updates existing rows in place, so the row collections and their
            // handlers survive the reset.
            await LoadFromFilter(_filter);
            _changed = true;
            // Raises change notifications for every property, so the view rereads the whole
            // screen.
            await RaiseAllPropertiesChanged();

        }

        /// <summary>
        /// Gets the surveillance inspection types for the user's preferred contracts and keeps
        /// those the user's company may view. A type owned by another company also needs at least
        /// one inter-company permission entry marked Allowed. The permission calls are awaited one
        /// type at a time, so the cost grows with the number of types.
        /// </summary>
        private async Task<List<InspectionType>> LoadSurveillanceInspectionTypes()
        {
            IDbSettingService settings = Mvx.IoCProvider.Resolve<IDbSettingService>();
            var contracts = await _contractService.GetContracts(new ContractFilter() { CompanyId = App.CompanyID, UserId = App.UserID, FilterOutNotPreferred = true});
            List<int> contractIds = contracts.Select(contract => contract._id).ToList();
            List<InspectionType> inspectionTypes = await _inspectionTypeService.GetSurveillanceInspectionTypes(contractIds);

            List<InspectionType> surveillanceInspectionTypes = new List<InspectionType>();
            foreach (InspectionType inspectionType in inspectionTypes)
            {
                if (await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - View", false, "InspectionType", inspectionType._id))
                {
                    List<IInterCompanyPermission> permissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, null, "Device - View", true, "InspectionType", inspectionType._id);
                    if (inspectionType.CompanyID != App.CompanyID)
                        if (!permissions.Any(branch => branch.Allowed))
                            continue;
                    surveillanceInspectionTypes.Add(inspectionType);
                }
            }
            return surveillanceInspectionTypes;
        }

        /// <summary>
        /// Reports false while the collection has not been created yet.
        /// </summary>
        public bool HasSurveillanceTypes => (SurveillanceInspectionTypes?.Count ?? 0) > 0;

        public ThreadSafeObservableCollection<FilterAssetTypeViewModel> AssetTypes
        {
            get { return _assetTypes; }
            set { SetProperty(ref _assetTypes, value); }
        }
        private ThreadSafeObservableCollection<FilterAssetTypeViewModel> _assetTypes;

        /// <summary>
        /// Replacing the collection re-announces HasSurveillanceTypes. The CollectionChanged
        /// handler is attached in LoadFromFilter, not here.
        /// </summary>
        public ThreadSafeObservableCollection<FilterInspectionTypeViewModel> SurveillanceInspectionTypes
        {
            get { return _surveillanceInspectionTypes; }
            set
            {
                SetProperty(ref _surveillanceInspectionTypes, value);
                RaisePropertyChanged(() => HasSurveillanceTypes);
            }
        }
        private ThreadSafeObservableCollection<FilterInspectionTypeViewModel> _surveillanceInspectionTypes;

        /// <summary>
        /// Outside loading, turning dates on saves the current field and duration and computes the
        /// bounds. Turning them off clears the saved settings and all four bounds. In both cases
        /// the rows are widened for the current field: Open sets Running and Paused on every asset
        /// type row, and Completed sets Complete.
        /// </summary>
        public bool DateEnabled
        {
            get { return _dateEnabled; }
            set
            {
                SetProperty(ref _dateEnabled, value);
                if (!_loading)
                {
                    if (value)
                    {
                        _settingsService.InspectionDateDuration = _dateDuration;
                        _settingsService.InspectionDateField = _dateField;
                        SetFilterDateFields();
                    }
                    else
                    {
                        long? dateFromClear = null;
                        long? dateToClear = null;
                        _settingsService.InspectionDateDuration = null;
                        _settingsService.InspectionDateField = null;
                        _filter.CreatedDateFrom = _filter.CompletedDateFrom = dateFromClear;
                        _filter.CreatedDateTo = _filter.CompletedDateTo = dateToClear;
                    }
                    switch (DateField)
                    {
                        case InspectionDateField.Open:
                            foreach (FilterAssetTypeViewModel assetType in AssetTypes)
                            {
                                assetType.Running = true;
                                assetType.Paused = true;
                            }
                            break;
                        case InspectionDateField.Completed:
                            foreach (FilterAssetTypeViewModel assetType in AssetTypes)
                            {
                                assetType.Complete = true;
                            }
                            break;
                    }

                    _changed = true;
                }
            }
        }
        private bool _dateEnabled;

        public DateDuration DateDuration
        {
            get { return _dateDuration; }
            set
            {
                // The selection flags are re-announced even while loading, so the duration buttons
                // follow values set by LoadFilterDateFields or Reset.
                SetProperty(ref _dateDuration, value);
                if (!_loading)
                {
                    // The duration is saved and the bounds rebuilt only while DateEnabled is on.
                    if (_dateEnabled)
                    {
                        _settingsService.InspectionDateDuration = value;
                        SetFilterDateFields();
                    }
                    _changed = true;
                }

                RaisePropertyChanged(() => TodaySelected);
                RaisePropertyChanged(() => ThisWeekSelected);
                RaisePropertyChanged(() => ThisMonthSelected);
            }
        }
        private DateDuration _dateDuration;

        /// <summary>
        /// Like DateDuration, this saves the value and recomputes the bounds only while dates are
        /// on. The row widening, however, runs whenever the screen is not loading, even with dates
        /// off.
        /// </summary>
        public InspectionDateField DateField
        {
            get { return _dateField; }
            set
            {
                SetProperty(ref _dateField, value);
                if (!_loading)
                {
                    if (_dateEnabled)
                    {
                        _settingsService.InspectionDateField = value;
                        SetFilterDateFields();
                    }
                    _changed = true;
                    switch (DateField)
                    {
                        case InspectionDateField.Open:
                            foreach (FilterAssetTypeViewModel assetType in AssetTypes)
                            {
                                assetType.Running = true;
                                assetType.Paused = true;
                            }
                            break;
                        case InspectionDateField.Completed:
                            foreach (FilterAssetTypeViewModel assetType in AssetTypes)
                            {
                                assetType.Complete = true;
                            }
                            break;
                    }
                }

                // Re-announced on every set, loading included, so the field buttons always match.
                RaisePropertyChanged(() => OpenSelected);
                RaisePropertyChanged(() => CompletedSelected);
            }
        }
        private InspectionDateField _dateField;

        public ICommand OpenDateFieldSelectedCommand => new MvxCommand(() => DateField = InspectionDateField.Open);

        public ICommand CompletedDateFieldSelectedCommand => new MvxCommand(() => DateField = InspectionDateField.Completed);

        public bool OpenSelected => DateField == InspectionDateField.Open;

        public bool CompletedSelected => DateField == InspectionDateField.Completed;

        public ICommand TodayDurationSelectedCommand => new MvxCommand(() => DateDuration = DateDuration.Today);

        public ICommand ThisWeekDurationSelectedCommand => new MvxCommand(() => DateDuration = DateDuration.ThisWeek);

        public ICommand ThisMonthDurationSelectedCommand => new MvxCommand(() => DateDuration = DateDuration.ThisMonth);

        /// <summary>
        /// Goes through the DateEnabled setter, so the bounds, settings and row statuses update at
        /// once.
        /// </summary>
        public ICommand DateToggleCommand => new MvxCommand(() => DateEnabled = !DateEnabled);

        /// <summary>
        /// Goes through the CompanyOrUserEnabled setter, which updates the filter and settings
        /// outside loading.
        /// </summary>
        public ICommand AssignedToUserToggleCommand => new MvxCommand(() => CompanyOrUserEnabled = !CompanyOrUserEnabled);

        public bool TodaySelected => DateDuration == DateDuration.Today;

        public bool ThisWeekSelected => DateDuration == DateDuration.ThisWeek;

        public bool ThisMonthSelected => DateDuration == DateDuration.ThisMonth;

        /// <summary>
        /// Also refreshes CompanyOrUserDisabled, which depends on the count, and the array form.
        /// </summary>
        public List<CompanyOrSystemUser> CompaniesAndUsers
        {
            get { return _companiesAndUsers; }
            set
            {
                SetProperty(ref _companiesAndUsers, value);
                RaisePropertyChanged(() => CompanyOrUserDisabled);
                RaisePropertyChanged(() => CompaniesAndUsersArray);
            }
        }
        private List<CompanyOrSystemUser> _companiesAndUsers;

        /// <summary>
        /// Builds a new array on every read.
        /// </summary>
        public CompanyOrSystemUser[] CompaniesAndUsersArray => CompaniesAndUsers?.ToArray();

        /// <summary>
        /// _changed is computed before SetProperty because it compares against the old value.
        /// Outside loading, the filter and settings are then updated from the current selection.
        /// </summary>
        public bool CompanyOrUserEnabled
        {
            get { return _companyOrUserEnabled; }
            set
            {
                _changed = _changed || _companyOrUserEnabled != value;
                SetProperty(ref _companyOrUserEnabled, value);
                if (!_loading)
                {
                    SetUserAndCompanyInFilteringAndSettings();
                }
                RaisePropertyChanged(() => CompanyOrUserDisabled);
            }
        }
        private bool _companyOrUserEnabled;

        public bool CompanyOrUserAllowed
        {
            get { return _companyOrUserAllowed; }
            set { SetProperty(ref _companyOrUserAllowed, value); }
        }


        /// <summary>
        /// Starts true. Initialize overwrites it from the permission check and RoleID.
        /// </summary>
        private bool _companyOrUserAllowed = true;


        /// <summary>
        /// Writes the same ids to settings and to the filter. When the option is off, all four
        /// become null. When it is on, each side takes the id of the matching part of the
        /// selection, or null where that part is missing.
        /// </summary>
        private void SetUserAndCompanyInFilteringAndSettings()
        {
            _settingsService.InspectionAssignedUserId = CompanyOrUserEnabled ? SelectedCompanyOrUser?.SystemUser?._id : null;
            _settingsService.InspectionAssignedCompanyId = CompanyOrUserEnabled ? SelectedCompanyOrUser?.Company?._id : null;

            _filter.AssignedUserID = CompanyOrUserEnabled ? SelectedCompanyOrUser?.SystemUser?._id : null;
            _filter.AssignedCompanyId = CompanyOrUserEnabled ? SelectedCompanyOrUser?.Company?._id : null;
        }

        /// <summary>
        /// Checks for a change against the old reference before storing, as CompanyOrUserEnabled
        /// does, and refreshes the display name on every set.
        /// </summary>
        public CompanyOrSystemUser SelectedCompanyOrUser
        {
            get { return _selectedCompanyOrUser; }
            set
            {
                _changed = _changed || _selectedCompanyOrUser != value;
                SetProperty(ref _selectedCompanyOrUser, value);
                if (!_loading)
                {
                    SetUserAndCompanyInFilteringAndSettings();
                }
                RaisePropertyChanged(() => SelectedCompanyOrUserName);
            }
        }
        private CompanyOrSystemUser _selectedCompanyOrUser;

        /// <summary>
        /// The picker counts as disabled with at most one entry, when the option is off, or when it
        /// is not allowed. If CompaniesAndUsers is null, the lifted comparison null &lt;= 1 is
        /// false, so only the other two conditions decide.
        /// </summary>
        public bool CompanyOrUserDisabled => CompaniesAndUsers?.Count <= 1 || !CompanyOrUserEnabled || !CompanyOrUserAllowed;

        /// <summary>
        /// Shows the signed-in user's own entry as Current User with the entry's ToString in
        /// parentheses. Every other entry uses ToString alone.
        /// </summary>
        public string SelectedCompanyOrUserName
        {
            get
            {
                string name = SelectedCompanyOrUser?.ToString();
                if (SelectedCompanyOrUser?.SystemUser?._id == App.UserID)
                    return $"Current User ({name})";
                else
                    return name;
            }
        }

        /// <summary>
        /// Also refreshes the array form used by the view.
        /// </summary>
        public List<WorkflowItem> WorkflowItems
        {
            get { return _workflowItems; }
            set
            {
                SetProperty(ref _workflowItems, value);
                RaisePropertyChanged(() => WorkflowItemsArray);
            }
        }
        private List<WorkflowItem> _workflowItems;

        public WorkflowItem[] WorkflowItemsArray => WorkflowItems?.ToArray();

        /// <summary>
        /// _changed is set only when the value actually flips, and WorkflowDisabled is re-announced
        /// on every set.
        /// </summary>
        public bool WorkflowEnabled
        {
            get
            {
                return _workflowEnabled;
            }
            set
            {
                _changed = _changed ||  _workflowEnabled != value;
                SetProperty(ref _workflowEnabled, value);
                RaisePropertyChanged(() => WorkflowDisabled);
                // Turning the option off clears the code. Turning it back on restores the code of
                // the item still shown; while loading, it is left for the selection that follows.
                if (!value)
                {
                    _filter.WorkflowItemCode = null;
                    _settingsService.InspectionWorkflowItemCode = null;
                }
                else if (!_loading)
                {
                    _filter.WorkflowItemCode = _selectedWorkflowItem?.Code;
                    _settingsService.InspectionWorkflowItemCode = _selectedWorkflowItem?.Code;
                }
            }
        }
        private bool _workflowEnabled;

        public bool WorkflowDisabled => !WorkflowEnabled;

        /// <summary>
        /// Set by PopulateWorkflowItems from whether any workflow items exist.
        /// </summary>
        public bool WorkflowAllowed
        {
            get { return _workflowAllowed; }
            set { SetProperty(ref _workflowAllowed, value); }
        }
        private bool _workflowAllowed;


        /// <summary>
        /// Unlike the other setters, this writes the code to the filter and settings even while
        /// loading, and a null selection clears it. It does not check WorkflowEnabled, so a
        /// selection made while the option is off still stores its code.
        /// </summary>
        public WorkflowItem SelectedWorkflowItem
        {
            get { return _selectedWorkflowItem; }
            set
            {
                bool changed = value != _selectedWorkflowItem;
                _changed = _changed || changed;
                SetProperty(ref _selectedWorkflowItem, value);
                _filter.WorkflowItemCode = _selectedWorkflowItem?.Code;
                _settingsService.InspectionWorkflowItemCode = _selectedWorkflowItem?.Code;
            }
        }
        private WorkflowItem _selectedWorkflowItem;

        public ICommand WorkflowItemSelectedCommand => new MvxCommand<WorkflowItem>(WorkflowItemSelected);

        /// <summary>
        /// Flips WorkflowEnabled through its setter, which clears the code or restores it from the
        /// current selection.
        /// </summary>
        public ICommand WorkflowItemCheckedCommand => new MvxCommand(() => WorkflowEnabled = !WorkflowEnabled);

    }
}
