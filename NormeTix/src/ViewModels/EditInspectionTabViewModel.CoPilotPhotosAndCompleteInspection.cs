/*
 * Handles three tasks for the inspection tab: saving photos against a job that a request has
 * already created, completing an inspection together with its opposite-direction partner, and
 * reacting to changes in the inspection list. Photo saving can be serialized through the shared
 * _photoSemaphore when the caller asks for it. Completion works in two stages. First the matching
 * entry view model is completed and shown as Paused on the map. Then the group view model
 * completes it and the map shows it as Completed. The list-change handler refreshes the map's
 * inputs and rewires each entry's save command. It also prepares the timesheet and
 * planned-resource lists from the first inspection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross.ViewModels;
using MvvmCross.Commands;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Saves the request's photos as Before photos on its job. If the request or its
        /// CreateJobResult carries no job, only the log entry is written and no toast is shown.
        /// When useSemaphore is true, the semaphore is held for the whole call, so concurrent
        /// callers that pass true save one at a time.
        /// </summary>
        private async Task CoPilotPhotosTaken(QuickJobRequest request, bool useSemaphore = false)
        {
            try
            {

                if (useSemaphore)
                {
                    await _photoSemaphore.WaitAsync();
                }

                // The count is logged as empty text when the request or its photo list is null.
                await _logService.AddLog(LogLevel.Debug, nameof(EditInspectionTabViewModel), $"CoPilotPhotosTaken, pictures: {request?.Photos?.Count}", LogKeyList);

                var job = request?.CreateJobResult?.Job;

                if (job != null)
                {
                    // Each photo is reduced to its raw bytes and stored under the "Job" table
                    // using both the numeric id and the unique id of the job.
                    var photosSaved = await _photoService.SavePhotos(request.Photos.ConvertAll(p => p.Bytes), "Job", job._id, job.UniqueID, true, PhotoType.Before, null);
                    await _logService.AddLog(LogLevel.Debug, nameof(EditInspectionTabViewModel), "CoPilotPhotosTaken, pictures saved", LogKeyList);

                }
            }
            catch (Exception ex)
            {
                // A failure in any step above, including logging or saving, ends here. The error
                // is shown and logged at Critical but not rethrown, so the caller carries on.
                _userDialogService.Toast(new ToastConfig("A job was NOT created, please add the job and photos manually.")
                {
                    BackgroundColor = Colour.ColourBad,
                    Duration = TimeSpan.FromSeconds(3),
                    MessageTextColor = System.Drawing.Color.White,
                });

                await _logService.AddLog(LogLevel.Critical, nameof(EditInspectionTabViewModel), "CoPilotPhotosTaken failed", ex, LogKeyList);
            }
            finally
            {
                // The semaphore is released only under the same flag that made the call wait on
                // it, which keeps its count balanced.
                if (useSemaphore) { _photoSemaphore.Release(); }
            }
        }

        private async Task CompleteInspection(int? inspectionID)
        {
            // Nothing is completed when no tab hosts the group view model.
            var editInspectionGroupViewModel = (EditInspectionGroupViewModel)Tabs.FirstOrDefault(tab => tab.ViewModel is EditInspectionGroupViewModel)?.ViewModel;
            if (editInspectionGroupViewModel == null)
            {
                return;
            }

            // A snapshot of the entries is searched for the one whose inspection id matches the
            // argument.
            var previousInspectionVM = editInspectionGroupViewModel.Inspections.ToList().Find(i => i.Inspection?._id == inspectionID);
            var previousInspection = previousInspectionVM?.Inspection;
            Inspection OppositeInspection = null;
            // The partner is resolved both ways. Example: if inspection 10 has
            // OtherDirectionInspectionID 11, record 11 is loaded and inspectionID becomes 11, so
            // the group later completes 11. If 10 has no link but record 12 points to 10, record
            // 12 becomes the partner and inspectionID stays 10.
            if (previousInspection?.OtherDirectionInspectionID != null)
            {
                inspectionID = previousInspection.OtherDirectionInspectionID;
                IWritableRepositoryAsync<Inspection> inspectionRepository = _inspectionService.Repository;
                OppositeInspection = await inspectionRepository.FindAsync(i => i._id == inspectionID);
            }
            else
            {
                IWritableRepositoryAsync<Inspection> inspectionRepository = _inspectionService.Repository;
                OppositeInspection = await inspectionRepository.FindAsync(i => i.OtherDirectionInspectionID == inspectionID);
            }

            if (previousInspectionVM != null)
            {
                // The entry is completed before the map is redrawn, so the map and tracking lines
                // reflect its updated state.
                await previousInspectionVM.CompleteInspection(false, false, false);
                InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                {
                    Inspection = previousInspectionVM.Inspection,
                    InspectionStatus = InspectionStatus.Paused
                }, false);

                // An entry without an inspection passes a null unique id and an id of 0.
                await RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute, previousInspectionVM.Inspection?.UniqueID, previousInspectionVM.Inspection?._id ?? 0);

                if (OppositeInspection != null)
                {
                    InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                    {
                        Inspection = OppositeInspection,
                        InspectionStatus = InspectionStatus.Paused
                    }, false);

                    await RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute, OppositeInspection.UniqueID, OppositeInspection._id);
                }
            }

            // Group-level completion runs only when headers exist. It uses inspectionID, which may
            // now be the partner's id; a null id is passed as 0. The Completed status set here
            // replaces the Paused status set above for the same inspections.
            if (editInspectionGroupViewModel.InspectionHeaders?.Any() == true)
            {
                var resp = await editInspectionGroupViewModel.CompleteInspection(inspectionID ?? 0);
                InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                {
                    Inspection = resp.InspectionWithRouteRoad.Inspection,
                    InspectionStatus = InspectionStatus.Completed
                }, false);

                if (OppositeInspection != null)
                {
                    InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus()
                    {
                        Inspection = OppositeInspection,
                        InspectionStatus = InspectionStatus.Completed
                    }, false);
                }
            }
        }

        /// <summary>
        /// Runs on every change to the group's inspection collection and rebuilds every dependent
        /// view from the current list.
        /// </summary>
        private async void EditInspectionGroupViewModel_InspectionsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var inspectionListViewModel = EditInspectionGroupViewModel;
            var inspectionEntryViewModels = inspectionListViewModel.Inspections.ToList();
            if (InspectionMapViewModel != null)
            {
                InspectionMapViewModel.Inspections = inspectionEntryViewModels.ConvertAll(i => i.Inspection);
                // Only entries whose selected asset has a contract road id contribute, so this
                // list can be shorter than the inspections list.
                InspectionMapViewModel.InspectionContractRoadIds = inspectionEntryViewModels.Where(i => i.SelectedAsset?.ContractRoadID != null).ToList().ConvertAll(i => i.SelectedAsset.ContractRoadID.Value);
            }

            foreach (var model in EditInspectionGroupViewModel.Inspections)
            {
                // The command is reassigned to every entry on every change, so entries added later
                // also save the parented module tabs.
                model.SaveParentedModules = new MvxAsyncCommand<Inspection>(SaveAllParentedModuleTabs);
            }

            SetMapViewAddJobEnabled();

            // Documents reload in the background; the rest of this handler does not wait for it.
            TaskExtensions.DoNotAwait(ReloadDocuments());

            if (EditInspectionGroupViewModel.Inspections.Any())
            {
                // Only the first inspection drives the timesheet and planned-resource lists.
                var inspectionViewModel = EditInspectionGroupViewModel.Inspections[0];
                if (inspectionViewModel != null)
                {
                    int? contractID = EditInspectionGroupViewModel?.SelectedContract?._id;
                    // The company comes from the selected inspection type. Failing that, it comes
                    // from the first header's InspectionTypeCompanyId, and otherwise it is 0.
                    int inspectionTypeCompanyID = EditInspectionGroupViewModel.SelectedInspectionType?.CompanyID ?? EditInspectionGroupViewModel.InspectionHeaders.FirstOrDefault()?.InspectionTypeCompanyId ?? 0;
                    string overridingACIItem = null;
                    string overridingACIItemTypeName = null;
                    int? overridingACIItemTypeID = null;
                    // For Surveillance, Form and Container types, permissions are checked against
                    // the inspection type itself, by name and id. For other types they are checked
                    // against this view model's AclItem. Exactly one of the two forms is set.
                    if (EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance ||
                        EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form ||
                        EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container)
                    {
                        overridingACIItemTypeName = nameof(InspectionType);
                        overridingACIItemTypeID = EditInspectionGroupViewModel.SelectedInspectionType._id;
                    }
                    else
                    {
                        overridingACIItem = this.AclItem;
                    }

                    var timesheetListViewModel = TimesheetListViewModel;
                    // CommitTimesheetChanges is the inverse of NewInspection, so it is false while
                    // the inspection is still new.
                    var timeSheetVMArgs = new TimesheetListViewModelArguments()
                    {
                        SourceTableIds = new List<int> { inspectionViewModel.Inspection._id },
                        SourceTableUniqueIds = new List<string> { inspectionViewModel.Inspection.UniqueID },
                        SourceTableName = nameof(Inspection),
                        ContractId = contractID,
                        AssetOwnerCompanyId = inspectionTypeCompanyID,
                        CanCreate = await _permissionsService.IsCompanyAndUserAllowed(inspectionTypeCompanyID, contractID, overridingACIItem, "Device - Create Timesheets", false, false, overridingACIItemTypeName, overridingACIItemTypeID),
                        TimesheetTypesForCreation = EditInspectionGroupViewModel.TimesheetTypes,
                        PlannedResource = false,
                        CommitTimesheetChanges = !EditInspectionGroupViewModel.NewInspection,
                    };

                    timesheetListViewModel.Prepare(timeSheetVMArgs);

                    timesheetListViewModel = null;
                    timeSheetVMArgs = null;

                    var plannedResourceViewModel = PlannedResourcesViewModel;
                    // These arguments match the timesheet arguments except that PlannedResource is
                    // true and creation is gated by the planned-resource permission, which is
                    // awaited separately.
                    var plannedResourceVMArgs = new TimesheetListViewModelArguments()
                    {
                        SourceTableIds = new List<int> { inspectionViewModel.Inspection._id },
                        SourceTableUniqueIds = new List<string> { inspectionViewModel.Inspection.UniqueID },
                        SourceTableName = nameof(Inspection),
                        PlannedResource = true,
                        ContractId = contractID,
                        AssetOwnerCompanyId = inspectionTypeCompanyID,
                        CanCreate = await _permissionsService.IsCompanyAndUserAllowed(inspectionTypeCompanyID, contractID, overridingACIItem, "Device - Create Planned Resources", false, false, overridingACIItemTypeName, overridingACIItemTypeID),
                        TimesheetTypesForCreation = EditInspectionGroupViewModel.TimesheetTypes,
                        CommitTimesheetChanges = !EditInspectionGroupViewModel.NewInspection,
                    };

                    plannedResourceViewModel.Prepare(plannedResourceVMArgs);

                    plannedResourceViewModel = null;
                    plannedResourceVMArgs = null;
                }
            }
        }
    }
}
