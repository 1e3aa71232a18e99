/*
 * Edits a job and capital work filter on a screen that MvvmCross opens with a
 * JobAndCapitalWorkFilter and closes with either the edited filter or null. Prepare stores the
 * incoming filter. Initialize reads permissions and the role ID, loads the workflow items and the
 * assignable companies and users, and only then copies the filter into the bindable properties
 * through LoadFromFilter. Most property setters write each change twice, once to the settings
 * service and once to _filter, and mark the screen as changed. Close hands back _filter only when
 * something changed; Reset rebuilds _filter from default settings and reloads it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Settings;
using NormeTix.ViewModels.DropDown;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The navigation result is either _filter or null; the view binds to the dropdown, job type
    /// rows and commands declared below.
    /// </summary>
    public class JobFilterViewModel : MvxViewModel<JobAndCapitalWorkFilter, JobAndCapitalWorkFilter>, IClosableViewModel
    {
        private readonly ICompanyOrSystemUserService _companyOrUserService;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWorkflowItemService _workflowItemService;

        /// <summary>
        /// Filter being edited. LoadFromFilter replaces it with the parameter, and Reset replaces
        /// it with a new filter built from settings.
        /// </summary>
        private JobAndCapitalWorkFilter _filter;
        /// <summary>
        /// True while LoadFromFilter runs. The workflow and assignee setters check it and skip
        /// writing to settings and filter, but the other setters still write during a load.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set by almost every setter. Initialize clears it at the end, and CloseCommandAction
        /// reads it to decide whether to return the filter.
        /// </summary>
        private bool _changed;
        private JobAndCapitalWorkFilter _parameter;
        /// <summary>
        /// Null when the user may see jobs assigned to others; otherwise the current user ID, which
        /// then overrides any chosen user in the filter. The capital work field below works the
        /// same way.
        /// </summary>
        private int? _jobAssignToUserIdLocked = null;
        private int? _capitalWorkAssignToUserIdLocked = null;
        private int? _roleId;
        /// <summary>
        /// These enable flags come from the incoming filter and the contract settings, and feed the
        /// Show...Filter properties near the end.
        /// </summary>
        private bool _enableJobFiltering = false;
        private bool _enableHazard = false;
        private bool _enableDefect = false;
        private bool _enableProvisional = false;
        private bool _enableProgrammed = false;
        private bool _enablePriorities = false;
        private bool _capitalWorksOpen;
        private bool _capitalWorksInProgress;
        private bool _capitalWorksCompleted;
        private bool _priorityLow;
        private bool _priorityMedium;
        private bool _priorityHigh;
        private bool _priorityUrgent;
        private bool _flagged;
        private bool _distanceFromMeEnabled;
        private int _distanceFromMe;
        private ThreadSafeObservableCollection<JobFilterJobTypeViewModel> _jobTypeFilterViewModels = new ThreadSafeObservableCollection<JobFilterJobTypeViewModel>();
        private bool _dateEnabled;
        private JobDateField _dateField;
        private DateDuration _dateDuration;
        private List<WorkflowItem> _workflowItems;
        private bool _workflowEnabled;
        private bool _workflowAllowed;
        private WorkflowItem _selectedWorkflowItem;
        /// <summary>
        /// Each dropdown entry is keyed as "C" plus a company ID or "U" plus a user ID, so company
        /// 5 ("C5") and user 5 ("U5") get different keys.
        /// </summary>
        public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; } = new TextDropDownFilterViewModel<string, CompanyOrSystemUser>(
                u => u.Company == null ? $"U{u.SystemUser?._id}" : $"C{u.Company._id}"
        );
        private List<CompanyOrSystemUser> _companiesAndUsers;
        private bool _assignedToUserEnabled;
        private bool _assignedToUserAllowed = true;
        private CompanyOrSystemUser _selectedCompanyOrUser;
        private List<ContractSetting> _contractSettings;
        public JobFilterViewModel(ICompanyOrSystemUserService companyOrUserService, IDbSettingService dbSettingsService,
            IMvxNavigationService navigationService, IPermissionsService permissionsService, ISettingsService settingsService,
            IWorkflowItemService workflowItemService)
        {
            _companyOrUserService = companyOrUserService;
            _dbSettingsService = dbSettingsService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _workflowItemService = workflowItemService;

            // Used until LoadFromFilter assigns the parameter. PopulateWorkflowItems and
            // PopulateUsersAndCompanies read this object when Initialize calls them.
            _filter = new JobAndCapitalWorkFilter();
        }

        public override void Prepare(JobAndCapitalWorkFilter parameter)
        {
            base.Prepare();
            // The parameter is only stored here; Initialize does the loading because it needs
            // awaited service calls.
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The contract settings and the two enable flags must be set before LoadFromFilter,
            // which reads them to build job type rows, clamp the capital work flags and decide
            // visibility.
            ContractSettings = _parameter.ContractSettings;
            _enableJobFiltering = _parameter.EnableJobFiltering;
            ShowCapitalWorksFilter = _parameter.EnableCapitalWorkFiltering;
            _roleId = await _dbSettingsService.GetIntValue("RoleID");
            // Each permission check yields null when viewing others is allowed, and the current
            // user ID otherwise, which pins that half of the filter to the user.
            _jobAssignToUserIdLocked =
                await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others") ? null : (int?)App.UserID;
            _capitalWorkAssignToUserIdLocked =
                await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Others") ? null : (int?)App.UserID;
            // The assignee picker is allowed when at least one of jobs or capital work may show
            // others' assignments and no role ID is stored. Example: jobs locked, capital work
            // open and role ID null gives true.
            AssignedToUserAllowed = (_jobAssignToUserIdLocked == null ||
                                    _capitalWorkAssignToUserIdLocked == null) &&
                                    _roleId == null;

            // Both lists must exist before LoadFromFilter, which selects items out of them. Any
            // selection made here is based on the constructor's filter, and LoadFromFilter makes
            // it again from the parameter.
            await PopulateWorkflowItems();
            await PopulateUsersAndCompanies();

            LoadFromFilter(_parameter);

            // Setters run during loading set _changed, so it is cleared here; closing without any
            // edit then returns null.
            _changed = false;
        }

        private void LoadFromFilter(JobAndCapitalWorkFilter filter)
        {
            _loading = true;
            _filter = filter;
            var inspectionTypes = new List<JobFilterJobTypeViewModel>();

            // With job filtering off, the job type list is emptied instead of keeping old rows.
            if (_enableJobFiltering)
                foreach (var jobTypeSubFilter in filter.JobTypeFilters)
                    inspectionTypes.Add(new JobFilterJobTypeViewModel(jobTypeSubFilter, _settingsService));
            JobTypeFilterViewModels.ReplaceWith(inspectionTypes);
            // Capital work flags are forced to false when the capital work filter is hidden, and
            // the setters then write that false back to the settings and the filter.
            CapitalWorksOpen = (filter.ShowCapitalWorksOpen ?? false) && ShowCapitalWorksFilter;
            CapitalWorksInProgress = (filter.ShowCapitalWorksInProgress ?? false) && ShowCapitalWorksFilter;
            CapitalWorksCompleted = (filter.ShowCapitalWorksCompleted ?? false) && ShowCapitalWorksFilter;
            PriorityLow = filter.PriorityLow ?? false;
            PriorityMedium = filter.PriorityMedium ?? false;
            PriorityHigh = filter.PriorityHigh ?? false;
            PriorityUrgent = filter.PriorityUrgent ?? false;

            // An assignee is selected only when the job and capital work assignments match (a
            // capital work user locked to the current user matches any job user). A company match
            // is checked before a user match. Mixed assignments leave the current selection
            // unchanged.
            if (filter.JobAssignedToCompanyId == filter.CapitalWorkAssignedToCompanyId && filter.JobAssignedToCompanyId != null)
                SelectUserOrCompany(filter.JobAssignedToCompanyId, null);
            else if ((filter.JobAssignedToUserId == filter.CapitalWorkAssignedToUserId || _capitalWorkAssignToUserIdLocked != null) && filter.JobAssignedToUserId != null)
                SelectUserOrCompany(null, filter.JobAssignedToUserId);
            // The checkbox is ticked exactly when an entry ended up selected, either here or by
            // PopulateUsersAndCompanies.
            AssignedToUserEnabled = SelectedCompanyOrUser != null;

            // If the code matches no loaded item, null is selected, and the SelectedWorkflowItem
            // setter then clears the code in the filter and settings while WorkflowEnabled stays
            // true.
            if (filter.WorkflowItemCode != null)
            {
                WorkflowEnabled = true;
                SelectedWorkflowItem = WorkflowItems.FirstOrDefault(wi => wi.Code == filter.WorkflowItemCode);
            }
            else
            {
                WorkflowEnabled = false;
                SelectedWorkflowItem = null;
            }

            // Backing fields are set directly so that loading writes no settings and marks no
            // change; the notifications are raised by hand. A missing distance shows 1000 with the
            // toggle off.
            _distanceFromMeEnabled = filter.DistanceFromMe != null;
            _distanceFromMe = filter.DistanceFromMe ?? 1000;
            RaisePropertyChanged(() => DistanceFromMeFormatted);
            RaisePropertyChanged(() => DistanceFromMeEnabled);
            RaisePropertyChanged(() => DistanceFromMe);

            Flagged = filter.FlaggedToMe ?? false;
            LoadFilterDateFields(filter);

            // Visibility is recomputed on every load, including the one run by Reset.
            DetermineFilterVisibility();

            _loading = false;
        }

        /// <summary>
        /// The enable flags are only ever ORed, so a flag that any setting turns on stays on for
        /// the life of this view model, even across reloads. Only the exact string "true" turns a
        /// flag on, and unlisted names are ignored. ContractSettings must be non-null here.
        /// </summary>
        private void DetermineFilterVisibility()
        {
            foreach (var contractSetting in ContractSettings)
            {
                switch (contractSetting.Name)
                {
                    case "ShowHazard":
                        _enableHazard |= contractSetting.Value == "true";
                        break;
                    case "ShowDefect":
                        _enableDefect |= contractSetting.Value == "true";
                        break;
                    case "ShowProvisional":
                        _enableProvisional |= contractSetting.Value == "true";
                        break;
                    case "ShowProgrammed":
                        _enableProgrammed |= contractSetting.Value == "true";
                        break;
                    case "ShowPriority":
                        _enablePriorities |= contractSetting.Value == "true";
                        break;
                }
            }

            RaisePropertyChanged(() => ShowHazardFilter);
            RaisePropertyChanged(() => ShowDefectFilter);
            RaisePropertyChanged(() => ShowProvisionalFilter);
            RaisePropertyChanged(() => ShowProgrammedFilter);
            RaisePropertyChanged(() => ShowPriorityFilter);
        }

        private void LoadFilterDateFields(JobAndCapitalWorkFilter parameter)
        {
            bool shouldLoad = false;
            // Converts a stored range back to the nearest duration button, treating the longs as
            // milliseconds as TimeUtility.MillisecondsPerDay implies. Ranges built by
            // SetFilterDateFields map back exactly: Today spans one day less 1 ms and ThisWeek
            // seven days less 1 ms. ThisMonth spans 28 to 31 days less 1 ms, which is always more
            // than seven days.
            DateDuration GetDurationValue(long fromDate, long toDate)
            {
                var length = toDate - fromDate;
                if (length <= TimeUtility.MillisecondsPerDay) 
                { 
                    return DateDuration.Today; 
                }
                else if (length <= TimeUtility.MillisecondsPerDay * 7L)
                {
                    return DateDuration.ThisWeek;
                }
                else
                {
                    return DateDuration.ThisMonth;
                }
            };

            // Created, completed and due ranges are tried in that order, and the first complete
            // pair wins; a pair with only one end set is ignored. Fields are written directly, so
            // the DateField and DateDuration setters, with their settings writes and range
            // rebuild, do not run.
            if (parameter.CreatedDateFrom != null && parameter.CreatedDateTo != null)
            {
                _dateField = JobDateField.Open;
                _dateDuration = GetDurationValue((long)parameter.CreatedDateFrom, (long)parameter.CreatedDateTo);
                shouldLoad = true;
            }
            else if (parameter.CompletedDateFrom != null && parameter.CompletedDateTo != null)
            {
                _dateField = JobDateField.Completed;
                _dateDuration = GetDurationValue((long)parameter.CompletedDateFrom, (long)parameter.CompletedDateTo);
                shouldLoad = true;
            }
            else if (parameter.DueDateFrom != null && parameter.DueDateTo != null)
            {
                _dateField = JobDateField.Due;
                _dateDuration = GetDurationValue((long)parameter.DueDateFrom, (long)parameter.DueDateTo);
                shouldLoad = true;
            }

            // DateEnabled is always raised, but the field and duration notifications only fire
            // when a range was found; otherwise the previous selections stay on screen.
            _dateEnabled = shouldLoad;
            if (shouldLoad)
            {
                RaisePropertyChanged(() => DateField);
                RaisePropertyChanged(() => OpenSelected);
                RaisePropertyChanged(() => DueSelected);
                RaisePropertyChanged(() => CompletedSelected);
                RaisePropertyChanged(() => DateDuration);
                RaisePropertyChanged(() => TodaySelected);
                RaisePropertyChanged(() => ThisWeekSelected);
                RaisePropertyChanged(() => ThisMonthSelected);
            }
            RaisePropertyChanged(() => DateEnabled);
        }

        /// <summary>
        /// Clears all six date bounds, then writes one pair for _dateField over the period that
        /// _dateDuration picks, computed from DateTime.Today in local time. The duration switch
        /// calls the setters that the field switch assigns, so _dateField must be one of the three
        /// listed values.
        /// </summary>
        private void SetFilterDateFields()
        {
            Action<long> dateFromSetter = null;
            Action<long> dateToSetter = null;
            _filter.CreatedDateFrom = null;
            _filter.CreatedDateTo = null;
            _filter.CompletedDateFrom = null;
            _filter.CompletedDateTo = null;
            _filter.DueDateFrom = null;
            _filter.DueDateTo = null;

            switch (_dateField)
            {
                case JobDateField.Open:
                    dateFromSetter = (value) => _filter.CreatedDateFrom = value;
                    dateToSetter = (value) => _filter.CreatedDateTo = value;
                    break;
                case JobDateField.Completed:
                    dateFromSetter = (value) => _filter.CompletedDateFrom = value;
                    dateToSetter = (value) => _filter.CompletedDateTo = value;
                    break;
                case JobDateField.Due:
                    dateFromSetter = (value) => _filter.DueDateFrom = value;
                    dateToSetter = (value) => _filter.DueDateTo = value;
                    break;
            }
            // Each range ends 1 ms before the next period starts, which makes the end bound
            // inclusive.
            switch (_dateDuration)
            {
                case DateDuration.Today:
                    dateFromSetter(DateTime.Today.ToLong());
                    dateToSetter(DateTime.Today.AddDays(1).AddMilliseconds(-1).ToLong());
                    break;
                case DateDuration.ThisWeek:
                    // Weeks start on Monday. DayOfWeek counts Sunday as 0, so Sunday steps back 6
                    // days and any other day steps back (value - 1). Example: Wednesday (3) steps
                    // back 2 days to Monday.
                    int dayOffset = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? 6 : ((int)DateTime.Today.DayOfWeek - 1);
                    var weekStart = DateTime.Today.AddDays(-dayOffset);
                    dateFromSetter(weekStart.ToLong());
                    dateToSetter(weekStart.AddDays(7).AddMilliseconds(-1).ToLong()); // sunday
                    break;
                case DateDuration.ThisMonth:
                    // Steps back (Day - 1) days to the 1st; on day 17 it steps back 16. Adding the
                    // month's day count reaches the 1st of the next month, and removing 1 ms gives
                    // the last moment of this month.
                    var monthStart = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
                    var monthEnd = monthStart.AddDays(DateTime.DaysInMonth(monthStart.Year, monthStart.Month)).AddMilliseconds(-1);

                    dateFromSetter(monthStart.ToLong());
                    dateToSetter(monthEnd.ToLong());
                    break;
            }
        }

        public async Task PopulateWorkflowItems()
        {
            // Loads items for both the capital work and the job type workflow settings, so one
            // list serves jobs and capital works.
            var allItems = await _workflowItemService.GetWorkflowItems(new List<string>
                {WorkflowViewModel.WorkflowContractSetting.CapitalWorkWorkflowId, WorkflowViewModel.WorkflowContractSetting.WorkflowIDForJobType});
            // Items that share both Code and Name collapse to the first one returned. Items with
            // the same Code but different Names remain separate entries.
            WorkflowItems = allItems.GroupBy(wi => new {wi.Code, wi.Name})
                .Select(g => g.Take(1).ToList().FirstOrDefault())
                .ToList();
            // With no items the workflow filter is not allowed and the selection is cleared, which
            // also clears the stored code through the SelectedWorkflowItem setter.
            if (WorkflowItems.Count == 0)
            {
                WorkflowAllowed = false;
                SelectedWorkflowItem = null;
            }
            else
            {
                WorkflowAllowed = true;
                if (_filter.WorkflowItemCode != null)
                    SelectedWorkflowItem = WorkflowItems.FirstOrDefault(wi => wi.Code == _filter.WorkflowItemCode);
            }
        }

        public void WorkflowItemSelected(WorkflowItem workflowItem)
        {
            SelectedWorkflowItem = workflowItem;
        }

        public async Task PopulateUsersAndCompanies()
        {
            var filter = new CompanyOrSystemUserFilter
            {
                HasAdministrator = true,
                ShowMyCompany = true,
                ShowSelfIfNotShowInList = true,
            };

            var companiesAndUsers = await _companyOrUserService.GetCompaniesOrUsers(filter);

            // Moves the current user to the front, so that index 0, the fallback of
            // SelectUserOrCompany, is the current user whenever the service returned one.
            var self = companiesAndUsers.FirstOrDefault(companyOrUser => companyOrUser.SystemUser?._id == App.UserID);
            if (self != null)
            {
                companiesAndUsers.Remove(self);
                companiesAndUsers.Insert(0, self);
            }

            CompaniesAndUsers = companiesAndUsers;

            // Skipped on an empty list, which SelectUserOrCompany cannot index. The order here is
            // user, then company, then _roleId looked up among the user entries; LoadFromFilter
            // checks company first.
            if (CompaniesAndUsers.Count > 0)
            {
                if (_filter.JobAssignedToUserId != null && (_filter.JobAssignedToUserId == _filter.CapitalWorkAssignedToUserId || _capitalWorkAssignToUserIdLocked != null))
                    SelectUserOrCompany(null, _filter.JobAssignedToUserId);
                else if (_filter.JobAssignedToCompanyId != null && _filter.JobAssignedToCompanyId == _filter.CapitalWorkAssignedToCompanyId)
                    SelectUserOrCompany(_filter.JobAssignedToCompanyId, null);
                else if (_roleId != null)
                    SelectUserOrCompany(null, _roleId, 0);
            }
        }

        /// <summary>
        /// FindIndex gives -1 when nothing matches and Math.Max turns that into 0, so an unknown ID
        /// selects the first entry instead of failing. With both IDs null, defaultIndex is used.
        /// CompaniesAndUsers must be non-empty, because index 0 is read without a count check.
        /// </summary>
        private void SelectUserOrCompany(int? companyId, int? userId, int defaultIndex = 0)
        {
            int index = defaultIndex;
            if (companyId != null)
                index = Math.Max(0, CompaniesAndUsers.ToList().FindIndex(companyOrUser => companyOrUser.Company?._id == companyId));
            else if (userId != null)
                index = Math.Max(0, CompaniesAndUsers.ToList().FindIndex(companyOrUser => companyOrUser.SystemUser?._id == userId));
            SelectedCompanyOrUser = CompaniesAndUsers[index];
        }

        public void CompanyOrUserSelected(CompanyOrSystemUser companyOrUser)
        {
            SelectedCompanyOrUser = companyOrUser;
        }

        /// <summary>
        /// Settings keep the raw choice, while the filter uses the lock when one is set. Example:
        /// with jobs locked to user 7 and user 12 chosen, settings get 12 and the job user is 7.
        /// The capital work user is 12 if capital work is not locked. Company IDs go to both halves
        /// unchanged.
        /// </summary>
        private void SetUserAndCompanyInSettingsAndFilter(int? companyId, int? userId)
        {
            _settingsService.ShowJobsAssignedToUserID = userId;
            _settingsService.ShowJobsAssignedToCompanyID = companyId;

            _filter.JobAssignedToUserId = _jobAssignToUserIdLocked ?? userId;
            _filter.JobAssignedToCompanyId = companyId;
            _filter.CapitalWorkAssignedToUserId =  _capitalWorkAssignToUserIdLocked ?? userId;
            _filter.CapitalWorkAssignedToCompanyId = companyId;
        }

        public async Task CloseCommandAction()
        {
            // Job type rows keep their own change flags, so they are combined here rather than in
            // a setter.
            _changed |= JobTypeFilterViewModels?.Any(inspectionType => inspectionType.Changed) ?? false;

            // Records whether an explicitly chosen assignee is in effect, apart from the role.
            _settingsService.ShowJobsAssignedToUserIDSeparateFromRole = AssignedToUserEnabled && SelectedCompanyOrUser != null;

            // Null tells the caller that nothing changed; otherwise the caller receives _filter,
            // the object the setters have been writing to.
            await _navigationService.Close(this, _changed ? _filter : null);
        }

        private async Task Reset()
        {
            // The current job type filters are captured before _filter is replaced, so the
            // settings reset and the new filter both use the same job types.
            var filterTypes = _filter.JobTypeFilters;

            _settingsService.ResetJobFilteringToDefaults(filterTypes);
            
            // Assignee settings go back to the role ID, which may be null.
            _settingsService.InspectionAssignedUserId = _roleId;
            _settingsService.ShowJobsAssignedToUserID = _roleId;
            _settingsService.JobWorkflowItemCode = null;
            // With a role, the current selection stays on screen. Without one, it is cleared and
            // the checkbox is turned off, and because _loading is false these setters write null
            // assignee values to the settings and to the old filter.
            if (_roleId == null)
            {
                SelectedCompanyOrUser = null;
                AssignedToUserEnabled = false;
            }

            // These setters run before the new filter is built, so their settings writes are
            // already in place when LoadFromSettings receives the settings service. DateEnabled is
            // set last, so turning it off clears the range after the field and duration were set.
            DistanceFromMe = 1000;
            DistanceFromMeEnabled = false;

            DateDuration = DateDuration.Today;
            DateField = JobDateField.Open;
            DateEnabled = false;

            _filter = new JobAndCapitalWorkFilter();
            _filter.LoadFromSettings(_settingsService, filterTypes);
            var dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            // Exclusion lists for contracts, councils and assets are read from database settings
            // after LoadFromSettings has run.
            _filter.NotContractIds = await dbSettingService.GetIDList("Preferred Contracts", "0");
            _filter.NotCouncilIds = await dbSettingService.GetIDList("Preferred Councils", "0");
            _filter.NotAssetIds = await dbSettingService.GetIDList("Preferred Assets", "0");

            // Reloads the screen from the new filter. _changed is then set explicitly, so the
            // caller always receives the reset filter.
            LoadFromFilter(_filter);
            _changed = true;
            // Refreshes every binding, including values that were set through backing fields.
            await RaiseAllPropertiesChanged();
        }

        public ThreadSafeObservableCollection<JobFilterJobTypeViewModel> JobTypeFilterViewModels
        {
            get { return _jobTypeFilterViewModels; }
            set
            {
                SetProperty(ref _jobTypeFilterViewModels, value);
            }
        }

        /// <summary>
        /// Each toggle setter below follows one pattern. SetProperty raises a notification only on
        /// a real change, but the settings write, the filter write and _changed happen on every
        /// assignment, including those from LoadFromFilter.
        /// </summary>
        public bool CapitalWorksOpen
        {
            get { return _capitalWorksOpen; }
            set
            {
                SetProperty(ref _capitalWorksOpen, value);
                _settingsService.ShowCapitalWorksOpen = value;
                _filter.ShowCapitalWorksOpen = value;
                _changed = true;
            }
        }

        public bool CapitalWorksInProgress
        {
            get { return _capitalWorksInProgress; }
            set
            {
                SetProperty(ref _capitalWorksInProgress, value);
                _settingsService.ShowCapitalWorksInProgress = value;
                _filter.ShowCapitalWorksInProgress = value;
                _changed = true;
            }
        }

        public bool CapitalWorksCompleted
        {
            get { return _capitalWorksCompleted; }
            set
            {
                SetProperty(ref _capitalWorksCompleted, value);
                _settingsService.ShowCapitalWorksCompleted = value;
                _filter.ShowCapitalWorksCompleted = value;
                _changed = true;
            }
        }

        public bool PriorityLow
        {
            get { return _priorityLow; }
            set
            {
                SetProperty(ref _priorityLow, value);
                _settingsService.ShowJobsPriorityLow = value;
                _filter.PriorityLow = value;
                _changed = true;
            }
        }
        public bool PriorityMedium
        {
            get { return _priorityMedium; }
            set
            {
                SetProperty(ref _priorityMedium, value);
                _settingsService.ShowJobsPriorityMedium = value;
                _filter.PriorityMedium = value;
                _changed = true;
            }
        }
        public bool PriorityHigh
        {
            get { return _priorityHigh; }
            set
            {
                SetProperty(ref _priorityHigh, value);
                _settingsService.ShowJobsPriorityHigh = value;
                _filter.PriorityHigh = value;
                _changed = true;
            }
        }
        public bool PriorityUrgent
        {
            get { return _priorityUrgent; }
            set
            {
                SetProperty(ref _priorityUrgent, value);
                _settingsService.ShowJobsPriorityUrgent = value;
                _filter.PriorityUrgent = value;
                _changed = true;
            }
        }

        public bool Flagged
        {
            get { return _flagged; }
            set
            {
                SetProperty(ref _flagged, value);
                _settingsService.ShowJobsFlagged = value;
                _filter.FlaggedToMe = value;
                _changed = true;
            }
        }

        /// <summary>
        /// Switching on copies the current distance into the settings and the filter. Switching off
        /// stores null but keeps _distanceFromMe for when it is switched back on.
        /// </summary>
        public bool DistanceFromMeEnabled
        {
            get { return _distanceFromMeEnabled; }
            set
            {
                SetProperty(ref _distanceFromMeEnabled, value);
                if (value)
                {
                    _settingsService.JobDistanceFromMe = _distanceFromMe;
                    _filter.DistanceFromMe = _distanceFromMe;
                }
                else
                {
                    _settingsService.JobDistanceFromMe = null;
                    _filter.DistanceFromMe = null;
                }
                _changed = true;
            }
        }

        /// <summary>
        /// While the toggle is off, the value is kept locally and the settings and filter stay
        /// null.
        /// </summary>
        public int DistanceFromMe
        {
            get { return _distanceFromMe; }
            set
            {
                SetProperty(ref _distanceFromMe, value);
                _settingsService.JobDistanceFromMe = DistanceFromMeEnabled ? (int?)value : null;
                _filter.DistanceFromMe = DistanceFromMeEnabled ? (int?)value : null;
                _changed = true;
                RaisePropertyChanged(() => DistanceFromMeFormatted);
            }
        }

        /// <summary>
        /// The n0 format adds group separators and no decimals, so 1000 shows as 1,000m under a
        /// culture that uses commas.
        /// </summary>
        public string DistanceFromMeFormatted => $"{_distanceFromMe:n0}m";

        /// <summary>
        /// Turning on stores the current field and duration and builds the range. Turning off
        /// clears the settings and all six filter bounds.
        /// </summary>
        public bool DateEnabled
        {
            get { return _dateEnabled; }
            set
            {
                SetProperty(ref _dateEnabled, value);
                if (value)
                {
                    _settingsService.JobDateDuration = _dateDuration;
                    _settingsService.JobDateField = _dateField;
                    SetFilterDateFields();
                }
                else
                {
                    _settingsService.JobDateDuration = null;
                    _settingsService.JobDateField = null;
                    _filter.DueDateFrom = _filter.DueDateTo =
                        _filter.CreatedDateFrom = _filter.CreatedDateTo =
                        _filter.CompletedDateFrom = _filter.CompletedDateTo = null;
                }
                _changed = true;
            }
        }

        /// <summary>
        /// The settings are updated even when the date filter is off.
        /// </summary>
        public JobDateField DateField
        {
            get { return _dateField; }
            set
            {
                SetProperty(ref _dateField, value);
                _settingsService.JobDateField = value;
                // Rebuilds the range only while the date filter is on.
                if (_dateEnabled)
                    SetFilterDateFields();
                _changed = true;
                RaisePropertyChanged(() => OpenSelected);
                RaisePropertyChanged(() => DueSelected);
                RaisePropertyChanged(() => CompletedSelected);
            }
        }

        /// <summary>
        /// These getters build a new command object on each read, as do all the commands in this
        /// class.
        /// </summary>
        public ICommand OpenDateFieldSelectedCommand => new MvxCommand(() => { DateField = JobDateField.Open; });
        public ICommand DueDateFieldSelectedCommand => new MvxCommand(() => { DateField = JobDateField.Due; });
        public ICommand CompletedDateFieldSelectedCommand => new MvxCommand(() => { DateField = JobDateField.Completed; });

        public bool OpenSelected => DateField == JobDateField.Open;
        public bool DueSelected => DateField == JobDateField.Due;
        public bool CompletedSelected => DateField == JobDateField.Completed;

        /// <summary>
        /// Same shape as DateField: the setting is always stored, the range is rebuilt only while
        /// the date filter is on, and the selection flags are raised again.
        /// </summary>
        public DateDuration DateDuration
        {
            get { return _dateDuration; }
            set
            {
                SetProperty(ref _dateDuration, value);
                _settingsService.JobDateDuration = value;
                if (_dateEnabled)
                    SetFilterDateFields();
                _changed = true;
                RaisePropertyChanged(() => TodaySelected);
                RaisePropertyChanged(() => ThisWeekSelected);
                RaisePropertyChanged(() => ThisMonthSelected);
            }
        }

        public ICommand TodayDurationSelectedCommand => new MvxCommand(() => { DateDuration = DateDuration.Today; });
        public ICommand ThisWeekDurationSelectedCommand => new MvxCommand(() => { DateDuration = DateDuration.ThisWeek; });
        public ICommand ThisMonthDurationSelectedCommand => new MvxCommand(() => { DateDuration = DateDuration.ThisMonth; });

        public bool TodaySelected => DateDuration == DateDuration.Today;
        public bool ThisWeekSelected => DateDuration == DateDuration.ThisWeek;
        public bool ThisMonthSelected => DateDuration == DateDuration.ThisMonth;

        /// <summary>
        /// The array property is raised with the list because it is a new copy computed on each
        /// read.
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
        public WorkflowItem[] WorkflowItemsArray => WorkflowItems?.ToArray();

        /// <summary>
        /// _changed is computed before SetProperty, because comparing afterwards would always see
        /// equal values.
        /// </summary>
        public bool WorkflowEnabled
        {
            get { return _workflowEnabled; }
            set
            {
                _changed |= !(_workflowEnabled == value);
                SetProperty(ref _workflowEnabled, value);
                RaisePropertyChanged(() => WorkflowDisabled);
                // Turning it off clears the code but keeps SelectedWorkflowItem, so turning it
                // back on shows the old item and restores its code. While loading, the code is
                // left for LoadFromFilter to select its item.
                if (!value)
                {
                    _filter.WorkflowItemCode = null;
                    _settingsService.JobWorkflowItemCode = null;
                }
                else if (!_loading)
                {
                    _filter.WorkflowItemCode = _selectedWorkflowItem?.Code;
                    _settingsService.JobWorkflowItemCode = _selectedWorkflowItem?.Code;
                }
            }
        }

        public bool WorkflowDisabled => !WorkflowEnabled;

        public bool WorkflowAllowed
        {
            get { return _workflowAllowed; }
            set { SetProperty(ref _workflowAllowed, value); }
        }

        /// <summary>
        /// A change is judged by reference, so an equal but distinct item still marks a change. The
        /// code is written to the filter and settings whether or not WorkflowEnabled is on; in
        /// LoadFromFilter this clears a code that matches no item.
        /// </summary>
        public WorkflowItem SelectedWorkflowItem
        {
            get { return _selectedWorkflowItem; }
            set
            {
                var changed = !ReferenceEquals(value, _selectedWorkflowItem);
                _changed |= changed;
                SetProperty(ref _selectedWorkflowItem, value);
                _filter.WorkflowItemCode = _selectedWorkflowItem?.Code;
                _settingsService.JobWorkflowItemCode = _selectedWorkflowItem?.Code;
            }
        }

        /// <summary>
        /// Also raises SystemUserDisabled, which depends on the list count.
        /// </summary>
        public List<CompanyOrSystemUser> CompaniesAndUsers
        {
            get { return _companiesAndUsers; }
            set
            {
                SetProperty(ref _companiesAndUsers, value);
                RaisePropertyChanged(() => SystemUserDisabled);
                RaisePropertyChanged(() => CompaniesAndUsersArray);
            }
        }
        public CompanyOrSystemUser[] CompaniesAndUsersArray => CompaniesAndUsers?.ToArray();

        /// <summary>
        /// Turning on with nothing selected picks the first entry through SelectUserOrCompany.
        /// Outside loading, a change writes the selection, or null when turned off, into the
        /// settings and filter, and locked IDs still apply through
        /// SetUserAndCompanyInSettingsAndFilter.
        /// </summary>
        public bool AssignedToUserEnabled
        {
            get { return _assignedToUserEnabled; }
            set
            {
                var changed = value != _assignedToUserEnabled;
                _changed |= changed;
                SetProperty(ref _assignedToUserEnabled, value);
                RaisePropertyChanged(() => SystemUserDisabled);
                if (value && SelectedCompanyOrUser == null)
                    SelectUserOrCompany(null, null);
                if (changed && !_loading)
                {
                    var userId = value ? SelectedCompanyOrUser?.SystemUser?._id : null;
                    var companyId = value ? SelectedCompanyOrUser?.Company?._id : null;
                    SetUserAndCompanyInSettingsAndFilter(companyId, userId);
                }
            }
        }

        public bool AssignedToUserAllowed
        {
            get { return _assignedToUserAllowed; }
            set
            {
                SetProperty(ref _assignedToUserAllowed, value);
                RaisePropertyChanged(() => SystemUserDisabled);
            }
        }

        /// <summary>
        /// A change is judged by company and user IDs, not by reference, so reselecting an
        /// equivalent entry writes nothing. During loading the selection is shown but not written
        /// to the settings or filter.
        /// </summary>
        public CompanyOrSystemUser SelectedCompanyOrUser
        {
            get { return _selectedCompanyOrUser; }
            set
            {
                var changed = value?.Company?._id != _selectedCompanyOrUser?.Company?._id ||
                              value?.SystemUser?._id != _selectedCompanyOrUser?.SystemUser?._id;

                _changed |= changed;
                SetProperty(ref _selectedCompanyOrUser, value);
                RaisePropertyChanged(() => SelectedUserName);
                if (changed && !_loading)
                    SetUserAndCompanyInSettingsAndFilter(value?.Company?._id, value?.SystemUser?._id);
            }
        }

        public List<ContractSetting> ContractSettings
        {
            get { return _contractSettings; }
            set
            {
                SetProperty(ref _contractSettings, value);
            }
        }

        /// <summary>
        /// The count comparison is a lifted nullable comparison, so a null list makes that part
        /// false and does not disable the picker by itself. A list of one entry or fewer does
        /// disable it.
        /// </summary>
        public bool SystemUserDisabled => CompaniesAndUsers?.Count <= 1 || !AssignedToUserEnabled || !AssignedToUserAllowed;

        public string SelectedUserName
        {
            get
            {
                // Shows the name as Current User (name) when the selection is the signed-in user.
                var userName = SelectedCompanyOrUser?.ToString();
                return SelectedCompanyOrUser?.SystemUser?._id == App.UserID ? $"Current User ({userName})" : userName;
            }
        }

        /// <summary>
        /// Each toggle finds the row by DisplayedJobTypeID, ignores IDs with no row and flips one
        /// flag. The row records the change, and CloseCommandAction reads it.
        /// </summary>
        private void ToggleJobTypeSubmitted(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;
            
            inspectionType.ShowSubmitted ^= true;
        }
        private void ToggleJobTypeApproved(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;
            
            inspectionType.ShowApproved ^= true;
        }
        private void ToggleJobTypeFuture(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;
            
            inspectionType.ShowFuture ^= true;
        }
        private void ToggleJobTypeOpen(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;
            
            inspectionType.ShowOpen ^= true;
        }
        private void ToggleJobTypeCompleted(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;
            
            inspectionType.ShowCompleted ^= true;
        }

        private void ToggleJobTypeNoAction(int jobTypeID)
        {
            var inspectionType = JobTypeFilterViewModels.FirstOrDefault(at => at.DisplayedJobTypeID == jobTypeID);
            if (inspectionType == null)
                return;

            inspectionType.ShowNoAction ^= true;
        }

        /// <summary>
        /// Each of these needs both job filtering from the parameter and the matching contract
        /// setting.
        /// </summary>
        public bool ShowHazardFilter => _enableJobFiltering && _enableHazard;
        public bool ShowDefectFilter => _enableJobFiltering && _enableDefect;

        public bool ShowProvisionalFilter => _enableJobFiltering && _enableProvisional;

        public bool ShowProgrammedFilter => _enableJobFiltering && _enableProgrammed;

        public bool ShowPriorityFilter => _enableJobFiltering && _enablePriorities;

        /// <summary>
        /// Set once in Initialize from the parameter. When it is false, LoadFromFilter forces the
        /// capital work flags off.
        /// </summary>
        public bool ShowCapitalWorksFilter { get; private set; }

        /// <summary>
        /// Each read resolves the terminology service and looks up the label again.
        /// </summary>
        public string UrgentPriorityTitle => Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.PriorityUrgent);
        public string HighPriorityTitle => Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.PriorityHigh);
        public string MediumPriorityTitle => Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.PriorityMedium);
        public string LowPriorityTitle => Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.PriorityLow);

        public ICommand ToggleJobTypeSubmittedCommand => new MvxCommand<int>(ToggleJobTypeSubmitted);
        public ICommand ToggleJobTypeApprovedCommand => new MvxCommand<int>(ToggleJobTypeApproved);
        public ICommand ToggleJobTypeFutureCommand => new MvxCommand<int>(ToggleJobTypeFuture);
        public ICommand ToggleJobTypeOpenCommand => new MvxCommand<int>(ToggleJobTypeOpen);
        public ICommand ToggleJobTypeCompletedCommand => new MvxCommand<int>(ToggleJobTypeCompleted);
        public ICommand ToggleJobTypeNoActionCommand => new MvxCommand<int>(ToggleJobTypeNoAction);
        public ICommand CapitalWorksOpenCommand => new MvxCommand(() => { CapitalWorksOpen = !CapitalWorksOpen; });
        public ICommand CapitalWorksInProgressCommand => new MvxCommand(() => { CapitalWorksInProgress = !CapitalWorksInProgress; });
        public ICommand CapitalWorksCompletedCommand => new MvxCommand(() => { CapitalWorksCompleted = !CapitalWorksCompleted; });
        public ICommand PriorityLowCommand => new MvxCommand(() => { PriorityLow = !PriorityLow; });
        public ICommand PriorityMediumCommand => new MvxCommand(() => { PriorityMedium = !PriorityMedium; });
        public ICommand PriorityHighCommand => new MvxCommand(() => { PriorityHigh = !PriorityHigh; });
        public ICommand PriorityUrgentCommand => new MvxCommand(() => { PriorityUrgent = !PriorityUrgent; });

        public ICommand WorkflowItemSelectedCommand => new MvxCommand<WorkflowItem>(WorkflowItemSelected);
        public ICommand WorkflowItemCheckedCommand => new MvxCommand(() => { WorkflowEnabled = !WorkflowEnabled; });

        public ICommand AssignedCompanyOrUserSelectedCommand => new MvxCommand<CompanyOrSystemUser>(CompanyOrUserSelected);

        public ICommand AssignedToUserIDCheckedCommand => new MvxCommand(() => { AssignedToUserEnabled = !AssignedToUserEnabled; });

        public ICommand FlaggedCommand => new MvxCommand(() => { Flagged = !Flagged; });

        public ICommand DistanceFromMeToggleCommand => new MvxCommand(() => { DistanceFromMeEnabled = !DistanceFromMeEnabled; });

        public ICommand DateToggleCommand => new MvxCommand(() => { DateEnabled = !DateEnabled; });

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand ResetCommand => new MvxAsyncCommand(Reset);
    }
}
