/*
 * Handles route and contract selection, sync updates and events raised by child inspection view
 * models, for a screen that edits an inspection group. Choosing a route clears the current
 * inspections, then either builds one free-standing inspection or rebuilds one header per route
 * road, setting AssetType and HasLinearAssets along the way. Sync messages patch the group id
 * after upload and push downloaded statuses into matching inspections. Child events are forwarded
 * as InspectionChanged, ShowInspectionOnMap or Validated, or open the asset-type overlay. Picking
 * from that overlay goes first to a pending callback, else to the inspection that asked for a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        //ViewModel Functions
        public async Task DetermineAssetType()
        {
            // AssetType is set to a match only when exactly one allowed asset type fits the
            // contract's company; every other outcome, including no allowed ids or no contract,
            // clears it to null.
            AssetType assetType = null;
            List<CompanyContract> companyContracts = null;

            // Top-level contract links only (ParentCompanyID null) are queried, and only when
            // asset types are restricted and a contract is chosen.
            if (!_allowedAssetTypeIds.IsNullOrEmpty()
                && SelectedContract != null)
                companyContracts = await _companyContractService.Repository.WhereAsync(companyContract => companyContract.Status == (int)DatabaseValue.Status.Active
                    && companyContract.ContractID == SelectedContract._id
                    && companyContract.ParentCompanyID == null);

            List<AssetType> assetTypes = null;
            if (!companyContracts.IsNullOrEmpty())
            {
                // When several top-level links exist, a critical log is written and the first one
                // is still used.
                if (companyContracts.Count > 1)
                    await _logService.AddLog(LogLevel.Critical, "LogName", $"More than one top level company contract returned for contract {SelectedContract._id}");

                var companyId = companyContracts[0].CompanyID;

                // Asset types owned by no company count as global and match any company, as do
                // those owned by this contract's company.
                assetTypes = await _assetTypeService.Repository.WhereAsync(at => _allowedAssetTypeIds.Contains(at._id)
                    && (at.CompanyID == null || companyId == at.CompanyID));
            }

            // For example, allowed ids {3, 8} where 3 is global and 8 belongs to another company
            // leave one match, 3; two matches leave AssetType null.
            if (!assetTypes.IsNullOrEmpty() && assetTypes.Count == 1)
                assetType = assetTypes[0];

            AssetType = assetType;
            // SetCanViewAssetType runs after AssetType is assigned, so it sees the new value.
            await SetCanViewAssetType();
        }

        private async Task DetermineInspectionTypeVisibility()
        {
            var inspectionTypeVisible = false;
            int? defaultInspectionTypeID = null;
            // A route is only consulted for a new inspection; editing an existing group falls
            // through to checking the group's own inspections.
            var route = _newInspection ? SelectedRoute : null;
            if (route != null)
            {
                var inspectionRouteRoadInspectionTypesForRoute = await _inspectionRouteRoadInspectionTypeService.GetInspectionRouteRoadInspectionTypesForRoute(route._id);
                inspectionTypeVisible = !inspectionRouteRoadInspectionTypesForRoute.IsNullOrEmpty();
                // The first route-road link supplies the default type; with no links this is null.
                defaultInspectionTypeID = inspectionRouteRoadInspectionTypesForRoute?.FirstOrDefault()?.InspectionTypeID;
            }
            else if (InspectionGroup != null)
            {
                var inspectionsInGroup = await GetExistingInspectionsForGroup(InspectionGroup._id, InspectionGroup.UniqueID);
                // For an existing group, defaultInspectionTypeID stays null, so a diverse group's
                // InspectionTypeID is set to 0 below.
                inspectionTypeVisible = InspectionGroupHasDiverseInspectionTypes(inspectionsInGroup);
            }
            else
            {
                // Neither a route nor a group is available, so every visibility property keeps its
                // current value.
                return;
            }

            // The flag is inverted here: the single inspection type picker is hidden exactly when
            // route roads carry their own types or the group mixes types.
            InspectionTypeVisible = !inspectionTypeVisible;

            RouteRoadsHaveInspectionTypes = inspectionTypeVisible;
            
            if (inspectionTypeVisible)
            {
                // The child type lists are replaced with empty lists so that no earlier selection
                // carries into a route whose roads define their types.
                ChildInspectionTypes = new List<ICheckableViewModel>();
                SelectedChildInspectionTypes = new List<ICheckableViewModel>();
                await RaisePropertyChanged(() => ChildInspectionTypeVisible);
                SelectedInspectionType = null; //force user to select inspection type
                InspectionGroup.InspectionTypeID = defaultInspectionTypeID ?? 0;
            }
        }
        
        public async Task RouteSelected(int? index)
        {
            // A null index means no route; otherwise the index must be within Routes.
            await RouteSelected(index == null
                ? null
                : Routes[index.Value]);
        }
        
        public async Task RouteSelected(InspectionRoute route)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionGroupViewModel)} - {nameof(RouteSelected)} - {route}", nameof(EditInspectionGroupViewModel));
            
            // Stop any route header creation that is currently running
            // Prevents duplicated inspections
            _cancelInspectionLoad?.Cancel();
            // Each call keeps its own token; a later call cancels it, so this call then skips
            // adding its inspection once the awaited loading completes.
            var thisInspectionLoadCall = new TaskCancel();
            _cancelInspectionLoad = thisInspectionLoadCall;

            // The comparison is made before SelectedRoute is overwritten; it decides both the
            // header rebuild and the RouteChanged event.
            var changed = route != SelectedRoute;
            SelectedRoute = route;
            // Inspections and headers are cleared even when the same route is picked again.
            ClearInspections();

            if (SelectedRoute?._id == 0) //abitrary inspection
            {
                // Only a missing AssetType triggers the lookup, so one already chosen is kept.
                if (AssetType == null)//this method only sets AssetType if it is null
                    await DetermineAssetType();

                // Without an inspection type no arbitrary inspection is created; the list stays
                // empty.
                if (SelectedInspectionType != null)
                {
                    using (_userDialogService.Loading("Loading details..."))
                    {
                        var newInspection = await CreateNewInspectionViewModel();
                        await newInspection.LoadTasksAndActionsForInspection(true);
                        await newInspection.ApplyContractReferenceValues();
                        
                        // Skipping the add when cancelled prevents a superseded call from adding a
                        // duplicate inspection next to the newer call's results.
                        if (!thisInspectionLoadCall.Cancelled)
                        {
                            Inspections.Add(newInspection);
                            UpdateButtons();
                        }
                    }
                }
            }
            else if (changed && SelectedRoute != null)//determine asset types now route is available
            {
                // Headers are rebuilt only when the route actually changed; a null route just
                // leaves the lists cleared.
                await CreateRouteHeadersAndSetAssetType();
            }
            
            // RouteChanged carries the new id, or null when the route was cleared.
            if (changed)
                RouteChanged?.Invoke(this, new RouteChangedEventArgs { RouteID = SelectedRoute?._id });
        }
        
        /// <summary>
        /// Creates and replaces all inspection headers shown to the user, by looking through RouteRoads that exist in the route. 
        /// </summary>
        private async Task CreateRouteHeadersAndSetAssetType()
        {
            using (var loading = _userDialogService.Loading("Loading route..."))
            {
                var headers = new List<EditInspectionHeaderViewModel>();
                // These link records tie route roads to inspection types; the whole route's set is
                // loaded once and filtered per road below.
                var inspectionRouteRoadInspectionTypesForRoute = await _inspectionRouteRoadInspectionTypeService.GetInspectionRouteRoadInspectionTypesForRoute(SelectedRoute._id);

                // No chosen type and no per-road types leaves nothing to build, so headers are
                // cleared and AssetType, timesheet types and ShowCompleteAllChanged are left
                // untouched.
                if (SelectedInspectionType == null && !inspectionRouteRoadInspectionTypesForRoute.Any())
                {
                    InspectionHeaders.Clear();
                    return;
                }

                var inspectionTypeIDs = inspectionRouteRoadInspectionTypesForRoute.ConvertAll(irrit => irrit.InspectionTypeID);
                var inspectionTypesForRoute = await _inspectionTypeService.Repository.WhereAsync(it => inspectionTypeIDs.Contains(it._id));
                // AssetType must be settled before the route roads are fetched, because its id
                // filters that query.
                await SetAssetTypeForGroup(inspectionTypesForRoute);

                // Headers follow SortOrder, so the displayed order matches the route's defined
                // order.
                var routeRoads = (await _inspectionRouteRoadService.GetInspectionRouteRoads(SelectedRoute._id, AssetType?._id))?.OrderBy(r => r.SortOrder).ToList();
                SetHasLinearAssets(routeRoads);

                // A stored setting takes precedence; App.UserID is used only when that setting has
                // no value.
                var currentUserId = await _dbSettingService.GetIntValue("RoleID") ?? App.UserID;
                var surveillanceTypes = await GetSurveillanceInspectionDetails();
		
                var skippedRouteRoads = new List<InspectionRouteRoadWithRoadID>();
                foreach (var routeRoad in routeRoads)
                {
                    InspectionType primaryInspectionTypeForHeader = null;
                    List<InspectionType> otherInspectionTypesForHeader = null;
                   
                    // With no links for the route, both header types stay null and the header is
                    // built without them.
                    if (!inspectionRouteRoadInspectionTypesForRoute.IsNullOrEmpty())
                    {
                        var inspectionRouteRoadInspectionTypesForRouteRoad = inspectionRouteRoadInspectionTypesForRoute.Where(
                             irrit => irrit.InspectionRouteRoadID == routeRoad._id).ToList();
                        
                        var inspectionTypeIDsForRouteRoad = inspectionRouteRoadInspectionTypesForRouteRoad.ConvertAll(
                            irrit => irrit.InspectionTypeID);

                        var inspectionTypesForRouteRoad = inspectionTypesForRoute.Where(it => inspectionTypeIDsForRouteRoad.Contains(it._id)).ToList();

                        // The road's PrimaryInspectionTypeID wins when it is among the road's
                        // linked types; otherwise the first linked type is used. Example: linked
                        // {4, 9} with primary 9 gives primary 9 and others {4}; primary 2 gives
                        // primary 4 and others {9}.
                        primaryInspectionTypeForHeader = inspectionTypesForRouteRoad.Find(it => it._id == routeRoad.PrimaryInspectionTypeID);
                        if (inspectionTypesForRouteRoad.Count > 0 && primaryInspectionTypeForHeader == null)
                            primaryInspectionTypeForHeader = inspectionTypesForRouteRoad[0];

                        var primaryInspectionTypeID = primaryInspectionTypeForHeader?._id;

                        if (primaryInspectionTypeID != null)
                        {
                            otherInspectionTypesForHeader = inspectionTypesForRouteRoad.Where(it => it._id != primaryInspectionTypeID).ToList();
                        }
                    }

                    var header = await CreateInspectionHeaderViewModel(null, routeRoad, routeRoad.AssetTypeID, null, null,
                                                                                                primaryInspectionTypeForHeader, otherInspectionTypesForHeader,
                                                                                                inspectionRouteRoadInspectionTypesForRoute,
                                                                                                surveillanceTypes.InspectionTypes, 
                                                                                                inspectionRouteRoadInspectionTypesForRoute.Any(),
                                                                                                surveillanceTypes.CreateAllowed,
                                                                                                surveillanceTypes.ViewAllowed,
                                                                                                currentUserId);

                    // A null header means the road could not be turned into a header; it is
                    // recorded so the count check below can exclude it.
                    if (header != null)
                        headers.Add(header);
                    else
                        skippedRouteRoads.Add(routeRoad);
                }

                routeRoads.RemoveAll(rr => skippedRouteRoads.Contains(rr));

                InspectionHeaders.ReplaceWith(headers);
                // Each header gets every other header's inspection, e.g. three headers each gain
                // two entries, so a header can refer to the rest of the route.
                InspectionHeaders.ToList().ForEach(header => header.OtherPrimaryInspectionsInRoute.AddRange(InspectionHeaders.Where(h => h != header).Select(h => h.InspectionWithRouteRoad)));

                // When the counts differ, an alert is shown and SelectedRoute is cleared here
                // without raising RouteChanged.
                if (InspectionHeaders.Count != routeRoads.Count)
                {
                    ShowAlert(StandardErrorTitle, "Unfortunately we could not load that route, please try again or contact NormeTix support if this problem persists.", true);
                    SelectedRoute = null;
                }

                ShowCompleteAllChanged?.Invoke(this, new EventArgs());
                await LoadTimesheetTypes();
            }
        }

        private async Task SetAssetTypeForGroup(List<InspectionType> inspectionTypesForGroup)
        {
            // A chosen inspection type's asset type overrides anything derived from the route.
            if (SelectedInspectionType?.AssetTypeID is int id)
            {
                AssetType = await _assetTypeService.Repository.FindAsync(id);
            }
            else if (inspectionTypesForGroup.Any())
            {
                var assetTypeIds = inspectionTypesForGroup
                    .Select(it => it.AssetTypeID)
                    .Distinct()
                    .ToList();

                // Only one shared, non-null asset type is used: route types with asset ids {5, 5}
                // give 5, while {5, 7} or {null} give null.
                if (assetTypeIds != null && assetTypeIds.Count == 1 && assetTypeIds[0] is int singleAssetTypeId)
                {
                    AssetType = await _assetTypeService.Repository.FindAsync(singleAssetTypeId);
                }
                else
                {
                    AssetType = null;
                }
            }
            else
            {
                AssetType = null;
            }
        }

        private void SetHasLinearAssets(List<InspectionRouteRoadWithRoadID> routeRoads)
        {
            var docAssetType = AssetType;

            if (docAssetType != null)
            {
                // If there is an asset type then define by parent'ss type,
                HasLinearAssets = docAssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;
            }
            else
            {
                // If there is no asset type defined by  multiple roadroads and owner of those roadroads
                HasLinearAssets = routeRoads.Any(irr => irr.AssetTypeSpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear);
            }
        }

        private void OnSyncMessage(SyncMessage message)
        {
            // Message types other than record downloaded and record uploaded are ignored.
            switch (message.SyncMessageType)
            {
                case SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(message.RecordDownloadDetails);
                    break;
                
                case SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(message.RecordUploadDetails);
                    break;
            }
        }

        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // This also returns when the details are null, as both sides are then null.
            if (e?.OriginalId == e?.NewId)
                return; //there was no change in the id of the uploaded record

            if (e?.Item is InspectionGroup)
            {
                _crashReportingService.RecordAction($"EditInspectionGroupViewModel - SyncMessageRecordUploaded - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", 
                    new List<string> {nameof(EditInspectionGroupViewModel), "OnSyncMessage"});
                
                // A null or zero id marks a group not yet stored in the database, so it cannot
                // be the record whose id changed.
                if (InspectionGroup?._id is null || InspectionGroup?._id == 0)
                    return; //only update if existing in database

                // Only the group's own id is swapped; any other uploaded group id is ignored.
                if (e.OriginalId == InspectionGroup._id)
                {
                    // Later saves use the server-assigned id instead of the local one.
                    InspectionGroup._id = e.NewId; //just handle group, all children get updated in database update method
                }
            }
        }
        
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            if (e?.Item is InspectionStatus_ status)
            {
                _crashReportingService.RecordAction($"EditInspectionGroupViewModel - SyncMessageRecordDownloaded - {e?.Item?.TableName}, {e?.Item?._id}", 
                    new List<string> {nameof(EditInspectionGroupViewModel), "OnSyncMessage"});

                // Every inspection the downloaded status belongs to takes it, so its display
                // refreshes.
                var inspectionViewModels = Inspections.Where(i => i.Inspection != null && i.Inspection._id == status.InspectionID).ToList();
                // Status updates are started without waiting, so the sync handler returns
                // immediately.
                inspectionViewModels?.ForEach(i => i.SetCurrentInspectionStatus((DatabaseValue.InspectionStatus)status.InspectionStatus, true).DoNotAwait());
            }
        }

        private void Inspection_AssetChanged(object sender, EventArgs e)
        {
            // The sender is cast with as, so a sender of any other type is forwarded as a null
            // InspectionViewModel.
            InspectionChanged?.Invoke(this, new InspectionChangedEventArgs
            {
                InspectionViewModel = sender as EditInspectionViewModel
            });

            // Unlike the other forwarding handlers, an asset change also refreshes the buttons.
            UpdateButtons();
        }

        private void Inspection_ShowEndLocationChanged(object sender, EventArgs e)
        {
            InspectionChanged?.Invoke(this, new InspectionChangedEventArgs
            {
                InspectionViewModel = sender as EditInspectionViewModel
            });
        }

        private void Inspection_ChainageChanged(object sender, EventArgs e)
        {
            InspectionChanged?.Invoke(this, new InspectionChangedEventArgs
            {
                InspectionViewModel = sender as EditInspectionViewModel
            });
        }
        
        private void Inspection_OtherDirectionAddedOrRemoved(object sender, EventArgs e)
        {
            InspectionChanged?.Invoke(this, new InspectionChangedEventArgs
            {
                InspectionViewModel = sender as EditInspectionViewModel
            });
        }

        private void Inspection_AddInspectionJob(object sender, AddInspectionJobEventArgs e)
        {
            // With a single job asset type, the choice is returned through the event args and no
            // overlay is shown.
            if (JobAssetTypes.Count == 1)
            {
                e.ReturnAssetTypeGroup = JobAssetTypes[0];
                return;
            }
                
            // The requesting inspection is remembered so that the overlay's selection can be
            // applied to it later.
            _addJobToInspection = sender as EditInspectionViewModel;
            ShowingAssetList = true;
        }

        private async Task AddJobToAssetTypeCommandAction(AssetTypeGroupedByName assetTypes)
        {
            _crashReportingService.RecordAction($"EditInspectionGroupViewModel - AddJobToAssetTypeCommandAction - {assetTypes?.AssetTypeName}", nameof(EditInspectionGroupViewModel));
            ShowingAssetList = false;
            // A pending callback takes precedence and is cleared after one use; without one, the
            // job goes to the inspection remembered by Inspection_AddInspectionJob.
            if (_callbackForJobOnAction != null) {
                _callbackForJobOnAction(assetTypes);
                _callbackForJobOnAction = null;
            } else {
                await _addJobToInspection.AddNewJobForAssetType(assetTypes);
            }
        }
        
        private void Inspection_AssetTypeForJob(Action<AssetTypeGroupedByName> callback)
        {
            // The callback runs immediately when there is only one choice; otherwise it waits for
            // the overlay selection.
            if (JobAssetTypes.Count == 1) {
                callback(JobAssetTypes[0]);
                _callbackForJobOnAction = null;
            } else {
                ShowingAssetList = true;
                _callbackForJobOnAction = callback;
            }
        }

        private void Inspection_ShowOnMap(object sender, EventArgs e)
        {
            if (sender is EditInspectionViewModel inspectionViewModel)
                JumpToInspectionOnMap(inspectionViewModel.Inspection);
        }

        private void JumpToInspectionOnMap(Inspection inspection)
        {
            ShowInspectionOnMap?.Invoke(this, new ShowInspectionOnMapEventArgs { Inspection = inspection });
        }

        private void Inspection_StatusChanged(object sender, EventArgs e)
        {
            // A status change can alter RouteDisabled and whether the complete-all option shows,
            // so both are refreshed along with the buttons.
            RaisePropertyChanged(() => RouteDisabled);
            ShowCompleteAllChanged?.Invoke(this, new EventArgs());
            UpdateButtons();
        }

        private void Inspection_Validated(object sender, ValidatedEventArgs e)
        {
            // Every validation result from a child is attributed to the Inspection field.
            Field field = Field.Inspection;

            // A valid result clears the message, display flag and field together, so no stale
            // error remains.
            if (e.Valid)
            {                           
                InvalidMessage = null;
                InvalidDisplayed = false;
                InvalidField = null;
            }
            else
            {
                InvalidMessage = e.InvalidMessage;
                InvalidDisplayed = true;
                InvalidField = field;
            }

            Validated?.Invoke(this, new ValidationEventArgs { Valid = e.Valid });
        }

        private void ClearInspections()
        {
            // Deregister runs while the view models are still held; clearing first would leave
            // nothing to deregister.
            Deregister();
            Inspections.Clear();
            InspectionHeaders.Clear();
        }

        private async Task ErrorCommandAction(ErrorCommandInfo error)
        {
            _crashReportingService.RecordAction($"EditInspectionGroupViewModel - ErrorCommandAction - {error?.Log}", nameof(EditInspectionGroupViewModel));
            // The failure is logged to the server and locally along with the last used sync host
            // before the user sees the message.
            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionGroupViewModel), error.Log, error.Exception, _fullSyncService.LastUsedHost);
            await _userDialogService.AlertAsync(error.UserMessage);
        }

        public void Deregister() 
        {
            // ForAll runs Deregister on each inspection in parallel, with no guaranteed order.
            _inspections.AsParallel().ForAll(i => i.Deregister());
        }

        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction($"EditInspectionGroupViewModel - HideOverlayAction", nameof(EditInspectionGroupViewModel));
            ShowingAssetList = false;
            // The pending callback is dropped so that a later overlay selection falls back to
            // adding the job directly.
            _callbackForJobOnAction = null;
        }
        
        public ICheckableViewModel[] GetChildInspectionTypesChecked()
        {
            return ChildInspectionTypesChecked;
        }

        //Properties

        public ICommand AddJobToAssetTypeCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(AddJobToAssetTypeCommandAction);
        /// <summary>
        /// Each command property returns a new command instance every time it is read.
        /// </summary>
        public ICommand ChildInspectionTypesSetCommand => new MvxAsyncCommand<ICheckableViewModel[]>(ChildInspectionTypesSet);
        public ICommand ChildInspectionTypesCancelledCommand => new MvxAsyncCommand(ChildInspectionTypesCancelled);
        public ICommand ContractSelectedCommand => new MvxAsyncCommand<Contract>(contract => ContractSelected(contract));
        public ICommand HideOverlay => new MvxCommand(HideOverlayAction);
        public ICommand InspectionTypeSelectedCommand => new MvxAsyncCommand<InspectionType>(inspectionType => InspectionTypeSelected(inspectionType));
        public ICommand RegionSelectedCommand => new MvxAsyncCommand<Region>(RegionSelected);
        public ICommand RouteSelectedCommand => new MvxAsyncCommand<InspectionRoute>(RouteSelected);

    }
}
