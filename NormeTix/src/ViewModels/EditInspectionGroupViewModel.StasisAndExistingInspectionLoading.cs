/*
 * Keeps an inspection group editor's work alive across state save and restore, and fills a new
 * group from an existing one when duplicating. SaveStateToBundle writes the arguments into the
 * bundle, along with each inspection's comments and task custom values. ReloadFromBundle reads
 * them back into _stasisComments and _stasisInspectionTasks, and LoadValuesFromStasis later
 * applies those to the loaded inspections and clears them. LoadValuesFromExistingInspection
 * selects the contract, region, route or asset and inspection types from the copied group. It then
 * either copies one top-level inspection into the first inspection view model, or records for each
 * inspection header which old inspection it copies from. The remaining helpers load a contract
 * card, pair the shared loading dialog's show and hide, and prepare a new surveillance inspection.
 */
using Acr.UserDialogs;
using static NormeTix.Constants;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseValue = NormeTix.DatabaseValue;
using NormeTix.Data.Repository;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel :
        MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        #region ViewModel Life cycle
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - SaveStateToBundle", "EditInspectionViewModel");

            base.SaveStateToBundle(bundle);
            var serializer = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
            // Ids already in Arguments win, and only missing ones are filled from the loaded
            // group. For example, a null InspectionGroupID with a group _id of 42 stores 42, so a
            // restored view reopens that group.
            Arguments.InspectionGroupID = Arguments?.InspectionGroupID ?? InspectionGroup?._id;
            Arguments.InspectionGroupUniqueId = Arguments?.InspectionGroupUniqueId ?? InspectionGroup?.UniqueID;
            // Only the first inspection's identity goes into Arguments; the values of every
            // inspection are carried by the stasis dictionaries built below.
            Arguments.InspectionID = Arguments?.InspectionID ?? 
                (!Inspections.IsNullOrEmpty() ? Inspections[0].Inspection._id : (int?)null);
            Arguments.InspectionUniqueId = Arguments?.InspectionUniqueId ??
                (!Inspections.IsNullOrEmpty() ? Inspections[0].Inspection.UniqueID : null);
            // Serialized after the fill-in above, so the stored JSON carries the filled ids.
            bundle.Data["Arguments"] = serializer.SerializeObject(Arguments);

            // New dictionaries on every save mean an inspection removed since an earlier save
            // leaves no stale entry.
            _stasisComments = new Dictionary<string, string>();
            _stasisInspectionTasks = new Dictionary<string, List<InspectionTaskInStasis>>();
            foreach (var inspection in Inspections)
            {
                // The key falls back to the numeric _id as text when UniqueID is null, so UniqueID
                // null with _id 17 gives "17". LoadValuesFromStasis builds its key the same way,
                // and both must stay in step or saved values will not match on restore.
                var inspectionUniqueId = inspection.Inspection.UniqueID ?? inspection.Inspection._id.ToString();
                _stasisComments[inspectionUniqueId] = inspection.Comments;

                var stasisInspectionTasks = new List<InspectionTaskInStasis>();
                // Task groups are flattened into one list per inspection, because restore matches
                // tasks by TaskID alone and does not need the grouping.
                foreach (var taskGroup in inspection.TaskGroups)
                {
                    // Only these five custom fields are captured; all other task state comes from
                    // the normal reload.
                    stasisInspectionTasks.AddRange(taskGroup.Tasks.ConvertAll(inspectionTask => new InspectionTaskInStasis
                    {
                        InspectionTaskId = inspectionTask.TaskID,
                        CustomBit = inspectionTask.CustomBit,
                        CustomDate = inspectionTask.CustomDate,
                        CustomNumber = inspectionTask.CustomNumber,
                        CustomReferenceItem = inspectionTask.SelectedReferenceItem,
                        CustomText = inspectionTask.CustomText
                    }));
                }

                _stasisInspectionTasks[inspectionUniqueId] = stasisInspectionTasks;
            }

            bundle.Data["_stasisComments"] = serializer.SerializeObject(_stasisComments);
            // These bundle keys must match the ones ReloadFromBundle reads.
            bundle.Data["_stasisInspectionTasks"] = serializer.SerializeObject(_stasisInspectionTasks);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ReloadFromBundle", "EditInspectionViewModel");
            string argumentsJson = null;
            try
            {
                // The base reload sits inside the try, so a failure there is logged like the
                // others rather than thrown.
                base.ReloadFromBundle(state);
                var serializer = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                argumentsJson = state.Data["Arguments"];
                // Arguments is replaced before the stasis fields are read; if a later read throws,
                // Arguments is already restored while the stasis fields keep their earlier values.
                Arguments = serializer.DeserializeObject<EditInspectionGroupViewArguments>(argumentsJson);
                _stasisComments = serializer
                    .DeserializeObject<Dictionary<string, string>>(state.Data["_stasisComments"]);
                _stasisInspectionTasks = serializer
                    .DeserializeObject<Dictionary<string, List<InspectionTaskInStasis>>>(state.Data["_stasisInspectionTasks"]);
            }
            catch (Exception exception)
            {
                // Any failure is logged as Critical with the raw arguments JSON, which is still
                // null if reading it failed, and the last sync host. The exception is then
                // swallowed and the view model carries on.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical,
                    nameof(EditInspectionGroupViewModel),
                    $"Failed to restore state {argumentsJson}",
                    exception,
                    fullSyncService.LastUsedHost,
                    false);
            }
        }
        #endregion
        #region Loading
        private void LoadValuesFromStasis()
        {
            // Each loaded inspection is keyed exactly as in SaveStateToBundle to find its saved
            // values.
            foreach (var inspection in Inspections)
            {
                var inspectionUniqueId = inspection.Inspection.UniqueID ?? inspection.Inspection._id.ToString();
                // Only overwrite the comments when a stasis value was saved
                if (_stasisComments?.IsNullOrEmpty() == false)
                {
                    // variable is here for debugging
                    _stasisComments.TryGetValue(inspectionUniqueId, out var stasisComment);
                    // A null saved comment never wipes a loaded one, and an equal value is not
                    // reassigned.
                    if (stasisComment != null && stasisComment != inspection.Comments)
                    {
                        inspection.Comments = stasisComment;
                    }
                }

                if (_stasisInspectionTasks?.IsNullOrEmpty() == false)
                {
                    // The same lookup rule as for comments applies; tasks with no saved entry
                    // keep their loaded values.
                    var stasisInspectionTasks = _stasisInspectionTasks.TryGetValue(inspectionUniqueId, out var savedTasks) && savedTasks != null
                        ? savedTasks : new List<InspectionTaskInStasis>();
                    // Every task in every group is checked against the saved list for this
                    // inspection.
                    foreach (var taskGroup in inspection.TaskGroups)
                    {
                        foreach (var task in taskGroup.Tasks)
                        {
                            // Matching is by TaskID only; if duplicate TaskIDs were saved, the
                            // first saved entry wins.
                            var stasisInspectionTask = stasisInspectionTasks
                                .FirstOrDefault(st => st.InspectionTaskId == task.TaskID);
                            if (stasisInspectionTask != null)
                            {
                                // All five fields are copied as saved, nulls included. For
                                // example, a task with TaskID 9 whose saved CustomDate is null
                                // loses any loaded date.
                                task.CustomBit = stasisInspectionTask.CustomBit;
                                task.CustomDate = stasisInspectionTask.CustomDate;
                                task.CustomNumber = stasisInspectionTask.CustomNumber;
                                task.SelectedReferenceItem = stasisInspectionTask.CustomReferenceItem;
                                task.CustomText = stasisInspectionTask.CustomText;
                            }
                        }
                    }
                }
            }
            // Clearing both makes stasis apply once. On a later call the null-conditional checks
            // give null, which is not equal to false, so nothing is overwritten.
            _stasisComments = null;
            _stasisInspectionTasks = null;
        }

        private async Task LoadValuesFromExistingInspection(string groupUniqueId, int groupId, bool isRouteWithDiverseInspectionTypes)
        {
            // The dialog is disposed when the using block ends, including on the early return when
            // the group is missing.
            using (var loading = _userDialogService.LoadingWithCatch("Duplicating values..."))
            {
                // The group to duplicate is looked up by either of its identifiers.
                var inspectionGroupToCopy = await _inspectionGroupRepository
                    .FindByUniqueIdOrId<InspectionGroup>(groupUniqueId, groupId);
                if (inspectionGroupToCopy == null)
                {
                    await _userDialogService.AlertAsync(
                        "We were unable to duplicate this inspection, please try again", "NormeTix");
                    return;
                }

                // Get Contract, Region, Inspectons
                var contractId = inspectionGroupToCopy.ContractID.GetValueOrDefault();
                // A null ContractID becomes 0 through GetValueOrDefault, and the search then looks
                // for _id 0.
                var contract = (await _contractService
                    .WhereAsync(c => c._id == contractId))
                    ?.FirstOrDefault();
                if (contract != null)
                {
                    await ContractSelected(contract, false);
                    // The region is taken from the local Regions list only when ContractSelected
                    // left it empty. A region missing from that list leaves it unset.
                    if (SelectedContract != null && SelectedRegion == null)
                    {
                        var region = Regions.FirstOrDefault(r => r._id == SelectedContract.RegionID);
                        if (region != null)
                        {
                            SelectedRegion = region;
                        }
                    }
                }
                // Both flags are raised whether or not a contract was found.
                await RaisePropertyChanged(() => RegionDisabled);
                await RaisePropertyChanged(() => ContractDisabled);
                // Inspections are matched by group UniqueID when the inspection has one, or by
                // numeric group id, so a row carrying either link is included; inactive rows are
                // left out.
                var inspectionsToCopy = await _inspectionService.Repository.WhereAsync(
                    i => i.Status == (int)DatabaseValue.Status.Active
                            && ((i.InspectionGroupUniqueID != null && i.InspectionGroupUniqueID == groupUniqueId)
                                || i.InspectionGroupID == groupId));

                await LoadRouteOrAssetIdFromExistingInspections(inspectionGroupToCopy, inspectionsToCopy);
                InspectionType inspectionType = null;
                // For a route whose inspections have diverse types, no single type is selected and
                // inspectionType stays null for the copy step below.
                if (!isRouteWithDiverseInspectionTypes)
                {
                    // ChildInspectionTypesSet is called from LoadInspectionTypesFromExistingInspection
                    inspectionType = await LoadInspectionTypesFromExistingInspection(inspectionGroupToCopy, inspectionsToCopy);
                }

                // child inspections are:
                //  - IsOtherDirection
                //  - IsParented
                //  - IsQuick

                // Is there only one inspection and is it a parent inspection
                // if it is, load values from that inspection -- it could be that there's defects on the inspection but the inspection isn't the only inspection
                if (!inspectionGroupToCopy.InspectionRouteID.HasValue 
                    && inspectionsToCopy.Count(i => i.InspectionTypeID == inspectionGroupToCopy.InspectionTypeID
                                                    && !i.OtherDirectionInspectionID.HasValue
                                                    && !i.ParentInspectionID.HasValue
                                                    && !i.QuickInspectionParentID.HasValue) == 1)
                {
                    // The filter repeats the condition above, which counted exactly one match, so
                    // this is not null. Top-level means no other-direction, parent or quick-parent
                    // link. For example, one parent with two parented children counts 1 and is
                    // copied here with the children passed on, while two top-level inspections of
                    // the group's type count 2 and take the per-header path.
                    var inspectionToCopy = inspectionsToCopy.FirstOrDefault(i => i.InspectionTypeID == inspectionGroupToCopy.InspectionTypeID
                                                                                 && !i.OtherDirectionInspectionID.HasValue
                                                                                 && !i.ParentInspectionID.HasValue
                                                                                 && !i.QuickInspectionParentID.HasValue);

                    // there is exactly once inspection selected to copy
                    // load it's values into 'this' inspectino group
                    
                    // properties
                    JobID = inspectionToCopy.JobID;
                    // With JobID above, these links are set on the group, so the duplicate keeps
                    // the same job, capital work and surveillance parent.
                    CapitalWorkID = inspectionToCopy.CapitalWorkID;
                    SurveillanceParentInspectionID = inspectionToCopy.SurveillanceParentInspectionID;

                    // populate tasks, asset details, etc
                    await LoadAssetDetailsFromExistingInspection(inspectionToCopy, inspectionType, 
                        inspectionsToCopy.Where(i=>i._id != inspectionToCopy._id).ToList());

                }
                else
                {
                    // Each header is awaited in turn, so every header has its InspectionIdToCopy
                    // set before this method returns and the loading dialog closes.
                    foreach (var ih in InspectionHeaders.ToList())
                    {
                        // Candidates are the copied inspections on this header's selected asset. A
                        // header with no asset matches inspections whose AssetID is null, since
                        // both sides compare as null.
                        var inspectionsShortlist = inspectionsToCopy.Where(i => i.AssetID == ih.SelectedAsset?.AssetID);
                        // The road filter runs only when several candidates exist; a single
                        // candidate is used as is. The shortlist is a deferred query, so it is
                        // enumerated again by Count and FirstOrDefault.
                        if (inspectionsShortlist.Count() > 1)
                        {
                            // Headers without a route road skip the filter and take the first
                            // candidate.
                            var inspectionRouteRoadToCopy = ih.InspectionWithRouteRoad?.InspectionRouteRoad;
                            if (inspectionRouteRoadToCopy != null)
                            {
                                // Carriageway 0 candidates must start at the road's forward
                                // chainage-from, and carriageway 1 candidates at its reverse
                                // chainage-to. For example, with ChainageFromForward 0 and
                                // ChainageToReverse 1200, a carriageway 1 inspection starting at
                                // 1200 stays, while a carriageway 0 one starting at 1200 is
                                // dropped.
                                var contractRoad = await _contractRoadService
                                    .Repository.FindAsync(cr => cr._id == inspectionRouteRoadToCopy.ContractRoadID);
                                // contractRoad can be null if the road row is missing, and then
                                // the shortlist is left unfiltered.
                                if (contractRoad != null) inspectionsShortlist = inspectionsShortlist.Where(i =>
                                    (i.Carriageway == 0 && i.ChainageFrom == contractRoad.ChainageFromForward) ||
                                    (i.Carriageway == 1 && i.ChainageFrom == contractRoad.ChainageToReverse));
                            }
                        }
                        // If no candidate survives, this is null and both copy ids on the header
                        // are cleared.
                        var inspectionToCopy = inspectionsShortlist.FirstOrDefault();
                        ih.InspectionIdToCopy = inspectionToCopy?._id;
                        ih.InspectionUniqueIdToCopy = inspectionToCopy?.UniqueID;

                        // Other headers may list this header's own InspectionWithRouteRoad among
                        // their route inspections. Reference equality finds those exact objects so
                        // they copy task values from the same source inspection.
                        InspectionHeaders.SelectMany(ihOther => ihOther.OtherPrimaryInspectionsInRoute)
                            .Where(i => (object)i == (object)ih.InspectionWithRouteRoad).ToList()
                            .ForEach(i =>
                            {
                                i.CopyTaskValuesFromInspectionId = inspectionToCopy?._id;
                                i.CopyTaskValuesFromInspectionUniqueId = inspectionToCopy?.UniqueID;
                            });
                    }
                }
            }
        }

        private async Task LoadRouteOrAssetIdFromExistingInspections(InspectionGroup inspectionGroupToCopy, List<Inspection> inspectionsToCopy)
        {
            // A group with a route selects that route; otherwise the asset is taken from the
            // copied inspections.
            if (inspectionGroupToCopy.InspectionRouteID != null)
            {
                var inspectionRouteId = inspectionGroupToCopy.InspectionRouteID.GetValueOrDefault();
                // A route missing from the loaded Routes list is fetched by id and added to Routes
                // before selection, so later lookups in Routes find it.
                var route = Routes.FirstOrDefault(r => r._id == inspectionRouteId);
                if (route != null)
                {
                    await RouteSelected(route);
                }
                else
                {
                    var reloadRoute = await _inspectionRouteService.FindAsync(inspectionGroupToCopy.InspectionRouteID);
                    Routes.Add(reloadRoute);
                    await RouteSelected(reloadRoute);
                }
            }
            else
            {
                // only load asset details if this is not a route (i.e. is an asset)
                if (inspectionsToCopy.Any() && inspectionsToCopy[0].AssetID != null)
                {
                    // Only the first copied inspection's asset is used; the assets of the other
                    // inspections are not consulted.
                    var assetId = inspectionsToCopy[0].AssetID.GetValueOrDefault();
                    Arguments.AssetID = assetId;
                    // When the inspection has no AssetUniqueID, it is read from the asset table by
                    // numeric id. If no row matches, Arguments.AssetUniqueID becomes null.
                    if (inspectionsToCopy[0]?.AssetUniqueID == null)
                    {
                        var assetUniqueId = (await _assetService.Repository.ScalarAsync(
                            a => a._id == assetId, a => a.UniqueID))?.FirstOrDefault();
                        Arguments.AssetUniqueID = assetUniqueId;
                    }
                    else
                    {
                        Arguments.AssetUniqueID = inspectionsToCopy[0]?.AssetUniqueID;
                    }
                }
            }
            // Raised on both the route and the asset path.
            await RaisePropertyChanged(() => RouteDisabled);
        }
            
        /// <summary>
        /// Selects the group's inspection type and any child types, and returns the type so the
        /// caller can pass it to the asset copy step.
        /// </summary>
        private async Task<InspectionType> LoadInspectionTypesFromExistingInspection(InspectionGroup inspectionGroupToCopy, List<Inspection> inspectionsToCopy)
        {
            var inspectionType = await _inspectionTypeService.Repository.FindAsync(inspectionGroupToCopy.InspectionTypeID);
            await InspectionTypeSelected(inspectionType, false);

            var category = inspectionType.Category;
            // A null category maps to the enum's default value before the switch.
            SetValuesForInspectionTypeCategory((DatabaseValue.InspectionTypeCategory?)category ??
                                               default(DatabaseValue.InspectionTypeCategory));

            // Child types are set only when some copied inspection has a type other than the
            // group's. For example, inspections of types 3, 3 and 7 under group type 3 select the
            // child type whose ID is 7, if ChildInspectionTypes contains it.
            if (!ChildInspectionTypes.IsNullOrEmpty() && inspectionsToCopy.Any(i => i.InspectionTypeID != inspectionType._id))
            {
                // This query is deferred, so Contains re-evaluates it for each child type tested.
                var inspectionTypeIds = inspectionsToCopy
                    .Where(i => i.InspectionTypeID != inspectionType._id)
                    .Select(i => i.InspectionTypeID);
                await ChildInspectionTypesSet(ChildInspectionTypes
                    .Where(it => inspectionTypeIds.Contains(it.ID)).ToArray());
            }

            return inspectionType;
        }

        /// <summary>
        /// Relies on SelectedInspectionType already being set by InspectionTypeSelected. Categories
        /// not listed in the switch change nothing, title included.
        /// </summary>
        private void SetValuesForInspectionTypeCategory(DatabaseValue.InspectionTypeCategory category)
        {
            switch (category)
            {
                case DatabaseValue.InspectionTypeCategory.Form:
                case DatabaseValue.InspectionTypeCategory.Container:
                    InspectionTypeVisible = false;
                    _title = SelectedInspectionType.Name;
                    break;
                case DatabaseValue.InspectionTypeCategory.Surveillance:
                case DatabaseValue.InspectionTypeCategory.ParentedModule:
                    ContractAndInspectionTypeHidden = true;
                    _title = SelectedInspectionType.Name;
                    break;
            }
        }

        private async Task LoadAssetDetailsFromExistingInspection(
            Inspection inspectionToCopy, InspectionType inspectionType, List<Inspection> childInspections)
        {
            // With no inspection view models there is nothing to copy into, so the copy is skipped
            // without notice.
            if (Inspections.IsNullOrEmpty())
            {
                return;
            }
            // Only the first inspection view model receives the values; the other copied
            // inspections go in as its children.
            await Inspections[0].SetValuesFromInspection(inspectionToCopy, inspectionType, childInspections);
        }
        #endregion
        #region Data Loading And Filtering Methods
        private async Task LoadContractCardFromContractId(int contractId)
        {
            RegionLoading = true;
            ContractLoading = true;
            var contracts = await _contractService.WhereAsync(c => c._id == contractId);
            // A null result is treated the same as no matching contract.
            SelectedContract = contracts != null ? contracts.FirstOrDefault() : null;
            if (SelectedContract == null)
            {
                // A missing contract is logged as Critical and shows the standard error, and the
                // method stops before the region, asset type or inspection types load.
                await _logService.AddLog(LogLevel.Critical, LogName,
                    $"Unable to select contract {contractId} for inspection");
                ShowAlert(StandardErrorTitle, StandardErrorMessage, true);

                return;
            }
            var regions = await _regionService.WhereAsync(r => r._id == SelectedContract.RegionID);
            SelectedRegion = regions != null ? regions.FirstOrDefault() : null;
            // A missing region is only logged; loading continues with the asset type, then job
            // asset types, then inspection types, in that order.
            if (SelectedRegion == null)
            {
                await _logService.AddLog(LogLevel.Critical, LogName,
                    $"Unable to select region {SelectedContract?.RegionID} for inspection");
            }
            await DetermineAssetType();
            await ReloadJobAssetTypes();
            await LoadInspectionTypes(true, true);
            RegionLoading = false;
            ContractLoading = false;
        }
        #endregion

        /// <summary>
        /// Acts on the backing field and does nothing when it is null.
        /// </summary>
        private void SetPropertyInInspections(Action<EditInspectionViewModel> update)
        {
            if (_inspections != null)
            {
                foreach (var inspection in _inspections)
                {
                    update(inspection);
                }
            }
        }

        public void StartLoading()
        {
            // The flag pairs calls: a second StartLoading shows no extra dialog, and EndLoading
            // hides only a dialog that StartLoading showed. For example, Start, Start, End leaves
            // no dialog open.
            if (!_loadingTriggeredExternally)
            {
                _userDialogService.ShowLoading("Loading...");
                _loadingTriggeredExternally = true;
            }
        }

        public void EndLoading()
        {
            if (_loadingTriggeredExternally)
            {
                _userDialogService.HideLoading();
                _loadingTriggeredExternally = false;
            }
        }

        #region Prepare Methods (Routing)
        private async Task PrepareNewSurveillanceInspection(EditInspectionGroupViewArguments parameter)
        {
            ContractAndInspectionTypeHidden = true;
            JobID = parameter.JobID;
            JobUniqueId = parameter.JobUniqueID;
            CapitalWorkID = parameter.CapitalWorkID;
            SurveillanceParentInspectionID = parameter.SurveillanceParentInspectionID;
            SurveillanceParentInspectionUniqueID = parameter.SurveillanceParentInspectionUniqueID;
            await RaisePropertyChanged(() => InspectionSubHeaderVisible);
            // The contract id comes from the arguments first, then the existing group, then 0.
            InspectionGroup.ContractID = parameter.ContractID ?? InspectionGroup?.ContractID ?? 0;
            if (InspectionGroup.ContractID != null)
            {
                await LoadRegion(InspectionGroup.ContractID.Value);
                await LoadContract(InspectionGroup.ContractID.Value);
            }
            else
            {
                SelectedContract = null;
                SelectedRegion = null;
            }

            // A missing inspection type id falls back to 0.
            await LoadInspectionTypeDetails(InspectionGroup?.InspectionTypeID ?? 0, null);
            // The new view model is added to Inspections and the buttons are updated before its
            // tasks load. Its ContractID is then set from the arguments and may be null.
            var newInspection = await CreateNewInspectionViewModel();
            newInspection.InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Surveillance;
            newInspection.StartEndTimeVisible = false;
            newInspection.ModifiedVisible = false;
            Inspections.Add(newInspection);
            UpdateButtons();
            newInspection.ContractID = parameter.ContractID;
            // Tasks are loaded before contract reference values are applied.
            await newInspection.LoadTasksAndActionsForInspection();
            await newInspection.ApplyContractReferenceValues();
        }
        #endregion
    }
}
