/*
 * Shows three job counts (scheduled, created and completed) for a chosen date range, and opens the
 * job list with the same filter when a count is tapped. Each count's filter starts from
 * GetInitialFiltering and then gets date bounds from FromToDate.ForValues for JobRange.
 * InitializeSection has to run first: it restores JobRange from settings, using either the global
 * slot or the custom filter's id, and then calls UpdateCounts. JobRangeCommand changes the range,
 * refreshes the counts and saves the choice back to the same settings slot.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Models;
using NormeTix.Settings;
using NormeTix.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

public class DashboardJobSectionViewModel : MvxViewModel
{
    private readonly IJobForListService _jobForListService;
    private readonly ISettingsService _settingsService;
    private readonly IUserDialogs _userDialogService;

    /// <summary>
    /// Supplies fallback assignee and flag values to GetInitialFiltering when no custom filter JSON
    /// is set; it is never reassigned here.
    /// </summary>
    private readonly JobAndCapitalWorkFilter _loadedFilterFromSettings = new JobAndCapitalWorkFilter();

    /// <summary>
    /// Raised by NavigateToJobList only after the job list view model has been prepared, so the
    /// handler can switch straight to it.
    /// </summary>
    public EventHandler<HomeViewModelNavigationRequestEventArgs> HomeNavigationRequest;

    /// <summary>
    /// Called on every filter build; the object it returns is then modified in place.
    /// </summary>
    public Func<JobAndCapitalWorkFilter> BaseFilterAction;
    private readonly bool _noActionCompletedCount;
    private readonly bool _overdueScheduledCount;
    /// <summary>
    /// Shift bounds, passed unchanged into every FromToDate.ForValues call.
    /// </summary>
    private readonly TimeSpan? _shiftStart;
    private readonly TimeSpan? _shiftEnd;

    public DashboardJobSectionViewModel(IJobForListService jobForListService, ISettingsService settingsService, IUserDialogs userDialogService, CustomJobFilter customJobFilter, Func<JobAndCapitalWorkFilter> baseFilterAction, bool noActionCompletedCount, bool overdueScheduledCount, TimeSpan? shiftStart, TimeSpan? shiftEnd)
    {
        _jobForListService = jobForListService;
        _settingsService = settingsService;
        _userDialogService = userDialogService;
        _noActionCompletedCount = noActionCompletedCount;
        _overdueScheduledCount = overdueScheduledCount;

        CustomJobFilter = customJobFilter;
        BaseFilterAction = baseFilterAction;
        _shiftStart = shiftStart;
        _shiftEnd = shiftEnd;
    }

    private RangeValue _jobRange;
    /// <summary>
    /// JobRangeTitle is derived from this value, so the setter also raises its change.
    /// </summary>
    public RangeValue JobRange
    {
        get => _jobRange;
        set
        {
            SetProperty(ref _jobRange, value);
            RaisePropertyChanged(() => JobRangeTitle);
        }
    }

    public string JobRangeTitle => _jobRange?.TitleText;

    /// <summary>
    /// Starts from BaseFilterAction's result, or a new filter when it is null, then layers either
    /// the defaults or the custom filter's JSON on top.
    /// </summary>
    private JobAndCapitalWorkFilter GetInitialFiltering()
    {
        var filter = new JobAndCapitalWorkFilter();

        if (BaseFilterAction != null)
        {
            filter = BaseFilterAction();
        }

        // A null or blank custom filter uses ??=, so any assignee or flag value the base filter
        // already set is kept and only nulls are filled.
        if (string.IsNullOrWhiteSpace(CustomJobFilter?.Filter))
        {
            filter.JobAssignedToUserId ??= _loadedFilterFromSettings.JobAssignedToUserId;
            filter.JobAssignedToCompanyId ??= _loadedFilterFromSettings.JobAssignedToCompanyId;
            filter.CapitalWorkAssignedToUserId ??= _loadedFilterFromSettings.CapitalWorkAssignedToUserId;
            filter.CapitalWorkAssignedToCompanyId ??= _loadedFilterFromSettings.CapitalWorkAssignedToCompanyId;
            filter.FlaggedToMe ??= _loadedFilterFromSettings.FlaggedToMe;
        }
        else
        {
            filter.ApplyJobFilterFromJSON(CustomJobFilter?.Filter);
        }

        // Capital works are hidden by default; the scheduled and completed filters turn some of
        // them back on.
        filter.ShowCapitalWorksOpen = false;
        filter.ShowCapitalWorksInProgress = false;
        filter.ShowCapitalWorksCompleted = false;

        return filter;

    }

    private JobAndCapitalWorkFilter CreateJobScheduledFiltering()
    {

        var filter = GetInitialFiltering();
        // Passes false here, whereas the created and completed filters pass true.
        var dates = FromToDate.ForValues(JobRange, false, _shiftStart, _shiftEnd);

        filter.CurrentPlannedStartFromIfCompletionNull = dates.FromDate;
        filter.CurrentPlannedStartTo = dates.ToDate;

        // With _overdueScheduledCount set, no lower bound on planned completion is applied, so
        // jobs whose planned completion falls before the range start can still match.
        if (!_overdueScheduledCount)
        {
            filter.CurrentPlannedCompletionFrom = dates.FromDate;
        }

        filter.PlannedStartOrCompletionNotNull = true;

        // Open and in-progress capital works are included only on the plain dashboard; under a
        // custom filter they stay off as GetInitialFiltering left them.
        if (CustomJobFilter == null)
        {
            filter.ShowCapitalWorksOpen = true;
            filter.ShowCapitalWorksInProgress = true;
        }
        filter.ShowCapitalWorksCompleted = false;

        return filter;
    }

    private JobAndCapitalWorkFilter CreateJobCreatedFiltering()
    {
        var filter = GetInitialFiltering();
        var dates = FromToDate.ForValues(JobRange, true, _shiftStart, _shiftEnd);

        filter.CreatedDateFrom = dates.FromDate;
        filter.CreatedDateTo = dates.ToDate;

        return filter;
    }

    private JobAndCapitalWorkFilter CreateJobCompletedFiltering()
    {
        var filter = GetInitialFiltering();
        var dates = FromToDate.ForValues(JobRange, true, _shiftStart, _shiftEnd);

        filter.CompletedDateFrom = dates.FromDate;
        filter.CompletedDateTo = dates.ToDate;

        // When the flag is false, completed capital works join the completed count; open ones are
        // switched off again.
        if (!_noActionCompletedCount)
        {
            filter.ShowCapitalWorksOpen = false;
            filter.ShowCapitalWorksCompleted = true;
        }

        return filter;
    }

    /// <summary>
    /// Each read of this property builds a new command, and the filter is built at execution time,
    /// so the current JobRange is used.
    /// </summary>
    public ICommand ScheduledJobsCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                NavigateToJobList(CreateJobScheduledFiltering());
            });
        }
    }

    public ICommand CreatedJobsCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                NavigateToJobList(CreateJobCreatedFiltering());
            });
        }
    }


    public ICommand CompletedJobsCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                NavigateToJobList(CreateJobCompletedFiltering());
            });
        }
    }

    /// <summary>
    /// The locator's JobViewModel receives the filter with filtering disabled before the navigation
    /// event fires.
    /// </summary>
    private void NavigateToJobList(JobAndCapitalWorkFilter filter)
    {
        NormeTix.App.Locator.JobViewModel.Prepare(new JobViewModelArguments { Filter = filter, AllowFilter = false });
        HomeNavigationRequest?.Invoke(this, new HomeViewModelNavigationRequestEventArgs { DestinationViewModel = HomeViewModelNavigationRequestEventArgs.Destination.Job });
    }

    public async Task InitializeSection()
    {
        if (CustomJobFilter == null)
        {
            // The stored int is cast back to DateDuration; start and end dates are restored only
            // for Custom, because other durations carry no stored dates.
            JobRange = RangeValue.FromDateDuration((DateDuration)_settingsService.DashboardJobDuration);
            if (JobRange.Duration == DateDuration.Custom)
            {
                JobRange.StartDate = _settingsService.DashboardJobStartDate;
                JobRange.EndDate = _settingsService.DashboardJobEndDate;
            }
        }
        else
        {
            // A custom filter gets its own saved range, keyed by its _id.
            JobRange = RangeValue.FromDateDuration((DateDuration)_settingsService.GetDashboardJobDurationForCustomJobFilterID(CustomJobFilter?._id ?? 0));
            if (JobRange.Duration == DateDuration.Custom)
            {
                JobRange.StartDate = _settingsService.GetDashboardJobStartDateForCustomJobFilterID(CustomJobFilter?._id ?? 0);
                JobRange.EndDate = _settingsService.GetDashboardJobEndDateForCustomJobFilterID(CustomJobFilter?._id ?? 0);
            }
        }

        // The dates are set after the JobRange setter already raised the title, so the title is
        // raised again to reflect them.
        await RaisePropertyChanged(() => JobRangeTitle);


        await UpdateCounts();
    }

    /// <summary>
    /// All three filters are built from the same JobRange before any query runs. The counts are
    /// then fetched one after another, and each string is set as its query finishes, so a failure
    /// leaves the later counts unchanged.
    /// </summary>
    private async Task UpdateCounts()
    {
        var scheduledFilter = CreateJobScheduledFiltering();
        var createdFilter = CreateJobCreatedFiltering();
        var completedFilter = CreateJobCompletedFiltering();

        var count = await _jobForListService.GetCount(scheduledFilter);

        ScheduledCount = count.ToString();

        count = await _jobForListService.GetCount(createdFilter);

        CreatedCount = count.ToString();

        count = await _jobForListService.GetCount(completedFilter);

        CompletedCount = count.ToString();
    }

    /// <summary>
    /// A new array of six options on each read; only the Custom entry gets dates, filled in by
    /// JobRangeCommand.
    /// </summary>
    public RangeValue[] RangeValues => new[]
    {
        RangeValue.FromDateDuration(DateDuration.Today),
        RangeValue.FromDateDuration(DateDuration.Shift),
        RangeValue.FromDateDuration(DateDuration.ThisWeek),
        RangeValue.FromDateDuration(DateDuration.ThisMonth),
        RangeValue.FromDateDuration(DateDuration.NextWeek),
        RangeValue.FromDateDuration(DateDuration.Custom),
    };

    public IMvxAsyncCommand<RangeValue> JobRangeCommand
    {
        get
        {
            return new MvxAsyncCommand<RangeValue>(async (value) =>
            {
                // Custom asks for a start date and then an end date, which may not be earlier than
                // the start. Cancelling either prompt returns without changing the range, the
                // counts or the settings.
                if (value.Duration == DateDuration.Custom)
                {
                    var startResult = await _userDialogService.DatePromptAsync(new DatePromptConfig {Title = "Select a Start Date", SelectedDate = JobRange.StartDate});
                    if (!startResult.Ok)
                    {
                        return;
                    }

                    var endResult = await _userDialogService.DatePromptAsync(new DatePromptConfig {Title = "Select an End Date", SelectedDate = JobRange.EndDate, MinimumDate = startResult.SelectedDate});
                    if (!endResult.Ok)
                    {
                        return;
                    }

                    // Only the date part is kept, so a time of day from the prompt is dropped.
                    value.StartDate = startResult.Value.Date;

                    value.EndDate = endResult.Value.Date;
                    // Raised here because the dates are changed on value, which may already be the
                    // current JobRange, so the setter alone may not show them.
                    await this.RaisePropertyChanged(() => JobRangeTitle);
                }

                JobRange = value;

                await UpdateCounts();

                // Settings are saved only after UpdateCounts completes, so an exception while
                // counting leaves the previous choice stored. The save goes to the global slot or
                // to the slot for the custom filter's id, matching where InitializeSection reads.
                if (CustomJobFilter == null)
                {
                    _settingsService.DashboardJobDuration = (int) value.Duration;
                    if (JobRange.Duration == DateDuration.Custom)
                    {
                        _settingsService.DashboardJobStartDate = JobRange.StartDate;
                        _settingsService.DashboardJobEndDate = JobRange.EndDate;
                    }
                }
                else
                {
                    _settingsService.SetDashboardJobDurationForCustomJobFilterID(CustomJobFilter._id, (int) value.Duration);
                    if (JobRange.Duration == DateDuration.Custom)
                    {
                        _settingsService.SetDashboardJobStartDateForCustomJobFilterID(CustomJobFilter?._id ?? 0, JobRange.StartDate);
                        _settingsService.SetDashboardJobEndDateForCustomJobFilterID(CustomJobFilter?._id ?? 0, JobRange.EndDate);
                    }
                }
            });
        }
    }

    private CustomJobFilter _customJobFilter;
    /// <summary>
    /// JobSectionName depends on this value, so the setter raises it too.
    /// </summary>
    public CustomJobFilter CustomJobFilter
    {
        get => _customJobFilter;
        set
        {
            SetProperty(ref _customJobFilter, value);
            RaisePropertyChanged(() => JobSectionName);
        }
    }

    /// <summary>
    /// Falls back to "Jobs" when no custom filter is set or it has no name.
    /// </summary>
    public string JobSectionName => CustomJobFilter?.Name ?? "Jobs";

    /// <summary>
    /// The counts are held as display strings and stay null until UpdateCounts first runs.
    /// </summary>
    private string _scheduledCount;
    public string ScheduledCount
    {
        get => _scheduledCount;
        set => SetProperty(ref _scheduledCount, value);
    }

    private string _createdCount;
    public string CreatedCount
    {
        get => _createdCount;
        set => SetProperty(ref _createdCount, value);
    }

    private string _completedCount;
    public string CompletedCount
    {
        get => _completedCount;
        set => SetProperty(ref _completedCount, value);
    }
}
