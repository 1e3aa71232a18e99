/*
 * Decides which timesheet-related tabs the inspection edit screen keeps, adding or removing the
 * timesheet list tab and the planned resources tab. The choice rests on the group view model's
 * timesheet types, contract and inspection type. The whole pass runs under _timesheetTabSemaphore,
 * so overlapping calls cannot interleave their reads and edits of Tabs. Both tabs go through
 * AddTimesheetRelatedTab, which reports whether any timesheets apply and returns a tab. Tabs that
 * turn out empty are removed in one batch, and the remaining tabs are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Plugin.Messenger;
using Pluralize.NET;
using Xamarin.Essentials;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using SQLite;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel
        : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Returns the timesheet and planned resources tabs still in use, in that order; an empty
        /// list means neither applies. When updateTabsList is false no tabs are removed here, but
        /// the returned list still leaves out tabs that would have been removed.
        /// </summary>
        private async Task<List<TabViewModel>> SetupTimesheetTabs(bool updateTabsList = true)
        {
            // Awaited before the try so the Release in finally only runs after the semaphore was
            // actually acquired.
            await _timesheetTabSemaphore.WaitAsync();

            try
            {
                // Existing tabs are found by view model reference; null means that tab is not in
                // Tabs yet.
                var timesheetTab = Tabs.FirstOrDefault(t => t.ViewModel == TimesheetListViewModel);
                var plannedResourceTab = Tabs.FirstOrDefault(t => t.ViewModel == PlannedResourcesViewModel);

                // Tabs are kept only when there are timesheet types, a saved contract, and a
                // company ID taken from the selected inspection type or, failing that, from the
                // first header. Note that the header fallback needs at least one header.
                if (EditInspectionGroupViewModel?.TimesheetTypes?.IsNullOrEmpty() == false
                    && EditInspectionGroupViewModel?.SelectedContract?._id != null
                    && (EditInspectionGroupViewModel.SelectedInspectionType?.CompanyID != null
                        || (EditInspectionGroupViewModel?.InspectionHeaders?.Count > 0
                            && EditInspectionGroupViewModel.InspectionHeaders[0]?.InspectionTypeCompanyId != null)))
                {
                    var contractId = EditInspectionGroupViewModel.SelectedContract._id;

                    // Picks the ContractSettingDisplay flag used to filter timesheet types. Form
                    // and Container use FormInspectionCompleted, Surveillance uses
                    // SurveillanceInspectionPaused, and any other category, or no selected
                    // inspection type, keeps AssetInspectionPaused.
                    var displayMode = DatabaseValue.TimesheetTypeDisplay.AssetInspectionPaused;
                    switch (EditInspectionGroupViewModel.SelectedInspectionType?.Category)
                    {
                        case (int)DatabaseValue.InspectionTypeCategory.Form:
                        case (int)DatabaseValue.InspectionTypeCategory.Container:
                            displayMode = DatabaseValue.TimesheetTypeDisplay.FormInspectionCompleted; break;
                        case (int)DatabaseValue.InspectionTypeCategory.Surveillance:
                            displayMode = DatabaseValue.TimesheetTypeDisplay.SurveillanceInspectionPaused; break;
                    }

                    // Bitwise test: a type qualifies when its ContractSettingDisplay has the
                    // displayMode bit set, so one type can belong to several display modes. Each
                    // view model gets its own list built by the same filter.
                    TimesheetListViewModel.TimesheetTypesForCreation = EditInspectionGroupViewModel.TimesheetTypes?.Where(tt => (tt.ContractSettingDisplay & (int)displayMode) != 0).ToList();
                    PlannedResourcesViewModel.TimesheetTypesForCreation = EditInspectionGroupViewModel.TimesheetTypes?.Where(tt => (tt.ContractSettingDisplay & (int)displayMode) != 0).ToList();

                    // The timesheets tab takes order 3; planned resources gets 4 when the
                    // timesheets tab is kept, otherwise 3.
                    var defaultTabDisplayOrder = 3;
                    // Header 0 is only read when the selected type gives no company ID, and the
                    // enclosing condition has then already required that header to exist.
                    var inspectionTypeCompanyId = EditInspectionGroupViewModel.SelectedInspectionType?.CompanyID ?? (EditInspectionGroupViewModel.InspectionHeaders[0]?.InspectionTypeCompanyId ?? 0);

                    var tabsToRemove = new List<TabViewModel>();

                    var pluralizer = new Pluralizer();

                    var (hasAnyTimesheetsForThisMdlCtr, resultantTimesheetTab) =
                        await AddTimesheetRelatedTab(inspectionTypeCompanyId, contractId, "Device - Edit Timesheets", pluralizer.Pluralize(_termService.GetTerminology(TerminologyKey.Timesheet)).ToUpper(), timesheetTab
                            , TimesheetListViewModel, updateTabsList, defaultTabDisplayOrder);

                    // A returned tab is adopted only when none existed, so an existing tab keeps
                    // its identity.
                    if (timesheetTab == null)
                        timesheetTab = resultantTimesheetTab;

                    // With no timesheets for this company and contract, the tab is queued for
                    // removal and left out of the result.
                    if (hasAnyTimesheetsForThisMdlCtr == false)
                    {
                        if (timesheetTab != null)
                        {
                            tabsToRemove.Add(timesheetTab);
                        }
                        timesheetTab = null;
                    }
                    else
                        defaultTabDisplayOrder += 1;

                    // Planned resources need at least one creatable type with an AssetTypeID.
                    // Otherwise AddTimesheetRelatedTab is skipped and the same result variables
                    // are set to mean "no tab".
                    if (PlannedResourcesViewModel.TimesheetTypesForCreation.Where(tt => tt.AssetTypeID != null).ToList().Count == 0)
                    {
                        hasAnyTimesheetsForThisMdlCtr = false;
                        resultantTimesheetTab = null;
                    }
                    else
                    {
                        (hasAnyTimesheetsForThisMdlCtr, resultantTimesheetTab) =
                            await AddTimesheetRelatedTab(inspectionTypeCompanyId, contractId, "Device - Edit Planned Resources", "PLANNED RESOURCES", plannedResourceTab
                            , PlannedResourcesViewModel, updateTabsList, defaultTabDisplayOrder);
                    }

                    if (plannedResourceTab == null)
                        plannedResourceTab = resultantTimesheetTab;

                    if (hasAnyTimesheetsForThisMdlCtr == false)
                    {
                        if (plannedResourceTab != null)
                        {
                            tabsToRemove.Add(plannedResourceTab);
                        }
                        plannedResourceTab = null;
                    }

                    // Removing in one batch makes TabsUpdated and the ShowTabs notification fire
                    // once per call.
                    if (updateTabsList && tabsToRemove.Any())
                    {
                        Tabs.RemoveItems(tabsToRemove);
                        TabsUpdated?.Invoke(this, new EventArgs());
                        await RaisePropertyChanged(() => ShowTabs);
                    }
                }
                else
                {
                    // Without the required data, both tabs are removed.
                    var tabsToRemove = new List<TabViewModel>();

                    if (timesheetTab != null)
                    {
                        tabsToRemove.Add(timesheetTab);
                    }

                    timesheetTab = null;

                    if (plannedResourceTab != null)
                    {
                        tabsToRemove.Add(plannedResourceTab);
                    }

                    plannedResourceTab = null;

                    if (updateTabsList && tabsToRemove.Any())
                    {
                        Tabs.RemoveItems(tabsToRemove);
                        TabsUpdated?.Invoke(this, new EventArgs());
                        await RaisePropertyChanged(() => ShowTabs);
                    }
                }

                // Despite the name, this holds the tabs still in use after setup.
                var oldTabs = new List<TabViewModel>();

                if (timesheetTab != null)
                    oldTabs.Add(timesheetTab);
                if (plannedResourceTab != null)
                    oldTabs.Add(plannedResourceTab);

                return oldTabs;
            }
            finally
            {
                // Released even when a step above throws, so later calls are not blocked.
                _timesheetTabSemaphore.Release();
            }
        }
    }
}
