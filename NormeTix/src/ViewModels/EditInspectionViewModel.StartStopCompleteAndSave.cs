/*
 * Runs an inspection's lifecycle from the edit screen: starting or resuming it, stopping or
 * pausing it, completing it, and saving it together with its child, other-direction and selected
 * quick inspections. The public entry points record a crash-reporting breadcrumb, validate, may
 * ask the user to confirm, change CurrentInspectionStatus, save the workflow and often start a
 * Sync that is not awaited. When timesheet types apply to the inspection's category,
 * NavigateToTimesheetThenAction opens the timesheet screen and runs the status change or save as
 * one of its callbacks, so cancelling the timesheet stops it. The methods share state on the view
 * model: CurrentInspectionStatus, Changed, _closeOnSave, StartingInspection and ChildInspections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DatabaseValue = NormeTix.DatabaseValue;
using Task = System.Threading.Tasks.Task;
using NormeTix.Extras;
using System.Threading;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Starts a never-started or planned inspection, or resumes a paused one, then raises
        /// StatusChanged, makes the workflow editable, defaults it from the current workflow item
        /// and saves it. Exceptions are logged as critical rather than rethrown.
        /// </summary>
        public async Task StartOrResumeInspection(bool showConfirmations = true, bool showMapIfApplicable = true, bool showTimesheet = true, bool allowCompletion = true, bool syncOnChange = true)
        {
            try
            {
                // The return is inside the try block, so the finally block still resets
                // StartingInspection and raises EnableBackButton even though neither had been
                // changed yet.
                if (!Validate(false, false).Valid)
                {
                    return;
                }

                _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(StartOrResumeInspection)} - {CurrentInspectionStatus}", nameof(EditInspectionViewModel));

                DisableBackButton?.Invoke(this, new EventArgs());
                // Set only for the duration of the call; the finally block always clears it.
                StartingInspection = true;
                switch (CurrentInspectionStatus)
                {
                    // A null status means the inspection has never been started, so it takes the
                    // same path as Planned.
                    case null:
                    case DatabaseValue.InspectionStatus.Planned:
                        // A false result from StartInspection returns at once, which skips
                        // StatusChanged, the workflow save and the sync; the finally block still
                        // runs.
                        if (!await StartInspection(true, showConfirmations, showMapIfApplicable))
                        {
                            return;
                        }
                        break;
                    case DatabaseValue.InspectionStatus.Paused:
                        // Falls back to a category word when there is no type name. For example, a
                        // Container category with a null InspectionTypeName gives "container",
                        // which appears in the prompt as "resume this container?".
                        string inspectionName = InspectionTypeName ??
                                                (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ? "form" :
                                                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ? "container" : "inspection");
                        // With confirmations turned off, confirmed starts as true and no dialog is
                        // shown.
                        var confirmed = !showConfirmations;
                        if (!confirmed)
                        {
                            confirmed = await _userDialogService.ConfirmAsync($"Are you sure you want to resume this {inspectionName}?", "Resume");
                        }
                        if (confirmed)
                        {
                            // Raises TasksReloading between two 200 ms delays before the restart.
                            // The restart passes the same fourth argument as true that DoComplete
                            // passes for a paused inspection. Its result is ignored, unlike the
                            // planned branch.
                            await StartInspectionReload();
                            await StartInspection(false, false, showMapIfApplicable, true);
                        }
                        // Any other status, or a declined resume, leaves the status unchanged but
                        // still goes on to raise StatusChanged and save the workflow below.
                        break;
                }
                StatusChanged?.Invoke(this, new StatusChangedEventArgs { Inspection = this.Inspection, InspectionStatus = this._currentInspectionStatus });
                this.WorkflowViewModel.SetEditable(true);
                await this.WorkflowViewModel.DefaultFromWorkflowItem();
                await this.SaveWorkflow(false);
                // The id is captured in a local before the sync callback is built, so the callback
                // looks up this inspection even if Inspection is replaced later.
                var inspectionId = Inspection._id;
                if (syncOnChange)
                {
                    // The sync is not awaited, so this method returns before it finishes, and the
                    // catch below does not see its failures.
                    Sync(async () => await _inspectionService.Repository.FindAsync(inspectionId) != null).DoNotAwait();
                }
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Unable to start inspection: {Inspection?._id}", ex);
            }
            finally
            {
                StartingInspection = false;
                EnableBackButton?.Invoke(this, new EventArgs());
                // Runs after every outcome, including a failure, so each task group's disabled
                // state always matches InspectionPaused.
                TaskGroups?.ToList().ForEach((TaskGroupViewModel tg) => tg.TasksDisabled = InspectionPaused);
            }
        }

        /// <summary>
        /// Completes the inspection: it pushes changed task values to assets, records completion
        /// (through a timesheet when one applies) and raises MayCloseInspection. Exceptions are
        /// logged as critical.
        /// </summary>
        public async Task CompleteInspection(bool showConfirmation = true, bool showTimesheet = true, bool validate = true)
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(CompleteInspection)} - {CurrentInspectionStatus}", nameof(EditInspectionViewModel));

                var inspectionName = InspectionTypeName ??
                                     (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ? "form" :
                                     InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ? "container" : "inspection");
                // This check runs before the back button is disabled. The alert names the
                // configured workflow-status term and the current workflow item.
                if (!WorkflowViewModel.CompletionAllowed)
                {
                    await _userDialogService.AlertAsync($"You can't complete this {inspectionName} as the {_termService.GetTerminology(TerminologyKey.WorkflowStatus)?.ToLower()} of '{WorkflowViewModel.FromWorkflowItem?.Name}' does not allow it");
                    return;
                }

                DisableBackButton?.Invoke(this, new EventArgs());
                StartingInspection = true;
                // Passing validate as false skips validation entirely.
                if (validate && !Validate(true, false).Valid)
                {
                    return;
                }

                var confirmStr = "Are you sure you want to complete this " + inspectionName + "?";
                if (showConfirmation && !(await _userDialogService.ConfirmAsync(confirmStr, "Complete")))
                {
                    return;
                }

                // Captured before DoComplete can move the status through a start, so ChangeStatus
                // receives the status the inspection had when completion began.
                var previousInspectionStatus = CurrentInspectionStatus;

                // The main asset's changed values are pushed without a prompt. The quick
                // inspections' asset changes below need the user's confirmation.
                if (SelectedAsset != null && !TaskGroups.IsNullOrEmpty())
                {
                    var updates = await TaskViewModel.GetChangedAssetFields(SelectedAsset.AssetID, TaskGroups.ToList());

                    await TaskViewModel.PushTaskValuesToAsset(SelectedAsset.AssetID, updates, true, SelectedContract?._id ?? 0);
                }

                if (!QuickInspections.IsNullOrEmpty())
                {
                    var updates = new List<TaskViewModel.AssetUpdateDetails>();
                    foreach (var qi in QuickInspections)
                    {
                        // Quick inspections without an asset contribute no updates.
                        if (qi.AssetID != null)
                        {
                            updates.AddRange(await TaskViewModel.GetChangedAssetFields((int)qi.AssetID, qi.TaskGroups.ToList()));
                        }
                    }

                    if (updates.Count > 0)
                    {
                        // Distinct removes repeats, so an asset changed by two quick inspections
                        // is listed once in the prompt, with entries separated by blank lines.
                        var assets = string.Join("\n\n", updates.Select(d => d.Asset).Distinct());

                        if (await _userDialogService.ConfirmAsync("Update the values in the following assets?\n\n" + assets, null, "Yes", "No"))
                        {
                            await TaskViewModel.PushTaskValuesToAsset(0, updates, false, SelectedContract?._id ?? 0);
                        }
                    }
                }

                // Each category is matched to its own completion flag bit. For example, a Form or
                // Container inspection keeps types whose ContractSettingDisplay has the
                // FormInspectionCompleted bit set. Any other category yields an empty list, which
                // skips the timesheet.
                var applicableTimesheetTypes = TimesheetTypes.Where((tt) =>
                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.AssetInspectionCompleted) != 0 ||
                    (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container) && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.FormInspectionCompleted) != 0 ||
                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.SurveillanceInspectionCompleted) != 0).ToList();

                // With a timesheet, completion runs as the pre-save callback and returns the
                // inspection to the timesheet screen, and the close event runs after the save. A
                // cancelled timesheet never completes the inspection, yet this method continues to
                // the sync below because the result is not checked.
                if (showTimesheet && !applicableTimesheetTypes.IsNullOrEmpty() && CanCreateTimesheets)
                {
                    await NavigateToTimesheetThenAction(applicableTimesheetTypes,
                        () =>
                        {
                            MayCloseInspection?.Invoke(this, new CloseInspectionEventArgs { InspectionTypeCategory = InspectionTypeCategory, InspectionStatus = CurrentInspectionStatus, Close = _closeOnSave });
                            return Task.CompletedTask;
                        },
                    async () =>
                    {
                        await DoComplete(previousInspectionStatus);
                        return new List<ITableUploadable> { Inspection };
                    });
                }
                else
                {
                    // Without a timesheet, completion and the close event run immediately, in this
                    // order.
                    await DoComplete(previousInspectionStatus);
                    MayCloseInspection?.Invoke(this, new CloseInspectionEventArgs { InspectionTypeCategory = InspectionTypeCategory, InspectionStatus = CurrentInspectionStatus, Close = _closeOnSave });
                }
                var inspectionId = Inspection._id;
                Sync(async () => await _inspectionService.Repository.FindAsync(inspectionId) != null).DoNotAwait();
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Unable to complete inspection: {Inspection?._id} / {Inspection?.UniqueID}", ex);
            }
            finally
            {
                StartingInspection = false;
                EnableBackButton?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// If the inspection is not yet started (null, Planned or Paused), it first records a start
        /// dated one second before now, so the start sorts before the completion. For example, a
        /// Planned inspection gets a start at now minus 1 s and then Completed. It then saves the
        /// workflow, reloads the workflow items and marks the view model Changed.
        /// </summary>
        private async Task DoComplete(DatabaseValue.InspectionStatus? previousInspectionStatus)
        {
            if (CurrentInspectionStatus == null || CurrentInspectionStatus == DatabaseValue.InspectionStatus.Planned || CurrentInspectionStatus == DatabaseValue.InspectionStatus.Paused)
            {
                await StartInspection(false, false, true, CurrentInspectionStatus == DatabaseValue.InspectionStatus.Paused, DateTime.UtcNow.AddSeconds(-1));
            }
            await ChangeStatus(previousInspectionStatus, DatabaseValue.InspectionStatus.Completed);
            await SaveWorkflow(true);
            await this.WorkflowViewModel.LoadCurrentWorkflowItems();
            this.WorkflowViewModel.SetEditable(true);
            Changed = true;
        }

        /// <summary>
        /// Takes roughly 400 ms in total: it waits 200 ms, raises TasksReloading, then waits
        /// another 200 ms.
        /// </summary>
        public async Task StartInspectionReload()
        {
            await Task.Delay(200);
            TasksReloading?.Invoke(this, new EventArgs());
            await Task.Delay(200);
        }

        /// <summary>
        /// Default stop: the timesheet is allowed, a sync runs after the stop, and pauseTracking is
        /// true.
        /// </summary>
        public async Task<StopInspectionResult> StopInspection()
        {
            return await StopInspection(false, true, true);
        }

        /// <summary>
        /// Form, Surveillance and Container inspections are saved and closed rather than paused.
        /// Other categories are paused, or removed from the route if never started. A failed
        /// validation is reported as TimesheetCancelled.
        /// </summary>
        public async Task<StopInspectionResult> StopInspection(bool forceNoTimesheet, bool syncAfterStop, bool pauseTracking = false)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - StopInspection", "EditInspectionViewModel");
            DisableBackButton?.Invoke(this, new EventArgs());

            // Same per-category bit matching as in completion, but using the Paused flags.
            var applicableTimesheetTypes = TimesheetTypes.Where((tt) =>
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.AssetInspectionPaused) != 0 ||
                (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container) && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.FormInspectionPaused) != 0 ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance && (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.SurveillanceInspectionPaused) != 0).ToList();

            // This branch runs before the try block, so exceptions here reach the caller instead
            // of being logged and returned as Failed.
            if (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
            {
                if (!Validate(false, true).Valid)
                {
                    return StopInspectionResult.TimesheetCancelled;
                }

                if (forceNoTimesheet)
                {
                    // A started status is created only when the inspection was never started or
                    // was Planned.
                    await SaveAndClose(CurrentInspectionStatus == null || CurrentInspectionStatus == DatabaseValue.InspectionStatus.Planned);
                    return StopInspectionResult.Success;
                }

                // When no timesheet type applies, SaveAndClose runs directly and the call returns
                // true, so the result is Success.
                if (!await NavigateToTimesheetThenAction(applicableTimesheetTypes, () => SaveAndClose(CurrentInspectionStatus == null || CurrentInspectionStatus == DatabaseValue.InspectionStatus.Planned)))
                {
                    return StopInspectionResult.TimesheetCancelled;
                }
                return StopInspectionResult.Success;
            }

            // Reached only by the remaining categories, such as Asset.
            if (!Validate(false, true).Valid)
            {
                return StopInspectionResult.TimesheetCancelled;
            }

            try
            {
                var previousInspectionStatus = CurrentInspectionStatus;

                switch (CurrentInspectionStatus)
                {
                    // Stopping an inspection that was never started means removing it from the
                    // route; it has no status to update.
                    case null:
                        await DeleteFromRoute();
                        return StopInspectionResult.Success;
                    case DatabaseValue.InspectionStatus.Started:
                    case DatabaseValue.InspectionStatus.Recommenced:
                        // Forcing no timesheet sets Paused directly; otherwise Paused is set only
                        // from the timesheet's post-save callback.
                        if (forceNoTimesheet)
                        {
                            CurrentInspectionStatus = DatabaseValue.InspectionStatus.Paused;
                        }
                        else if (!await NavigateToTimesheetThenAction(applicableTimesheetTypes, () =>
                        {
                            // The map is flagged to reload when the view reappears, unless the
                            // inspection is a road route.
                            _reloadMapInViewAppeared = !IsRouteRoad;
                            return Task.Run(() => CurrentInspectionStatus = DatabaseValue.InspectionStatus.Paused);
                        }))
                        {
                            return StopInspectionResult.TimesheetCancelled;
                        }
                        // Other statuses, such as Paused or Completed, leave the status as it is
                        // and still go through the status update below.
                        break;
                }

                // Child and other-direction inspections are refreshed here, before the status
                // update that follows.
                ChildInspections = await _inspectionService.ChildAndOtherDirectionInspections(Inspection._id);

                // The status is not null here: a null status returned above after the removal
                // from the route.
                var inspectionStatus = await UpdateStatusForAllInspections(CurrentInspectionStatus.Value);
                // A null status result passes a null date into the conversion.
                LatestStatusDate = TimeUtility.LocalDateFromUTCUnixTime(inspectionStatus?.StatusDate);
                // StartedStatusDate is set only the first time; later stops keep the original
                // value.
                if (!StartedStatusDate.HasValue)
                {
                    StartedStatusDate = LatestStatusDate;
                }
                // A failed status write reverts the in-memory status, so Changed below is not set
                // by this stop.
                if (inspectionStatus == null)
                {
                    CurrentInspectionStatus = previousInspectionStatus;
                }

                // The map is refreshed only when the screen stays open: line geometry for linear
                // assets, and the non-linear asset otherwise.
                if (AssetType != null && !_closeOnSave)
                {
                    if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                    {
                        await UpdateInspectionLinesOnMap(false);
                    }
                    else
                    {
                        await LoadNonLinearAsset();
                    }
                }

                // The |= keeps Changed true when earlier edits already set it, even if the status
                // did not move.
                Changed |= CurrentInspectionStatus != previousInspectionStatus;
                if (Changed)
                {
                    await SaveWorkflow(false);
                    if (syncAfterStop)
                    {
                        Sync(null).DoNotAwait();
                    }
                    // When the screen stays open, listeners get the new status with the
                    // pauseTracking flag, and the workflow becomes read-only.
                    if (!_closeOnSave)
                    {
                        StatusChanged?.Invoke(this, new StatusChangedEventArgs { Inspection = this.Inspection, InspectionStatus = this._currentInspectionStatus, PauseTracking = pauseTracking });
                        this.WorkflowViewModel.SetEditable(false);
                    }
                    MayCloseInspection?.Invoke(this, new CloseInspectionEventArgs { InspectionTypeCategory = InspectionTypeCategory, InspectionStatus = CurrentInspectionStatus, Close = _closeOnSave });
                }
                return StopInspectionResult.Success;
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Unable to stop inspection: {Inspection?._id}", ex);
                // Failed comes only from exceptions inside the try block.
                return StopInspectionResult.Failed;
            }
            finally
            {
                EnableBackButton?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Asks for confirmation, and declining does nothing. For an inspection with a Modified
        /// value, it sets Status to 1 on it and on every child and updates each one; DeleteRaised
        /// is raised either way after confirmation.
        /// </summary>
        async Task DeleteFromRoute()
        {
            if (await _userDialogService.ConfirmAsync("Are you sure you want to remove this inspection from the route?", "Are you sure?"))
            {
                if (Inspection.Modified.HasValue)
                {
                    Inspection.Status = 1;
                    await _inspectionService.Repository.UpdateAsync(Inspection, true, default(CancellationToken));
                    foreach (Inspection childInspection in ChildInspections)
                    {
                        childInspection.Status = 1;
                        await _inspectionService.Repository.UpdateAsync(childInspection, true, default(CancellationToken));
                    }
                }
                DeleteRaised.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shows a loading indicator for the whole save, which closes when the using block ends.
        /// The order is: the inspection family, comments, actions, the workflow, an optional
        /// started status, the selected quick inspections' actions, and finally the close event.
        /// </summary>
        public async Task SaveAndClose(bool createStartedStatus)
        {
            using (_userDialogService.LoadingWithCatch("Saving..."))
            {
                await SaveInspectionFamily();

                await SaveComments();
                await SaveActions(Inspection._id, Inspection.UniqueID);
                await SaveWorkflow(false);

                if (createStartedStatus)
                {
                    // The started status is created only after all data has been saved.
                    await StartInspection(false, true);
                }

                // Only quick inspections the user selected have their actions saved.
                var startedQuickInspections = QuickInspections.Where((quickInspection) => quickInspection.Selected);
                foreach (var quickInspection in startedQuickInspections)
                {
                    await quickInspection.SaveActions(quickInspection.Inspection._id, quickInspection.Inspection.UniqueID);
                }

                MayCloseInspection?.Invoke(this, new CloseInspectionEventArgs { InspectionTypeCategory = InspectionTypeCategory, InspectionStatus = CurrentInspectionStatus, Close = _closeOnSave });
            }
        }

        /// <summary>
        /// Clears any loading indicators before navigating. When clearMap is true, it clears the
        /// map first and shows it again only after the target screen returns its result.
        /// </summary>
        async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            _userDialogService.ClearLoadingStack();

            if (clearMap)
            {
                this.MapViewModel.ClearMap(false);
            }

            var result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);

            if (clearMap)
            {
                await this.MapViewModel.ShowingMap();
            }

            return result;
        }

        /// <summary>
        /// Returns false only when the timesheet screen opens and its result is null or not
        /// confirmed. With no applicable types, or when timesheets can't be created, postSaveAction
        /// runs directly and the result is true.
        /// </summary>
        public async Task<bool> NavigateToTimesheetThenAction(List<TimesheetTypeWithCompany> timesheetTypes, Func<Task> postSaveAction, Func<Task<List<ITableUploadable>>> preSaveAction = null)
        {
            if (timesheetTypes != null && timesheetTypes.Count > 0 && CanCreateTimesheets)
            {
                return (await NavigateTo<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(new TimesheetViewArguments
                {
                    InspectionID = Inspection._id,
                    InspectionUniqueID = Inspection.UniqueID,
                    ContractID = SelectedContract?._id,
                    OwnerCompanyID = InspectionType?.CompanyID,
                    TimesheetTypes = timesheetTypes,
                    PreSaveCallback = preSaveAction == null ? null : new TimesheetPreSaveCallback(async () =>
                    {
                        if (preSaveAction != null)
                            return await preSaveAction();

                        return null;
                    }),
                    PostSaveCallback = new TimesheetPostSaveCallback(async () =>
                    {
                        if (postSaveAction != null)
                            await postSaveAction();
                    })

                }, false))?.Confirm == true;
            }
            else
            {
                // Without a timesheet, the post-save action runs immediately instead of after a
                // timesheet save.
                if (postSaveAction != null)
                    await postSaveAction();
            }
            return true;
        }

        /// <summary>
        /// Saves the inspection family and returns its result.
        /// </summary>
        public async Task<List<ITableUploadable>> Save()
        {
            return await SaveInspectionFamily();
        }

        /// <summary>
        /// Saves the main inspection, runs SaveParentedModules, saves the child and other-direction
        /// inspections in OtherDirectionInspectionID order, then saves each selected quick
        /// inspection. It returns the main inspection as a one-item list, which
        /// CompleteInspection's pre-save step returns in the same shape.
        /// </summary>
        public async Task<List<ITableUploadable>> SaveInspectionFamily()
        {
            await SaveInspection(Inspection);

            SaveParentedModules?.Execute(Inspection);

            var otherInspections = ChildInspections.OrderBy(i => i.OtherDirectionInspectionID);
            foreach (Inspection i in otherInspections)
            {
                await SaveInspection(i);
            }

            var quickInspections = QuickInspections.Where((quickInspection) => quickInspection.Selected);
            foreach (EditQuickInspectionViewModel quickInspection in quickInspections)
            {
                // These links are copied after the main inspection has been saved, so each quick
                // inspection carries the main inspection's current group ids and _id.
                quickInspection.Inspection.InspectionGroupID = Inspection.InspectionGroupID;
                quickInspection.Inspection.InspectionGroupUniqueID = Inspection.InspectionGroupUniqueID;
                quickInspection.Inspection.QuickInspectionParentID = Inspection._id;

                await quickInspection.Save();
            }

            return Inspection == null ? null : new List<ITableUploadable> { Inspection };
        }
    }
}
