/*
 * Persists an inspection's task actions, comments and child inspections, and fills the asset,
 * hierarchy, carriageway and start/end point pickers of the edit screen. A status change flows
 * through UpdateStatusForAllInspections into SaveInspectionAndCreateStatus, which saves the
 * record, then comments and actions for the main inspection, then records a status stamped with
 * the current location. Change flags shared with the rest of the class (_mustSaveActions,
 * _taskValueChanged, _commentsChanged) decide whether a save does any work. The start and end
 * point lists filter each other by their Forward or Reverse value for the current direction. Quick
 * inspections are rebuilt under a cancellable token, so a newer generation supersedes one still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.ViewModels.DropDown;
using AutoMapper;
using MvvmCross.Plugin.Location;
using Statements;
using AssetType = NormeTix.Models.AssetType;
using Inspection = NormeTix.Models.Inspection;
using Task = System.Threading.Tasks.Task;
using NetTopologySuite.Geometries;
using Point = NormeTix.Models.Point;
using Plugin.DeviceInfo;
using SkiaSharp;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Returns false when there is nothing to save, otherwise true only if every task group
        /// saved; a caller cannot tell "nothing to save" from a failed save by the result alone.
        /// </summary>
        public async Task<bool> SaveActions(int ownerID, string ownerUniqueID)
        {
            // Only _mustSaveActions is cleared by this method; _taskValueChanged is left as it is.
            if (!_mustSaveActions && !_taskValueChanged)
            {
                return false;
            }

            var success = true;

            // Gathers the IDs of every task and child task currently shown, so that stored actions
            // for tasks no longer shown can be found below.
            var allValidTaskIDs = new List<int>();
            _taskGroups.ToList().ForEach(group =>
            {
                allValidTaskIDs.AddRange(group.Tasks.ConvertAll(t => t.TaskID));
                foreach (var task in group.Tasks)
                {
                    // Set before SaveTasks runs further down, so each task writes its data and
                    // photos as part of that save.
                    task.SaveImmediately = true;
                    task.CommitPhotosImmediately = true;

                    if (task.ChildTasks != null && task.ChildTasks.Count > 0)
                    {
                        allValidTaskIDs.AddRange(task.ChildTasks.ConvertAll(t => t.TaskID));
                    }
                }
            });

            // Downloaded actions are excluded from the clean-up, so they are never marked deleted
            // here even when their task is not shown.
            var downloadedInspectionActionIds =
                _downloadedInspectionActions.ConvertAll(ia => ia._id);

            // Matches actions of this inspection whose task is neither a shown task nor a shown
            // child task and which were not downloaded.
            var unselectedInspectionActions = await _inspectionActionRepository.WhereAsync(ia =>
                ia.InspectionID == ownerID &&
                !allValidTaskIDs.Contains(ia.InspectionTaskID) &&
                !downloadedInspectionActionIds.Contains(ia._id)
            );

            foreach (var unselectedInspectionAction in unselectedInspectionActions)
            {
                // Soft delete: the row is kept and only its Status changes.
                unselectedInspectionAction.Status = (int)DatabaseValue.Status.Deleted;
                await _inspectionActionRepository.InsertOrUpdateAsync(unselectedInspectionAction, true);
            }

            // Becomes true once any task or child task has SpecialistWorkRequired set and that
            // flag changed; after that the check is skipped for later groups.
            var setInspectionToNotify = false;
            if (_taskGroups != null)
            {
                foreach (var taskGroup in _taskGroups)
                {
                    if (!setInspectionToNotify &&
                        (taskGroup.Tasks.Any(t => t.SpecialistWorkRequired && t.SpecialistWorkRequiredChanged) ||
                        taskGroup.Tasks.Where(t => t.ChildTasks != null).SelectMany(t => t.ChildTasks).Any(t => t.SpecialistWorkRequired && t.SpecialistWorkRequiredChanged)))
                    {
                        setInspectionToNotify = true;
                    }
                    
                    // The &= lets every group save even after one fails; for results true, false,
                    // true the method still returns false.
                    success &= await taskGroup.SaveTasks(ownerID, ownerUniqueID, false);
                }
            }

            if (setInspectionToNotify)
            {
                // The inspection is re-read by unique ID or ID so that only NotificationSent is
                // changed on the stored row.
                var inspection = await _inspectionService.Repository.FindByUniqueIdOrId<Inspection>(ownerUniqueID, ownerID);
                inspection.NotificationSent = false;
                await _inspectionService.Repository.InsertOrUpdateAsync(inspection, true);
            }

            // Cleared whatever the outcome, so a failed save is not retried unless a flag is set
            // again.
            _mustSaveActions = false;

            return success;
        }

        /// <summary>
        /// Saves the whole Inspection entity when comments changed; a nonzero repository result
        /// counts as success, and on failure the flag stays set so the next call tries again.
        /// Returns true when nothing changed.
        /// </summary>
        public async Task<bool> SaveComments()
        {
            if (_commentsChanged)
            {
                var comments = await _inspectionService.Repository.InsertOrUpdateAsync(Inspection, true) != 0;
                _commentsChanged = !comments;

                return comments;
            }

            return true;
        }

        /// <summary>
        /// Marks every child inspection deleted, then reactivates or creates those still wanted;
        /// any child not reactivated below stays deleted when saved.
        /// </summary>
        public async Task UpdateChildInspections(List<ICheckableViewModel> childInspectionTypes)
        {
            ChildInspections.ForEach(i => i.Status = (int)DatabaseValue.Status.Deleted);

            // The child paired with the main inspection as its other direction is found by unique
            // ID when set, or by ID.
            var existingOtherDirectionInspection = ChildInspections.FirstOrDefault(i =>
                (i.OtherDirectionInspectionUniqueID != null &&
                 i.OtherDirectionInspectionUniqueID == Inspection.UniqueID) ||
                i.OtherDirectionInspectionID == Inspection._id);

            // That paired child is kept only while both directions are inspected.
            if (BothDirections && existingOtherDirectionInspection != null)
            {
                existingOtherDirectionInspection.Status = (int)DatabaseValue.Status.Active;
            }

            foreach (var inspectionType in childInspectionTypes)
            {
                // Unticked inspection types are skipped, so their children keep the Deleted status
                // set above.
                if (inspectionType.Status == (int) DatabaseValue.Status.Deleted)
                {
                    continue;
                }

                Inspection inspection;

                // An existing child matches by the current direction and the inspection type.
                var existingInspection = ChildInspections.FirstOrDefault(i =>
                    i.Carriageway == (int?) Direction && i.InspectionTypeID == inspectionType.ID);

                if (existingInspection != null)
                {
                    existingInspection.Status = (int) DatabaseValue.Status.Active;

                    // With both directions, the opposite-direction child of the same type is
                    // reactivated, or created when none exists.
                    if (BothDirections)
                    {
                        var otherDirectionInspection = ChildInspections.FirstOrDefault(i =>
                            i.Carriageway != (int?) Direction && i.InspectionTypeID == inspectionType.ID);

                        if (otherDirectionInspection != null)
                        {
                            otherDirectionInspection.Status = (int)DatabaseValue.Status.Active;
                        }
                        else
                        {
                            await CreateOtherDirectionIfNecessary(existingInspection); 
                        }
                    }
                }
                else
                {
                    // A new child is linked to the main inspection by ID and unique ID and takes
                    // the contract and the selected asset's road, if any.
                    inspection = await CreateInspectionForInspectionType(inspectionType.ID, ContractID, Inspection._id,
                        Inspection.UniqueID, SelectedAsset?.ContractRoadID);
                    
                    ChildInspections.Add(inspection);

                    if (BothDirections)
                    {
                        await CreateOtherDirectionIfNecessary(inspection);
                    }
                }
            }
        }

        /// <summary>
        /// True when the ID belongs to the main inspection or to any child inspection.
        /// </summary>
        public bool HasID(int inspectionID)
        {
            if (Inspection._id == inspectionID)
            {
                return true;
            }

            return ChildInspections.Any(i => i._id == inspectionID);
        }

        /// <summary>
        /// Only the main inspection also saves comments and actions; children save just their
        /// record and status, and only the main status entity is returned. Afterwards the
        /// inspection is disabled for editing.
        /// </summary>
        private async Task<InspectionStatus_> UpdateStatusForAllInspections(DatabaseValue.InspectionStatus newStatus,
            DateTime? statusDate = null)
        {
            var newStatusEntity = await SaveInspectionAndCreateStatus(Inspection, newStatus, true, true);

            // Children are saved in ascending OtherDirectionInspectionID order.
            var otherDirectionFirstInspections = ChildInspections.OrderBy(i => i.OtherDirectionInspectionID);

            foreach (var childInspection in otherDirectionFirstInspections)
            {
                _ = await SaveInspectionAndCreateStatus(childInspection, newStatus, false, false);
            }

            // Only quick inspections the user ticked get saved and a status, tagged with the main
            // inspection's group IDs.
            var selectedQuickInspections = QuickInspections.Where(quickInspection => quickInspection.Selected);
            foreach (var selectedQuickInspection in selectedQuickInspections)
            {
                await selectedQuickInspection.SaveAndCreateStatus(newStatus, Inspection.InspectionGroupID,
                    Inspection.InspectionGroupUniqueID);
            }

            InspectionDisabled = true;

            return newStatusEntity;
        }
        
        /// <summary>
        /// Comments are saved even when the inspection save returns null, but actions and the
        /// status are only written after a successful save; null is returned otherwise.
        /// </summary>
        private async Task<InspectionStatus_> SaveInspectionAndCreateStatus(Inspection inspection, DatabaseValue.InspectionStatus newStatus, bool saveComments, bool saveActions)
        {
            var result = await SaveInspection(inspection);

            if (saveComments)
            {
                await SaveComments();
            }
            
            if (result == null)
            {
                return null;
            }

            if (saveActions)
            {
                await SaveActions(inspection._id, inspection.UniqueID);
            }
            
            // Coordinates are null when there is no location service or no current fix, and the
            // status is created without them.
            var coordinates = _locationTrackingService?.CurrentLocation?.Coordinates;

            return await _inspectionService.CreateStatus(inspection._id, inspection.UniqueID, newStatus, coordinates);
        }

        /// <summary>
        /// Loads assets only when the list is still empty.
        /// </summary>
        public async Task PopulateAsset()
        {
            await PopulateAsset(false);
        }
        
        /// <summary>
        /// Runs when asked to reload or when no assets are loaded yet. It sets the proximity filter
        /// from the asset type, the inspection's contract (an empty list when none), the selected
        /// hierarchy items and hiding disposed and planned assets, then raises PopulateAssetRequest
        /// for handlers to do the loading.
        /// </summary>
        public async Task PopulateAsset(bool reload)
        {
            if (reload || Assets.Count == 0)
            {
                AssetLoading = true;
                AssetProximityFilterViewModel.AssetTypeIds = new List<int> {AssetType._id};
                AssetProximityFilterViewModel.ContractIds =
                    Inspection.ContractID != null ? new List<int> {Inspection.ContractID.Value} : new List<int>();
                AssetProximityFilterViewModel.HideDisposed = true;
                AssetProximityFilterViewModel.HidePlanned = true;

                // Passes null when no hierarchy item is selected, otherwise the selected items'
                // IDs.
                var ids = await _assetHierarchyItemService.GetChildFreeAssetHierarchyItemIDsFromIDList(
                    AssetHierarchyViewModel.SelectedAssetHierarchyItems?.ConvertAll(ahi => ahi._id));

                AssetProximityFilterViewModel.AssetHierarchyItemIDs = ids;

                // The event is raised on a thread-pool thread and awaited, so handlers finish
                // before the checks below.
                await Task.Run(() =>
                {
                    PopulateAssetRequest?.Invoke(this, new EventArgs());
                });

                // A selected asset from a different contract than the screen's contract is
                // cleared.
                if (SelectedAsset != null && SelectedAsset.ContractID != _parameter.Contract._id)
                {
                    SelectedAsset = null;
                }

                AssetLoading = false;
                _contractChanged = false;
            }
        }

        /// <summary>
        /// Same asset type, contract and status filter as PopulateAsset, but without proximity or
        /// hierarchy, and the result is assigned to Assets directly.
        /// </summary>
        public async Task PopulateAssetNoProximity(bool reload)
        {
            if (reload || Assets.Count == 0)
            {
                var assetWithContractRoadFilter = new AssetWithContractRoadFilter
                {
                    AssetTypeIds = new List<int> {AssetType._id},
                    ContractIds =
                        Inspection.ContractID != null ? new List<int> {Inspection.ContractID.Value} : new List<int>(),
                    HideDisposed = true,
                    HidePlanned = true
                };

                Assets = await _assetWithContractRoadService.GetAssetWithContractRoads(assetWithContractRoadFilter);
            }
        }

        /// <summary>
        /// With a contract, the hierarchy view model is prepared and initialised for it, and when
        /// exactly one hierarchy exists its next level is added at once. Without one, only the
        /// Disabled flag and ShowHierarchy are updated.
        /// </summary>
        public async Task LoadAssetHierarchiesForContract(int? contractID)
        {
            if (contractID.HasValue)
            {
                AssetHierarchyViewModel.Prepare(new AssetHierarchyViewModelArguments
                {
                    ContractIDs = new List<int> {contractID.Value}
                });
                await AssetHierarchyViewModel.Initialize();

                if (AssetHierarchyViewModel.AssetHierarchies.Count == 1)
                {
                    var assetHierarchyID = AssetHierarchyViewModel.AssetHierarchies[0]._id;
                    await AssetHierarchyViewModel.AddNextLevel(assetHierarchyID, null, null);
                }
            }

            // Editable only for a new inspection with a contract selected; ShowHierarchy is raised
            // because it depends on Disabled.
            AssetHierarchyViewModel.Disabled = SelectedContract == null || !IsNewInspection;
            await RaisePropertyChanged(() => ShowHierarchy);
        }

        /// <summary>
        /// Hidden for route roads or when no hierarchies exist; while disabled it is shown only if
        /// items are already selected, so a read-only empty picker is never displayed.
        /// </summary>
        public bool ShowHierarchy =>
            !IsRouteRoad &&
            !AssetHierarchyViewModel.AssetHierarchies.IsNullOrEmpty() &&
            (!AssetHierarchyViewModel.Disabled || !AssetHierarchyViewModel.SelectedAssetHierarchyItems.IsNullOrEmpty());

        /// <summary>
        /// Without a road the list becomes empty; otherwise it holds only the road's active
        /// carriageways.
        /// </summary>
        private async Task PopulateRoadCarriageways(int? roadID)
        {
            if (!roadID.HasValue)
            {
                RoadCarriageways = new List<RoadCarriageway>();
                return;
            }
            
            var roadCarriageways =
                await _roadCarriagewayRepository
                    .WhereAsync(rc => rc.RoadID == roadID && rc.Status == (int)DatabaseValue.Status.Active);

            RoadCarriageways = roadCarriageways;
        }

        public async Task PopulateStartPoint()
        {
            await PopulateStartPoint(false);
        }

        /// <summary>
        /// Keeps points that do not lie past the selected end point in the current direction. For
        /// example, going Forward with an end point whose Forward is 500, points with Forward 480
        /// or 500 pass, 520 does not, and a point with no Forward value is dropped. With no end
        /// point selected, all points pass.
        /// </summary>
        public async Task PopulateStartPoint(bool reload)
        {
            var points = await LoadPoints(reload);

            StartPoints = points.Where(p =>
                SelectedEndPoint == null ||
                (_direction == DatabaseValue.Carriageway.Forward && p.Forward != null && p.Forward <= SelectedEndPoint.Forward ||
                 _direction == DatabaseValue.Carriageway.Reverse && p.Reverse != null &&
                 p.Reverse <= SelectedEndPoint.Reverse)).ToList();
        }

        public async Task PopulateEndPoint()
        {
            await PopulateEndPoint(false);
        }

        /// <summary>
        /// Mirror of PopulateStartPoint: with a start point at Reverse 200 going Reverse, only
        /// points whose Reverse is 200 or more remain.
        /// </summary>
        public async Task PopulateEndPoint(bool reload)
        {
            var points = await LoadPoints(reload);

            EndPoints = points.Where(p => 
                SelectedStartPoint == null ||
                (_direction == DatabaseValue.Carriageway.Forward && p.Forward != null && p.Forward >= SelectedStartPoint.Forward ||
                _direction == DatabaseValue.Carriageway.Reverse && p.Reverse != null && p.Reverse >= SelectedStartPoint.Reverse)).ToList();
        }

        /// <summary>
        /// Changed never goes back to false here; it only becomes true when a different point is
        /// picked. The point is copied to every child inspection and the distance past it is reset.
        /// </summary>
        public async Task StartPointSelected(Point point)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - StartPointSelected", "EditInspectionViewModel");

            Changed = Changed || SelectedStartPoint?._id != point._id;

            SelectedStartPoint = point;
            Inspection.StartPointID = SelectedStartPoint?._id;
            Inspection.StartPointUniqueID = SelectedStartPoint?.UniqueID;

            foreach (var childInspection in ChildInspections)
            {
                childInspection.StartPointID = Inspection.StartPointID;
                childInspection.StartPointUniqueID = Inspection.StartPointUniqueID;
            }

            StartDistancePast = 0;
        }
        
        /// <summary>
        /// Same as StartPointSelected, for the end point and EndDistancePast.
        /// </summary>
        public async Task EndPointSelected(Point point)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - EndPointSelected", "EditInspectionViewModel");

            Changed = Changed || SelectedEndPoint?._id != point._id;
            
            SelectedEndPoint = point;
            Inspection.EndPointID = SelectedEndPoint?._id;
            Inspection.EndPointUniqueID = SelectedEndPoint?.UniqueID;

            foreach (var childInspection in ChildInspections)
            {
                childInspection.EndPointID = Inspection.EndPointID;
                childInspection.EndPointUniqueID = Inspection.EndPointUniqueID;
            }

            EndDistancePast = 0;
        }

        private static bool CheckForCancel(TaskCancel task) => task.Cancelled;

        /// <summary>
        /// Cancels any earlier run and polls up to 20 times, waiting DefaultLengthForNewAsset
        /// milliseconds each time, for it to report CancelCompleted before registering a new token
        /// under the lock.
        /// </summary>
        private async Task GenerateQuickInspections()
        {
            _generateQuickInspectionsTask?.Cancel();

            var safetyCount = 0;
            while (_generateQuickInspectionsTask?.CancelCompleted == false && safetyCount < 20)
            {
                safetyCount++;
                await Task.Delay(DefaultLengthForNewAsset);
            }

            var task = new TaskCancel();
            
            lock(_quickInspectionsTaskLocker)
            {
                // Cancelled again inside the lock, in case another run took the slot while this
                // one was waiting.
                _generateQuickInspectionsTask?.Cancel();
                _generateQuickInspectionsTask = task;
            }
            
            var forRemoval = new List<EditQuickInspectionViewModel>();

            // Cleared before the route-road check, so route roads end up with no quick
            // inspections.
            QuickInspections.Clear();
            
            if (IsRouteRoad || CheckForCancel(task))
            {
                return;
            }

            List<AssetCoreWithContractAsset> assetCoreWithContractAssets = await GetQuickInspectionAssetsAndContractAssets();
            
            // Setting CancelCompleted here tells a later call's wait loop that this run has
            // stopped.
            if (assetCoreWithContractAssets == null || task.Cancelled)
            {
                task.CancelCompleted = true;
                return;
            }
            
            // One quick-inspection view model per asset. Once its tasks load, each task group's
            // events are routed to this view model's handlers, and the groups are disabled while
            // the inspection is paused.
            var editQuickInspections = assetCoreWithContractAssets
                .Select(childAsset =>
                {
                var quickInspection = new EditQuickInspectionViewModel(this, _locationTrackingService, childAsset.AssetCore, childAsset.ContractAsset, CanEditPhotos);

                quickInspection.SelectedChanged += QuickInspection_SelectedChanged;
                quickInspection.SelectAssetTypeForJob = SelectAssetTypeForJob;
                quickInspection.TasksLoaded += (sender, e) =>
                {
                    quickInspection.TaskGroups.ToList()?.ForEach(tg =>
                    {
                        tg.ValueChanged += TaskGroupViewModel_ValueChanged;
                        tg.ExpandedToggled += TaskGroupViewModel_TaskGroupViewModel_ExpandedToggled;
                        tg.OverlayTappedToResume += TaskGroupViewModel_OverlayTappedToResume;
                        tg.TasksDisabled = InspectionPaused;
                    });
                };

                return quickInspection;
            }).ToList();

            // Cancellation is checked between each stage, so a superseded run stops before
            // changing the shared QuickInspections list further.
            if (CheckForCancel(task))
            {
                return;
            }

            QuickInspections.AddRange(editQuickInspections);

            if (CheckForCancel(task))
            {
                return;

            }
            
            // Each quick inspection is initialised in turn; ones whose Initialize returns false
            // are collected and skipped.
            for (var i = 0; i < QuickInspections.Count; i++)
            {
                var quickInspection = QuickInspections[i];
                
                if (CheckForCancel(task))
                {
                    return;
                }
                
                if (!await quickInspection.Initialize())
                {
                    forRemoval.Add(quickInspection);
                    continue;
                }
                quickInspection.Indent = 8;

                if (CheckForCancel(task))
                {
                    return;
                }
            }
            
            // Failed ones are removed and reported only if this run was not cancelled.
            if (forRemoval.Any() && !task.Cancelled)
            {
                QuickInspections.RemoveItems(forRemoval);
                await _userDialogService.AlertAsync("Quick inspections were not able to be generated, please report this issue.", null, null, null);
            }

            await AddQuickAssetLocationsToMap();
            await AddQuickInspectionLocationsToMap();
        }
        
        /// <summary>
        /// Only quick inspections whose asset type has a point spatial type become map pins, stored
        /// under the "QuickAssetLocations" key.
        /// </summary>
        private async Task AddQuickAssetLocationsToMap()
        {
            var assetsPins = QuickInspections.Where(qi => qi.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point);
            var quickAssetItems =
                await CreateAssetMapItemViewModels<AssetMapItemViewModel>(assetsPins.ToList(), null, 0);
            await MapViewModel.SetItemsForKey("QuickAssetLocations", quickAssetItems);
        }
    }
}
