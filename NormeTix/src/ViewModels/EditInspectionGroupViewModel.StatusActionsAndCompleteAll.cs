/*
 * Records status changes for the inspections of a group and saves and completes the group as a
 * whole. The pause, complete and start/resume methods each find one header. Each writes the new
 * status through the inspection service, passing the current location when one is known, then
 * copies that status onto the header and sets Changed. CreateInspectionViewModel builds each child
 * inspection view model from the IoC container and hooks its events and actions back into this
 * view model, so a child can save the whole group, pause its siblings or close the view.
 * CompleteAllInspections asks about timesheets and stores a new group first. It then re-points
 * every inspection at the group's _id before creating the remaining inspections, with group
 * pausing and view loading switched off until it finishes.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        /// <summary>
        /// Acts only on the first header whose view status is Running and returns it, or null when
        /// no header is running. The service call comes first, so if it throws, the header keeps
        /// its old status and Changed stays unset.
        /// </summary>
        public async Task<EditInspectionHeaderViewModel> PauseRunningInspection()
        {
            foreach (EditInspectionHeaderViewModel header in InspectionHeaders)
            {
                if (header.InspectionStatusForView == ViewLogic.Enumerations.InspectionStatus.Running)
                {
                    DatabaseValue.InspectionStatus newStatus = DatabaseValue.InspectionStatus.Paused;
                    // Coordinates are null when there is no location tracking service or it has no
                    // current location; the status is still recorded.
                    await _inspectionService.AddStatusForInspectionAndChildren(header.InspectionWithRouteRoad.Inspection, newStatus,
                                                        null, _locationTrackingService?.CurrentLocation?.Coordinates);
                    // The header's timestamp is read from the device clock as Unix time after the
                    // service call has finished.
                    header.SetCurrentInspectionStatus(newStatus, TimeUtility.UnixTime.AsUnixTime());
                    header.Changed = true;
                    return header;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Matches on the inspection _id and completes that header whatever its current status,
        /// with no running check as in pausing. The first match wins, and null is returned when no
        /// header has that ID.
        /// </summary>
        public async Task<EditInspectionHeaderViewModel> CompleteInspection(int inspectionID)
        {
            foreach (EditInspectionHeaderViewModel header in InspectionHeaders)
            {
                if (header.InspectionWithRouteRoad.Inspection._id == inspectionID)
                {
                    DatabaseValue.InspectionStatus newStatus = DatabaseValue.InspectionStatus.Completed;
                    await _inspectionService.AddStatusForInspectionAndChildren(header.InspectionWithRouteRoad.Inspection, newStatus,
                                                        null, _locationTrackingService?.CurrentLocation?.Coordinates);
                    header.SetCurrentInspectionStatus(newStatus, TimeUtility.UnixTime.AsUnixTime());
                    header.Changed = true;
                    return header;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no header matches or the matched header is already Running in the
        /// view.
        /// </summary>
        public async Task StartOrResumeInspection(string inspectionUniqueID)
        {
            // A header matches when the UniqueID belongs to its main inspection or to its other
            // direction inspection, but the status is written only to the main inspection. For
            // example, resuming by the other direction's UniqueID changes the main inspection's
            // status.
            var header = InspectionHeaders.ToList().Find(i => i.InspectionWithRouteRoad?.Inspection?.UniqueID == inspectionUniqueID || i.OtherDirectionInspection?.UniqueID == inspectionUniqueID);

            if (header != null)
            {
                if (header.InspectionStatusForView == ViewLogic.Enumerations.InspectionStatus.Running)
                    return;

                // A header that was Paused becomes Recommenced, and any other status that is not
                // running becomes Started.
                DatabaseValue.InspectionStatus newStatus = header.InspectionStatus == DatabaseValue.InspectionStatus.Paused ? DatabaseValue.InspectionStatus.Recommenced : DatabaseValue.InspectionStatus.Started;
                await _inspectionService.AddStatusForInspectionAndChildren(header.InspectionWithRouteRoad.Inspection, newStatus,
                                                    null, _locationTrackingService?.CurrentLocation?.Coordinates);
                header.SetCurrentInspectionStatus(newStatus, TimeUtility.UnixTime.AsUnixTime());
                header.Changed = true;
            }
        }

        /// <summary>
        /// Builds the child view model for an existing inspection, or for a new one when inspection
        /// is null. Properties, event handlers and actions are all set before Prepare and the
        /// awaited Initialize, so initialization already runs with the finished arguments and every
        /// handler attached.
        /// </summary>
        private async Task<EditInspectionViewModel> CreateInspectionViewModel(Inspection inspection, List<Inspection> childInspections, string assetUniqueID, int? assetID)
        {
            // Every active reference item is loaded again on each call and handed to the child
            // through the arguments.
            List<ReferenceItem> allReferenceItems = await _referenceItemRepository.WhereAsync(ri => ri.Status == (int)DatabaseValue.Status.Active);

            // We create the instance from the IoC to get all the other injected dependancies
            EditInspectionViewModel newInspection = Mvx.IoCProvider.IoCConstruct<EditInspectionViewModel>();

            // NewInspection is true exactly when no inspection is passed, and AssignedUserId is
            // then null as well.
            EditInspectionViewModelArguments arguments = new EditInspectionViewModelArguments
            {
                AllowAddJobs = AllowAddJobs,
                AllReferenceItems = allReferenceItems,
                AssetType = _assetType,
                AssetId = assetID,
                AssetUniqueId = assetUniqueID,
                CanEditInspection = CanEditInspection,
                CanEditPhotos = _canEditPhotos,
                CanViewAssetDetails = _canViewAssetType,
                ChildInspections = childInspections,
                Contract = SelectedContract,
                EnableTimesheets = CanCreateTimesheets,
                Inspection = inspection,
                InspectionGroup = InspectionGroup,
                InspectionType = SelectedInspectionType,
                JobAssetTypes = JobAssetTypes.ToList(),
                JobUniqueId = Arguments.JobUniqueID,
                NextNewInspectionGroupID = _nextNewInspectionGroupID,
                NextNewInspectionID = _nextNewInspectionID,
                NewInspection = inspection == null,
                ParentSourceTableName = Arguments.ParentSourceTableName,
                ParentSourceTableUniqueID = Arguments.ParentSourceTableUniqueID,
                ParentSourceTableID = Arguments.ParentSourceTableID,
                TemporaryInspection = Arguments.TemporaryInspection?.Clone() as Inspection,
                TemporaryInspectionGroup = Arguments.TemporaryInspectionGroup?.Clone() as InspectionGroup,
                TemporaryInspectionTaskGroups = Arguments.TemporaryInspectionTaskGroups?.ConvertAll(tg => tg.CopyInstance()),
                ContainerInspectionID = Arguments.ContainerInspectionID,
                ContainerInspectionUniqueID = Arguments.ContainerInspectionUniqueID,
                ContainerItemSourceTableID = Arguments.ContainerItemSourceTableID,
                AssignedUserId = inspection?.AssignedUserID
            };

            newInspection.CapitalWorkID = CapitalWorkID;
            newInspection.JobID = JobID;
            newInspection.JobUniqueId = JobUniqueId;
            // Awaited so the surveillance parent is set before any handlers are attached or the
            // child is prepared.
            await newInspection.SetSurveillanceParentInspection(SurveillanceParentInspectionID);
            newInspection.SurveillanceParentInspectionUniqueID = SurveillanceParentInspectionUniqueID;
            newInspection.NextNewInspectionGroupID = _nextNewInspectionGroupID;
            newInspection.NextNewInspectionID = _nextNewInspectionID;
            newInspection.AddInspectionJob += Inspection_AddInspectionJob;
            newInspection.JobAddedToInspection += Inspection_JobAddedToInspection;
            newInspection.AssetChanged += Inspection_AssetChanged;
            newInspection.ShowEndLocationChanged += Inspection_ShowEndLocationChanged;
            newInspection.ChainageChanged += Inspection_ChainageChanged;
            newInspection.OtherDirectionAddedOrRemoved += Inspection_OtherDirectionAddedOrRemoved;
            // Starts true and is cleared only for a new inspection, after CreateInspections has
            // run. An existing inspection therefore loads its children during initialization,
            // while a new one keeps the ones CreateInspections made.
            arguments.LoadChildInspections = true;

            bool disableBrokenRouteRoadInspection = false;

            if (inspection == null)
            {
                // The IDs of the selected child inspection types go to CreateInspections with the
                // selected type and the contract _id, which is null when no contract is selected.
                int[] selectedItems = SelectedChildInspectionTypes.Select(it => it.ID).ToArray();
                await newInspection.CreateInspections(SelectedInspectionType._id, SelectedContract?._id, selectedItems);
                arguments.LoadChildInspections = false;
            }

            if (disableBrokenRouteRoadInspection)
            {
                newInspection.SelectedStartPoint = null;
                newInspection.SelectedEndPoint = null;
                newInspection.StartDistancePast = null;
                newInspection.EndDistancePast = null;
            }

            newInspection.AlertRaised += (object sender, AlertEventArgs args) => ShowAlert(args.Title, args.Message, args.CloseViewAfterReading);
            // Removes the child that raised the event from Inspections and marks the group as
            // changed.
            newInspection.DeleteRaised += (object sender, EventArgs args) =>
            {
                Inspections.RemoveItems(new List<EditInspectionViewModel>() { sender as EditInspectionViewModel });
                _changed = true;
            };
            // Through these actions a child can save the whole group, and can pause its running
            // siblings; newInspection is captured so PauseGroup skips the child that asked.
            newInspection.CreateInspectionGroupAction = CreateEntireGroup;
            newInspection.PauseOtherInspectionsInGroupAction = () => PauseGroup(newInspection);
            // Deregister runs every time this event fires. Closing follows only when args.Close is
            // set, or when the category is Form, Container, Surveillance or ParentedModule and the
            // status is Started. A null category becomes the enum default through
            // GetValueOrDefault, and CloseRequested is awaited only when something subscribes to
            // it.
            newInspection.MayCloseInspection += async (object sender, EditInspectionViewModel.CloseInspectionEventArgs args) =>
            {
                Deregister();

                // There's a few cases where the overview should close
                // Form and Surveillance inspections require only these two locations to create
                // Other inspection types may also need to use container inventory items from the parent asset - e.g. CBS Data Capture inspection
                if ((new List<DatabaseValue.InspectionTypeCategory>() { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container, DatabaseValue.InspectionTypeCategory.Surveillance, DatabaseValue.InspectionTypeCategory.ParentedModule }.Contains(args.InspectionTypeCategory.GetValueOrDefault()) &&
                    args.InspectionStatus == DatabaseValue.InspectionStatus.Started) || args.Close)
                {
                    if (CloseRequested != null)
                        await CloseRequested();
                }
            };
            newInspection.StatusChanged += Inspection_StatusChanged;
            newInspection.UpdateMapButtonVisibility += NewInspection_UpdateMapButtonVisibility;
            // These two handlers keep ShowingInspectionJobsList in step with whether the child is
            // showing its jobs list.
            newInspection.JobsListShown += (object sender, EventArgs args) => 
            {
                ShowingInspectionJobsList = true;
            };
            newInspection.JobsListHidden += (object sender, EventArgs args) => 
            {
                ShowingInspectionJobsList = false;
            };
            newInspection.SelectAssetTypeForJob = (Action<AssetTypeGroupedByName> action) => Inspection_AssetTypeForJob(action);
            // Prepare runs only now, after LoadChildInspections has reached its final value.
            newInspection.Prepare(arguments);
            await newInspection.Initialize();
            return newInspection;
        }

        /// <summary>
        /// Relays the child's event with this group view model as the sender.
        /// </summary>
        private void Inspection_JobAddedToInspection(object sender, InspectionMapViewModel.JobAddedToInspectionEventArgs e)
        {
            JobAddedToInspection?.Invoke(this, e);
        }

        /// <summary>
        /// Viewing needs both an active contract asset type row for the asset type and the "Device
        /// - View" permission. Because &amp;&amp; short-circuits, the permission service is not
        /// called when no such row exists.
        /// </summary>
        private async Task SetCanViewAssetType()
        {
            int? assetTypeId = AssetType?._id;
            _canViewAssetType = await _contractAssetTypeRepository.FindAsync(cat => cat.AssetTypeID == assetTypeId && cat.Status == (int)DatabaseValue.Status.Active) != null &&
                await _permissionsService.IsCompanyAndUserAllowed(AssetType.CompanyID.GetValueOrDefault(), null, null, "Device - View", true, false, "AssetType", AssetType._id);

            // Cache permission
            if (assetTypeId.HasValue)
                _viewAssetTypePermissions[assetTypeId.Value] = _canViewAssetType;
        }

        /// <summary>
        /// Checks the _newInspection field to decide on inserting the group, but clears the
        /// NewInspection property afterwards. InspectionGroupCreated is awaited only when something
        /// subscribes to it.
        /// </summary>
        private async Task CreateEntireGroup()
        {
            if (_newInspection)
            {
                await _inspectionGroupRepository.InsertOrUpdateAsync(InspectionGroup);
            }

            if (!_inspections.IsNullOrEmpty())
            {
                foreach (EditInspectionViewModel inspectionViewModel in _inspections)
                {
                    // The family is saved first, and the inspection's _id and UniqueID are read
                    // afterwards, so SaveActions receives the values present after that save.
                    await inspectionViewModel.SaveInspectionFamily();

                    Inspection inspection = inspectionViewModel.Inspection;
                    await inspectionViewModel.SaveActions(inspection._id, inspection.UniqueID);

                    // Only quick inspections marked Selected get their actions saved; the rest are
                    // skipped.
                    foreach (EditQuickInspectionViewModel quickInspectionViewModel in inspectionViewModel.QuickInspections.Where(quickInspection => quickInspection.Selected))
                    {
                        await quickInspectionViewModel.SaveActions(quickInspectionViewModel.Inspection._id, quickInspectionViewModel.Inspection.UniqueID);
                    }
                }
            }

            NewInspection = false;

            if (InspectionGroupCreated != null)
                await InspectionGroupCreated();
        }

        /// <summary>
        /// Pauses every other child whose view status is Running, unless PauseGroupEnabled is off,
        /// as it is during Complete All. The child that asked is excluded by reference.
        /// </summary>
        private async Task PauseGroup(EditInspectionViewModel runningInspection)
        {
            if (!PauseGroupEnabled) { return; }

            // The query is lazy: it is evaluated once by IsNullOrEmpty and again by the foreach.
            IEnumerable<EditInspectionViewModel> inspectionViewModelsToPause = _inspections
                .Where(inspectionViewModel =>
                    inspectionViewModel != runningInspection
                    && inspectionViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Running);

            if (inspectionViewModelsToPause.IsNullOrEmpty()) { return; }

            // The loading dialog stays up until every selected child has been stopped, in order,
            // and is disposed when the using block ends.
            using (_userDialogService.LoadingWithCatch("Pausing other inspections..."))
            {
                foreach (EditInspectionViewModel inspectionViewModel in inspectionViewModelsToPause)
                {
                    await inspectionViewModel.StopInspection(false, true, false);
                }
            }
        }

        /// <summary>
        /// The timesheet prompt is answered before the flags are cleared. Any exception is logged
        /// and shown as an alert, and the finally block turns pausing and view loading back on even
        /// after a failure.
        /// </summary>
        public async Task CompleteAllInspections(string comment)
        {
            try
            {
                bool addTimesheet = await PromptToCreateTimesheetsForAllInspections();
                PauseGroupEnabled = false;
                TriggerLoadingInViewEnabled = false;

                if (NewInspection)
                {
                    await _inspectionGroupRepository.InsertOrUpdateAsync(InspectionGroup);
                    NewInspection = false;
                }
                // A new group gets its _id only once it is inserted, and a stored one a new _id
                // once uploaded, so every header's inspection is re-pointed at that _id here. If
                // this step ran before the insert, the inspections would keep the old group ID.
                InspectionHeaders.ToList().ForEach(header => header.InspectionWithRouteRoad.Inspection.InspectionGroupID = InspectionGroup._id);

                try
                {
                    // Logs a diagnostic when the group's ContractID is 90 and the headers mix
                    // saved inspections (_id above zero) with unsaved ones. It sits in its own try
                    // block, so a logging failure cannot stop the completion.
                    if (InspectionGroup.ContractID == 90 && InspectionHeaders.Any(i => i.InspectionWithRouteRoad?.Inspection?._id > 0) && InspectionHeaders.Any(header => header.InspectionWithRouteRoad?.Inspection?._id <= 0))
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG", $"Inspections {string.Join(", ", InspectionHeaders.Select(header => header.InspectionWithRouteRoad?.Inspection?._id))} are having their InspectionGroupID set to {InspectionGroup._id} in CompleteAllInspections", _fullSyncService.LastUsedHost);
                }
                catch
                {
                }

                if (addTimesheet)
                {
                    // With a timesheet wanted, creating the remaining inspections is handed to the
                    // timesheet flow as a callback instead of being run here; without one it runs
                    // straight away.
                    await NavigateToCompleteAllTimesheet(
                        InspectionHeaders.ToList().ConvertAll(header => header.InspectionWithRouteRoad.Inspection),
                    async () => await CreateNonPrimaryInspections(comment), TimesheetTypes);
                }
                else
                {
                    await CreateNonPrimaryInspections(comment);
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionGroupViewModel), $"Failed to complete all inspections, group {InspectionGroup?._id} / {InspectionGroup?.UniqueID}", ex, _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync("We weren't able to complete all the inspections, please reopen the route and try again.", "Complete All failed");
            }
            finally
            {
                PauseGroupEnabled = true;
                TriggerLoadingInViewEnabled = true;
            }
        }

        /// <summary>
        /// Finds the header inspections that have no timesheet, matched on source table
        /// "Inspection" and the inspection _id. For example, with inspections 5, 6 and 7 and one
        /// timesheet for 6, inspections 5 and 7 remain, so the user is asked.
        /// </summary>
        private async Task<bool> PromptToCreateTimesheetsForAllInspections()
        {
            var inspections = InspectionHeaders.ToList().ConvertAll(header => header.InspectionWithRouteRoad.Inspection);
            var InspectionIDs = inspections.ConvertAll(i => i._id);

            var timesheetsForInspections = await _timesheetRepository.WhereAsync(t => t.SourceTableName == "Inspection" && InspectionIDs.Contains(t.SourceTableID));
            var inspectionIDsWithTimesheets = timesheetsForInspections.ConvertAll(t => t.SourceTableID);

            var inspectionsFiltered = inspections.Where(sr => !inspectionIDsWithTimesheets.Contains(sr._id)).ToList();

            // Prompts only when at least one timesheet type has the InspectionRouteCompleted
            // flag set and at least one inspection has no timesheet. With no flagged type or no
            // such inspection, it returns false without asking.
            return !TimesheetTypes.Where(tt => (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.InspectionRouteCompleted) != 0).IsNullOrEmpty() &&
                !inspectionsFiltered.IsNullOrEmpty() &&
                await _userDialogService.ConfirmAsync("Do you want to create a timesheet for any Inspections in this route without one?", okText: "Yes", cancelText: "No");
        }
    }
}
