/*
 * Pauses whichever inspection is running in the group tab, marks it and its other-direction
 * counterpart as paused on the map, and redraws their tracking lines. If no item reports Running,
 * the group view model is asked to pause instead. Afterwards it clears the per-inspection chainage
 * and tracking entries, redraws every tracking line, and completes the inspection when its
 * complete-on-pause flag is set. The state it shares is _previousChainages, _inspectionTracking
 * and _completeOnPause, all keyed by inspection UniqueID.
 */
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments,
        EditInspectionTabViewModelResult>,
        IClosableViewModel
    {
        public async Task PauseAndCompleteRunningInspection()
        {
            // Without a group tab, FirstOrDefault yields null and the method does nothing at all,
            // not even resetting AutoPilotStarted.
            var editInspectionGroupViewModel = (Tabs.FirstOrDefault(tab => tab.ViewModel is EditInspectionGroupViewModel))
                ?.ViewModel;
            if (editInspectionGroupViewModel != null)
            {
                var editInspectionGroup = (EditInspectionGroupViewModel) editInspectionGroupViewModel;
                var inspections = editInspectionGroup.Inspections.ToList();
                // Only the first item whose UI status is Running is taken, and if none is Running
                // the else branch below runs.
                var runningInspection = inspections.Find(i => i.UIInspectionStatus == InspectionStatus.Running);
                Inspection inspection = null;
                Inspection? otherInspection = null;
                if (runningInspection != null)
                {
                    inspection = runningInspection.Inspection;
                    int? lastRunningInspectionID = inspection?._id;
                    string lastRunningInspectionUniqueID = inspection?.UniqueID;


                    // Because && binds tighter than ||, a status row matches when the UniqueIDs
                    // are equal (only when this UniqueID is non-null) or when the integer IDs are
                    // equal, and it must also be an active Completed row.
                    var re = await _inspectionStatusRepository.FindAsync(iss =>
                        (lastRunningInspectionUniqueID != null && iss.InspectionUniqueID == lastRunningInspectionUniqueID ||
                         iss.InspectionID == lastRunningInspectionID) &&
                        iss.InspectionStatus == (int) DatabaseValue.InspectionStatus.Completed && iss.Status == (int)DatabaseValue.Status.Active);
                    // An already completed inspection makes the method return here, before
                    // anything is stopped or AutoPilotStarted is reset.
                    if (re != null)
                    {
                        return;
                    }

                    // The other-direction link is searched both ways: follow this inspection's
                    // OtherDirectionInspectionID forward, or else find an inspection whose link
                    // points back at this one. The lambda captures lastRunningInspectionID after
                    // it is reassigned, so the lookup uses the linked ID.
                    if (inspection?.OtherDirectionInspectionID != null)
                    {
                        lastRunningInspectionID = inspection.OtherDirectionInspectionID;
                        otherInspection = await _inspectionService.Repository.FindAsync(i =>
                            i._id == lastRunningInspectionID);
                    }
                    else
                    {
                        otherInspection = await _inspectionService.Repository.FindAsync(i =>
                            i.OtherDirectionInspectionID == lastRunningInspectionID);
                    }

                    await runningInspection.StopInspection(true, true);
                    // The map is told the inspection is Paused right after stopping, before the
                    // tracking lines are redrawn.
                    InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                        {Inspection = runningInspection.Inspection, InspectionStatus = DatabaseValue.InspectionStatus.Paused});

                    // The tracking-line refreshes for this inspection and its counterpart start
                    // together, and WhenAll waits for both. A missing _id is passed as 0.
                    var taskList = new List<Task>()
                    {
                        RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute,
                            runningInspection.Inspection?.UniqueID, runningInspection.Inspection?._id ?? 0)
                    };

                    if (otherInspection != null)
                    {
                        InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                        {
                            Inspection = otherInspection,
                            InspectionStatus = DatabaseValue.InspectionStatus.Paused
                        });
                        taskList.Add(RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute,
                            otherInspection.UniqueID, otherInspection._id));
                    }

                    await Task.WhenAll(taskList);

                    lastRunningInspectionID = null;
                    otherInspection = null;
                }
                else
                {
                    // With no headers nothing is paused, inspection stays null and the method
                    // returns at the null check below.
                    if (editInspectionGroup.InspectionHeaders?.Any() == true)
                    {
                        // The paused result may be null or lack an inspection, and then no map or
                        // tracking refresh happens.
                        var pausedInspection = await editInspectionGroup.PauseRunningInspection();
                        inspection = pausedInspection?.InspectionWithRouteRoad?.Inspection;
                        if (inspection != null)
                        {
                            InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                            {
                                Inspection = inspection,
                                InspectionStatus = DatabaseValue.InspectionStatus.Paused
                            });
                            var tasks = new List<Task>
                            {
                                RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute,
                                    inspection.UniqueID,
                                    inspection._id)
                            };

                            // In this branch only the reverse link is looked up, meaning an
                            // inspection whose OtherDirectionInspectionID equals this one's _id.
                            otherInspection = await _inspectionService.Repository.FindAsync(i =>
                                i.OtherDirectionInspectionID ==
                                inspection._id);

                            if (otherInspection != null)
                            {
                                InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                                {
                                    Inspection = otherInspection,
                                    InspectionStatus = DatabaseValue.InspectionStatus.Paused
                                });
                                tasks.Add(RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute,
                                    otherInspection.UniqueID, otherInspection._id));
                            }

                            await Task.WhenAll(tasks);
                        }
                    }
                }

                // Reached after either branch, so autopilot is switched off even when nothing was
                // paused.
                AutoPilotStarted = false;
                var completeNecessary = false;
                if (inspection == null)
                {
                    return;
                }

                // Entries are set to null rather than removed, so the keys stay present.
                // completeNecessary becomes true only when a carriageway exists and a previous
                // chainage entry was recorded.
                if (inspection.Carriageway != null)
                {
                    if (_previousChainages.ContainsKey(inspection.UniqueID))
                    {
                        completeNecessary = true;
                        _previousChainages[inspection.UniqueID] = null;
                    }

                    if (_inspectionTracking.ContainsKey(inspection.UniqueID))
                    {
                        _inspectionTracking[inspection.UniqueID] = null;
                    }
                }

                // When the group or its ID is missing, 0 is passed as the group ID.
                await RefreshAllTrackingLines(EditInspectionGroupViewModel?.InspectionGroup?._id ?? 0);

                // Completion needs all three conditions. The flag is cleared before completing so
                // that a later pause of the same inspection does not complete it again.
                if (_completeOnPause.ContainsKey(inspection.UniqueID) &&
                    _completeOnPause[inspection.UniqueID] &&
                    completeNecessary)
                {
                    _completeOnPause[inspection.UniqueID] = false;
                    await CompleteInspection(inspection._id);
                    // Find returns null when no map item matches this inspection, and the toast
                    // then shows no asset title.
                    var assetToTick = InspectionMapViewModel?.InspectionViewModelList.Find(
                        inspectionOnAsset => inspectionOnAsset.Inspection?.UniqueID ==
                                             inspection.UniqueID);
                    _userDialogService.Toast(
                        new ToastConfig("Successfully completed Inspection on " + assetToTick?.AssetTitle)
                        {
                            Duration =
                                TimeSpan.FromSeconds(4)
                        });
                }

                // Map items match on UniqueID or on _id, so an item sharing only the integer ID is
                // included too. Without a map view model the list is empty and both loops below do
                // nothing.
                var assetsToRefresh = InspectionMapViewModel == null
                    ? new List<InspectionMapItemViewModel>()
                    : InspectionMapViewModel.InspectionViewModelList.Where(
                        inspectionOnAsset => inspectionOnAsset.Inspection?.UniqueID ==
                                             inspection.UniqueID ||
                                             inspectionOnAsset.Inspection?._id ==
                                             inspection._id).ToList();
                foreach (var assetToRefresh in assetsToRefresh)
                {
                    if (assetToRefresh.Inspection != null)
                    {
                        // Here InspectionStatus is not set and keeps its default value, unlike the
                        // explicit Paused refreshes above.
                        InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                        {
                            Inspection = assetToRefresh.Inspection
                        });
                    }
                }
                // One tracking-line refresh per matched item that has an inspection runs
                // concurrently. With no matches, WhenAll completes at once.
                await Task.WhenAll(assetsToRefresh.Where(inspectionOnAsset => inspectionOnAsset.Inspection != null)
                    .Select(inspectionOnAsset => RefreshTrackingLinesForInspection(_allInspectionsInGroup,
                        _allPointsInRoute, inspectionOnAsset.Inspection.UniqueID,
                        inspectionOnAsset.Inspection._id)));
            }
        }
    }
}
