/*
 * Creates the action records for a new inspection from its contract's tasks, optionally copying
 * values and reference items from an earlier inspection, and drives the cascading selection of
 * region, contract, route, inspection type and child inspection types for a group of inspections.
 * Choosing a region always reloads contracts, and a list that comes back with a single region or
 * contract selects it automatically. Choosing an inspection type resets the child type selection
 * and, when no inspections exist yet, creates either one new inspection or the route headers
 * before every inspection reloads its workflow, tasks and actions. The `_changed` flag records
 * user edits: the selection handlers set it, while status changes and `ClearChanged` reset it.
 * Each load sets its matching Loading flag for the duration of the fetch.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        /// <summary>
        /// Does nothing if the inspection already has actions, matched by either its unique ID or
        /// its numeric ID, so calling it twice does not create duplicate actions.
        /// </summary>
        public async Task CreateAndSaveNewActions(EditInspectionHeaderViewModel header, Inspection inspection)
        {
            var existingActions = await _inspectionActionRepository.WhereAsync(ia =>
                (ia.InspectionUniqueID != null && ia.InspectionUniqueID == inspection.UniqueID) || ia.InspectionID == inspection._id);
            if (!existingActions.IsNullOrEmpty())
            {
                return;
            }

            // Every task defined for this contract and inspection type becomes a candidate for one
            // action.
            IEnumerable<ITask> allTasks = await _inspectionTaskRepository.WhereAsync(it => it.ContractID == inspection.ContractID && it.InspectionTypeID == inspection.InspectionTypeID);

            // Removes top-level parent tasks, which are tasks that other tasks point to and that
            // have no parent of their own. Example: task 5 has no parent and task 6 has parent 5,
            // so validParentIDs is {5}; task 5 is dropped and task 6 is kept.
            var validParentIDs = allTasks.Where(t => t.ParentID.HasValue).Select(t => t.ParentID).Distinct().ToList();
            allTasks = allTasks.Where(it => !validParentIDs.Contains(it.TaskID) || it.ParentID.HasValue);

            List<InspectionAction> actionsToCopy = null;
            List<InspectionActionReferenceItem> referenceItemsToCopy = null;
            if (header.InspectionIdToCopy != null)
            {
                actionsToCopy = await _inspectionActionRepository.WhereAsync(ia => ia.Status == (int)DatabaseValue.Status.Active &&
                                                                                   (ia.InspectionUniqueID != null && ia.InspectionUniqueID == header.InspectionUniqueIdToCopy) ||
                                                                                   ia.InspectionID == header.InspectionIdToCopy);
                // Reference items are limited to those whose action ID is among the source
                // inspection's actions.
                var actionIds = actionsToCopy.Select(ia => ia._id);
                referenceItemsToCopy = await _inspectionActionReferenceItemRepository.WhereAsync(iari =>
                    iari.Status == (int)DatabaseValue.Status.Active && actionIds.Contains(iari.InspectionActionID));
            }

            if (actionsToCopy == null)
            {
                actionsToCopy = new List<InspectionAction>();
            }

            if (referenceItemsToCopy == null)
            {
                referenceItemsToCopy = new List<InspectionActionReferenceItem>();
            }

            foreach (var task in allTasks)
            {
                // Finds the source action linked to this task by comparing the source action's
                // TaskID with the task's _id. If none is found, the new action keeps only its
                // defaults.
                var actionToCopy = actionsToCopy.FirstOrDefault(a => a.TaskID == task._id);
                // Each action is saved before its reference items are built, so the items can
                // point at the action's _id and UniqueID.
                var action = await CreateAction(task, inspection._id, inspection.UniqueID, actionToCopy);
                await _inspectionActionRepository.InsertOrUpdateAsync(action);

                // The source action's reference items are matched by unique ID or by numeric ID.
                // Each one is copied under a new UniqueID that is linked to the new action, so the
                // source records are left unchanged.
                var existingReferenceItems = actionToCopy == null ? new List<InspectionActionReferenceItem>() :
                    referenceItemsToCopy.Where(iari => (iari.InspectionActionUniqueID != null && iari.InspectionActionUniqueID == actionToCopy.UniqueID) ||
                    iari.InspectionActionID == actionToCopy._id).ToList();
                foreach (var existingReferenceItem in existingReferenceItems)
                {
                    var referenceItem = new InspectionActionReferenceItem()
                    {
                        InspectionActionID = action._id,
                        InspectionActionUniqueID = action.UniqueID,
                        UniqueID = Guid.NewGuid().ToString(),
                        ActualModified = DateTime.UtcNow.ToLong(),
                        ReferenceItemID = existingReferenceItem.ReferenceItemID,
                        Status = (int)DatabaseValue.Status.Active
                    };

                    await _inspectionActionReferenceItemRepository.InsertOrUpdateAsync(referenceItem);
                }
            }
        }

        /// <summary>
        /// Builds an unsaved action stamped with the current UTC time, the current user and a new
        /// GUID. When a source action is given, its custom values overwrite the ones derived here.
        /// </summary>
        public async Task<InspectionAction> CreateAction(ITask task, int inspectionID, string inspectionUniqueID, InspectionAction actionToCopy)
        {
            var name = task.Name;
            string customText = null;

            if (task.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropdownWithText)
            {
                // For dropdown-with-text tasks the name holds "label|text". For example,
                // "Colour|Other" gives Name "Colour" and CustomText "Other"; "A|B|C" gives "A" and
                // "B", and any later parts are ignored. Split always returns at least one element,
                // so the name always comes from index 0.
                var splitName = task.Name.Split('|');
                if (splitName.Length > 0)
                {
                    name = splitName[0];
                }

                if (splitName.Length > 1)
                {
                    customText = splitName[1];
                }
            }

            var action = new InspectionAction
            {
                ActualModified = DateTime.UtcNow.ToLong(),
                InspectionTaskID = task.TaskID,
                InspectionID = inspectionID,
                InspectionUniqueID = inspectionUniqueID,
                Name = name,
                CustomText = customText,
                InspectionDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
            };

            if (actionToCopy != null)
            {
                // This runs after CustomText is set from the task name, so a copied CustomText
                // replaces it, even when the copied value is null.
                await CopyInspectionActionValues(actionToCopy, action);
            }

            return action;
        }

        /// <summary>
        /// Copies only the five Custom* fields and leaves identity, task and inspection links
        /// untouched. Any exception is logged as critical and is not rethrown.
        /// </summary>
        private async Task CopyInspectionActionValues(InspectionAction sourceAction, InspectionAction destinationAction)
        {
            try
            {
                if (sourceAction == null || destinationAction == null)
                {
                    return;
                }
                
                destinationAction.CustomBit = sourceAction.CustomBit;
                destinationAction.CustomDate = sourceAction.CustomDate;
                destinationAction.CustomNumber = sourceAction.CustomNumber;
                destinationAction.CustomReferenceItemID = sourceAction.CustomReferenceItemID;
                destinationAction.CustomText = sourceAction.CustomText;
            }
            catch (Exception e)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionGroupViewModel), 
                    $"Unable to copy inspection action values from {sourceAction._id} to action {destinationAction.UniqueID}", 
                    e, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Opens the timesheet screen for several inspections at once and returns its result. Only
        /// timesheet types whose ContractSettingDisplay bit mask includes InspectionRouteCompleted
        /// are offered. Items are divided proportionally across the inspections.
        /// </summary>
        private async Task<TimesheetViewResult> NavigateToCompleteAllTimesheet(List<Inspection> inspections, TimesheetPreSaveCallback preSaveCallback, List<TimesheetTypeWithCompany> timesheetTypes)
        {
            var arguments = new TimesheetViewArguments
            {
                Inspections = inspections,
                ContractID = SelectedContract?._id,
                OwnerCompanyID = SelectedInspectionType?.CompanyID,
                TimesheetTypes = timesheetTypes?.Where(tt => (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.InspectionRouteCompleted) != 0).ToList(),
                PreSaveCallback = preSaveCallback,
                DivideItemsProportionally = true
            };
            return await _navigationService.Navigate<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(arguments);
        }

        /// <summary>
        /// Builds an inspection view model for the argument's asset, using the current type,
        /// contract and timesheet types. It also subscribes this group to the inspection's events
        /// so that changes made inside the inspection update the group's buttons and map.
        /// </summary>
        private async Task<EditInspectionViewModel> CreateNewInspectionViewModel()
        {
            var newInspection =
                await CreateInspectionViewModel(null, null, Arguments.AssetUniqueID, Arguments.AssetID);
            newInspection.InspectionType = SelectedInspectionType;
            newInspection.InspectionDisabled = false;
            newInspection.IsNewInspection = true;
            newInspection.HideHeader = true;
            newInspection.SelectedContract = SelectedContract;
            newInspection.TimesheetTypes = TimesheetTypes;
            // The assigned user comes from the stored "RoleID" setting, falling back to the
            // current user when that setting is null.
            newInspection.AssignedUserId = await _dbSettingService.GetIntValue("RoleID") ?? App.UserID;
            newInspection.JobAddedToInspection += Inspection_JobAddedToInspection;
            newInspection.ShowOnMap += Inspection_ShowOnMap;
            newInspection.Validated += Inspection_Validated;
            newInspection.QuickInspectionChanged += Inspection_QuickInspectionChanged;
            // A status change is passed on to this view model's listeners, refreshes the buttons
            // and clears `_changed`, so later navigation does not treat the saved status as an
            // unsaved edit.
            newInspection.StatusChanged += (s, arg) =>
            {
                StatusChanged?.Invoke(s, arg);
                UpdateButtons();
                _changed = false;
            };
            newInspection.UpdateMapButtonVisibility += NewInspection_UpdateMapButtonVisibility;
            return newInspection;
        }

        /// <summary>
        /// Re-evaluates the three visibility properties that depend on the inspection's map state,
        /// so bound buttons refresh together.
        /// </summary>
        private void NewInspection_UpdateMapButtonVisibility(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => MapButtonApplies);
            RaisePropertyChanged(() => StatusButtonsVisible);
            RaisePropertyChanged(() => StatusAndMapButtonsVisible);
        }

        /// <summary>
        /// When closeAfter is true, dismissing the alert also closes this view model; otherwise the
        /// alert only informs the user.
        /// </summary>
        private void ShowAlert(string title, string message, bool closeAfter)
        {
            var alert = new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = closeAfter ? new Action(() => { _navigationService.Close(this); }) : null
            };
            _userDialogService.Alert(alert);
        }

        public async Task PopulateInspectionType()
        {
            await LoadInspectionTypes(true, true);
        }

        /// <summary>
        /// Loads regions only while the list is empty; later calls keep the cached list.
        /// </summary>
        public async Task PopulateRegion(bool autoSelect = true)
        {
            if (Regions.Count == 0)
            {
                RegionLoading = true;
                var regionFilter = new RegionFilter
                {
                    CompanyId = App.CompanyID,
                    UserId = App.UserID,
                    FilterOutNotPreferred = true,
                    ContainsContractIds = _disallowedContractIds != null ? _allowedContractIds?.Where(contractId => !_disallowedContractIds.Contains(contractId)).ToList() : _allowedContractIds,
                    AssetTypeIdsInContract = _allowedAssetTypeIds
                };
                var regions = await _regionService.GetRegions(regionFilter);
                // Regions are de-duplicated by name, keeping the first region in each group, so
                // two regions both named "North" appear once.
                var regionNameDistinct = regions.GroupBy(region => region.Name);
                Regions = regionNameDistinct.Select(regionGroup => regionGroup.ElementAt(0)).ToList();

                if (Regions.Count == 1 & autoSelect)
                {
                    // Selecting the only region also reloads contracts through RegionSelected,
                    // which can then auto-select a single contract in turn.
                    await RegionSelected(0);
                }
                RegionLoading = false;
            }
        }

        public async Task PopulateContract()
        {
            await PopulateContract(false);
        }

        /// <summary>
        /// Reloads contracts when forced or when none are loaded, filtered by the selected region's
        /// name. A selected contract that is missing from the new list is cleared, together with
        /// its routes and inspections.
        /// </summary>
        public async Task PopulateContract(bool reload)
        {
            if (reload || Contracts.Count == 0)
            {
                ContractLoading = true;
                var contractFilter = new ContractFilter
                {
                    ContractIds = _allowedContractIds,
                    NotContractIds = _disallowedContractIds,
                    RegionName = SelectedRegion?.Name,
                    CompanyId = App.CompanyID,
                    AssetTypeIdsInContract = _allowedAssetTypeIds,
                    UserId = App.UserID,
                    FilterOutNotPreferred = true
                };
                var contracts = await _contractService.GetContracts(contractFilter);

                Contracts = contracts;
                if (SelectedContract != null && !Contracts.Any(contract => contract._id == SelectedContract._id))
                {
                    ClearContractSelection();
                }

                if (Contracts.Count == 1)
                {
                    // A single contract is selected automatically. Inspection auto-creation is
                    // requested only when the contract and inspection type pickers are visible.
                    await ContractSelected(0, !ContractAndInspectionTypeHidden);
                }
                ContractLoading = false;
            }
        }

        public async Task PopulateRoute()
        {
            await PopulateRoute(false);
        }

        /// <summary>
        /// Reloads routes for the current contract and asset type when forced or when none are
        /// loaded.
        /// </summary>
        public async Task PopulateRoute(bool reload)
        {
            if (reload || Routes.Count == 0)
            {
                RouteLoading = true;
                var routeFilter = new InspectionRouteFilter
                {
                    CompanyID = App.CompanyID,
                    ContractID = SelectedContract?._id,
                    AssetTypeID = AssetType?._id
                };

                var routes = await _inspectionRouteService.GetRoutes(routeFilter);

                // The existing Routes collection is refilled in place rather than replaced.
                // Because of this, the dependent properties are raised manually afterwards.
                Routes.Clear();
                Routes.AddRange(routes);

                await RaisePropertyChanged(() => RouteDisabled);
                await RaisePropertyChanged(() => RouteNames);
                await RaisePropertyChanged(() => ShowRoute);

                InspectionsLoaded?.Invoke(this, new EventArgs());

                // A previously selected route that is not in the reloaded list is dropped.
                if (SelectedRoute != null && !Routes.Any(contract => contract._id == SelectedRoute._id))
                {
                    SelectedRoute = null;
                }

                RouteLoading = false;
            }
        }

        /// <summary>
        /// Replaces the child type options with unchecked entries and empties the selection, so no
        /// earlier choice carries over to a new parent type. Listeners are told to show the list
        /// only when showList is true.
        /// </summary>
        public async Task PopulateChildInspectionTypes(int parentInspectionTypeID, int contractID, int? assetTypeID, bool showList)
        {
            ChildInspectionTypeLoading = true;
            var inspectionTypes = await _inspectionTypeService.GetChildInspectionTypes(parentInspectionTypeID, contractID, assetTypeID);
            

            ChildInspectionTypes = inspectionTypes.ConvertAll<ICheckableViewModel>(it => new CheckableViewModel
            {
                ID = it._id,
                Name = it.Name,
                Status = it.Status,
                Checked = false,
            });
            SelectedChildInspectionTypes = new List<ICheckableViewModel>();

            ChildInspectionTypeLoading = false;

            if(showList)
            {
                ChildInspectionTypesLoaded?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The loading dialog stays up for the whole method, because the `using` block disposes it
        /// only after every inspection has reloaded.
        /// </summary>
        public async Task InspectionTypeSelected(InspectionType inspectionType, bool showChildInspectionTypeList = true)
        {
            using (var loading = _userDialogService.Loading("Loading details...", null))
            {
                _crashReportingService.RecordAction($"{nameof(EditInspectionGroupViewModel)} - {nameof(InspectionTypeSelected)} - {inspectionType}", nameof(EditInspectionGroupViewModel));
                // Compares by reference, so selecting the same instance again does not count as a
                // change or reload child types.
                var inspectionTypeChanged = SelectedInspectionType != inspectionType;

                _changed |= inspectionTypeChanged;

                _cancelInspectionTypeChangedEvent = true; //Don't need to reload inspection list here as well if we reload child inspection type list
                SelectedInspectionType = inspectionType;
                _cancelInspectionTypeChangedEvent = false;

                //reset the child selection list
                SelectedChildInspectionTypes.Clear();
                ChildInspectionTypes.ForEach(cit => cit.Checked = false);
                await RaisePropertyChanged(() => SelectedChildInspectionTypeNames);
                await RaisePropertyChanged(() => ChildInspectionTypesChecked);
                await RaisePropertyChanged(() => ChildInspectionTypeArray);

                // Permissions and child types depend on both contract and type, so they are
                // refreshed only when both are set and the type actually changed.
                if (inspectionTypeChanged && SelectedContract != null && SelectedInspectionType != null)
                {
                    await SetPermissions();
                    await PopulateChildInspectionTypes(SelectedInspectionType._id, SelectedContract._id, AssetType?._id, showChildInspectionTypeList);
                }

                foreach (var inspection in Inspections)
                {
                    inspection.InspectionType = SelectedInspectionType;
                }

                // Cancels any earlier call's pending inspection creation and registers this call's
                // token. If another selection arrives while CreateNewInspectionViewModel is
                // awaited, the stale inspection is never added.
                _cancelInspectionLoad?.Cancel();
                var thisInspectionLoadCall = new TaskCancel();
                _cancelInspectionLoad = thisInspectionLoadCall;
                if (Inspections.Count == 0 && SelectedContract != null)
                {
                    // A route ID of null or 0 means no route. In that case a single inspection is
                    // created, but only when an asset type is known; a real route builds one
                    // header per route stop instead.
                    if ((SelectedRoute?._id ?? 0) == 0 && AssetType != null)
                    {
                        var newInspection = await CreateNewInspectionViewModel();
                        if (!thisInspectionLoadCall.Cancelled)
                        {
                            Inspections.Add(newInspection);
                            UpdateButtons(); //Doing this earlier in time messes the maps up.
                                            //doing here or waiting later in time both avoid the race issue
                        }
                    }
                    else if ((SelectedRoute?._id ?? 0) != 0)
                    {
                        await CreateRouteHeadersAndSetAssetType();
                    }
                }
                InspectionTypeChanged?.Invoke(this, new EventArgs());

                // The first inspection's workflow is updated before the loop, which then updates
                // it again along with all the others.
                if (Inspections.Count > 0)
                {
                    await Inspections[0].UpdateWorkflowItems(inspectionType?._id);
                }

                for (var i = 0; i < Inspections.Count; i++)
                {
                    var inspection = Inspections[i];
                    await inspection.UpdateWorkflowItems(inspectionType?._id);
                    await inspection.StartInspectionReload();
                    await inspection.LoadTasksAndActionsForInspection(true);
                    // The argument 0 is passed through unchanged to ApplyContractReferenceValues.
                    await inspection.ApplyContractReferenceValues(0);
                }

                await LoadTimesheetTypes();
            }
        }

        public void ClearChanged()
        {
            _changed = false;
        }

        /// <summary>
        /// Stores the checked child types as a new list. Without a route, each existing inspection
        /// updates its child inspections; with a route, the route headers are rebuilt so they pick
        /// up the new selection.
        /// </summary>
        public async Task ChildInspectionTypesSet(ICheckableViewModel[] items)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionGroupViewModel)} - {nameof(ChildInspectionTypesSet)}", nameof(EditInspectionGroupViewModel));
            _changed = true;
            var selection = new List<ICheckableViewModel>();
            foreach (var i in items)
            {
                selection.Add(i);
            }

            SelectedChildInspectionTypes = selection;
            //This is for parent inspection types
            if ((SelectedRoute?._id ?? 0) == 0)
            {
                foreach (var inspection in _inspections)
                {
                    await inspection.UpdateChildInspections(SelectedChildInspectionTypes.ToList());
                }
            }
            else
            {
                await CreateRouteHeadersAndSetAssetType();
            }
            InspectionTypeChanged?.Invoke(this, new EventArgs());
            ChildInspectionTypesTitle = null;
        }
        /// <summary>
        /// Cancelling leaves the current selection as it is and only clears the picker title.
        /// </summary>
        public async Task ChildInspectionTypesCancelled()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionGroupViewModel)} - {nameof(ChildInspectionTypesCancelled)}", nameof(EditInspectionGroupViewModel));
            ChildInspectionTypesTitle = null;
        }

        /// <summary>
        /// A null index clears the region. Otherwise the index must be within Regions, or the
        /// indexer throws.
        /// </summary>
        public async Task RegionSelected(int? index)
        {
            await RegionSelected(index == null ? null : Regions[index.Value]);
        }

        public async Task RegionSelected(Region region)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionGroupViewModel)} - {nameof(RegionSelected)} - {region}", nameof(EditInspectionGroupViewModel));
            // `_changed` only ever becomes true here; once another edit has set it, choosing the
            // same region again does not clear it.
            _changed = _changed || (SelectedRegion != region);

            SelectedRegion = region;
            // Contracts are always reloaded, even for the same region, because the contract filter
            // uses the region name.
            await PopulateContract(true);
        }

        /// <summary>
        /// Clearing the contract also empties the routes and inspections that depend on it, and
        /// refreshes the route list bindings.
        /// </summary>
        private void ClearContractSelection()
        {
            SelectedContract = null;
            Routes.Clear();
            ClearInspections();
            RaisePropertyChanged(() => RouteNames);
            RaisePropertyChanged(() => ShowRoute);
        }

        /// <summary>
        /// Maps a picker index to a contract; a null index clears the selection, and any other
        /// index must be within Contracts.
        /// </summary>
        public async Task ContractSelected(int? index)
        {
            await ContractSelected(index == null ? null : Contracts[index.Value]);
        }

        public async Task ContractSelected(int? index, bool autoSelectAndCreateInspection)
        {
            await ContractSelected(index == null ? null : Contracts[index.Value], autoSelectAndCreateInspection);
        }
    }
}
