/*
 * Holds one inspection type's assigned and completed counts and opens its inspection list.
 * UpdateCounts queries grouped counts using OpenFilter and CompletedFilter. NavigateToFormList
 * opens either the form list or the plain list with one of those filters, and a guard flag keeps
 * repeated taps from starting overlapping navigations. Its properties raise no change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;

public class InspectionTypeFormViewModel
{
    private readonly IInspectionForListService _inspectionForListService;
    private readonly IMvxNavigationService _navigationService;

    private readonly bool _syncWhenBrowsingLists;
    private readonly bool _syncWhenDataUpdated;

    /// <summary>
    /// Set under the lock when a navigation starts; cleared after the navigation returns or by
    /// ResetOpeningLock.
    /// </summary>
    private bool _openingFormList = false;
    private object _openingFormListLock = new object();

    public InspectionTypeFormViewModel(IInspectionForListService inspectionForListService, IMvxNavigationService navigationService, int inspectionTypeId, InspectionFilter openFilter, InspectionFilter completedFilter, bool syncWhenBrowsingLists, bool syncWhenDataUpdated)
    {
        _inspectionForListService = inspectionForListService;
        _navigationService = navigationService;

        InspectionTypeId = inspectionTypeId;

        OpenFilter = openFilter;
        CompletedFilter = completedFilter;

        _syncWhenBrowsingLists = syncWhenBrowsingLists;
        _syncWhenDataUpdated = syncWhenDataUpdated;
    }

    /// <summary>
    /// Clears the guard so the next NavigateToFormList call goes ahead regardless of any earlier
    /// call.
    /// </summary>
    public void ResetOpeningLock()
    {
        _openingFormList = false;
    }

    public async Task NavigateToFormList(bool useInspectionForm, bool completed)
    {
        // Checking and setting the flag together inside the lock stops two concurrent calls from
        // both seeing false.
        lock (_openingFormListLock)
        {
            if (_openingFormList)
            {
                return;
            }

            _openingFormList = true;
        }
        // The completed flag chooses CompletedFilter; otherwise OpenFilter is used.
        var navigationRequest = new InspectionViewModelArguments { Filter = completed ? CompletedFilter : OpenFilter, ShowBackButton = true, Title = InspectionTypeName, AllowFilter = false, SyncWhenBrowsingLists = _syncWhenBrowsingLists, SyncWhenDataUpdated = _syncWhenDataUpdated };
        if (useInspectionForm)
        {
            await _navigationService.Navigate<InspectionFormViewModel, InspectionViewModelArguments, InspectionViewModelResult>(navigationRequest);
        }
        else
        {
            await _navigationService.Navigate<InspectionViewModel, InspectionViewModelArguments, InspectionViewModelResult>(navigationRequest);
        }
        // Reached only when Navigate returns normally; if it throws, the flag stays set until
        // ResetOpeningLock is called.
        _openingFormList = false;
    }

    public async Task UpdateCounts()
    {
        var assignedCounts =  await _inspectionForListService.GetCountGroupedByInspectionType(OpenFilter);

        var completedCounts = await _inspectionForListService.GetCountGroupedByInspectionType(CompletedFilter);

        // Only the first group's count is used, and an empty result gives 0.
        AssignedCount = assignedCounts.Any() ? assignedCounts[0].Count : 0;

        CompletedCount = completedCounts.Any() ? completedCounts[0].Count : 0;
    }

    public int InspectionTypeId { get; set; }

    public string InspectionTypeName { get; set; }
    public int AssignedCount { get; set; }
    public int CompletedCount { get; set; }

    public string FilterAssignedCompanyOrUser { get; set; }

    public List<CompanyOrSystemUser> CompaniesAndUsers { get; set; }
    /// <summary>
    /// May be null; the command below then returns a completed task.
    /// </summary>
    public Func<CompanyOrSystemUser, Task> AssignedCompanyOrUserChanged { get; set; }

    public InspectionFilter OpenFilter { get; set; }
    public InspectionFilter CompletedFilter { get; set; }

    public ICommand FormAssignedCommand
    {
        get
        {
            // The command parameter selects the form list (true) or the plain inspection list
            // (false).
            return new MvxAsyncCommand<bool>((useInspectionForm) => NavigateToFormList(useInspectionForm, false));
        }
    }

    public ICommand FormCompleteCommand
    {
        get
        {
            return new MvxAsyncCommand<bool>((useInspectionForm) => NavigateToFormList(useInspectionForm, true));
        }
    }

    public ICommand AssignedCompanyOrUserChangedCommand
    {
        get
        {
            return new MvxAsyncCommand<CompanyOrSystemUser>((user) =>
            {
                return AssignedCompanyOrUserChanged?.Invoke(user) ?? Task.CompletedTask;
            });
        }
    }
}
