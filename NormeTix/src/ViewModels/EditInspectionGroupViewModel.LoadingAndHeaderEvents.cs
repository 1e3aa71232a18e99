/*
 * Loads the data behind an inspection group editor and relays events from its inspection and
 * header view models. For a new form or asset inspection it sets contract, region, inspection
 * type, asset type and job asset types; for an existing one it loads the record and its child and
 * other-direction inspections, then builds one inspection view model and wires its events. Shared
 * fields such as SelectedInspectionType, AssetType, SelectedContract, _allowedContractIds and
 * _allowedAssetTypeIds are filled in order, and later steps read what earlier steps set. Header
 * handlers refresh statuses, forward events and may offer timesheet creation once the route is
 * complete.
 */
using NormeTix.Data.DataServices.InspectionRouteRoads;
using NormeTix.Services;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        #region Private methods

        #region Loading

        /// <summary>
        /// Sets up a single form-style inspection for a new group. The group contract comes from
        /// the arguments and falls back to the one already on the group.
        /// </summary>
        private async Task PrepareNewFormInspection(EditInspectionGroupViewArguments parameter, DatabaseValue.InspectionTypeCategory category)
        {
            InspectionGroup.ContractID = parameter.ContractID ?? InspectionGroup?.ContractID;

            // Each existing inspection gets the argument's contract, even when that is null.
            foreach (var inspectionViewModel in _inspections)
            {
                inspectionViewModel.ContractID = parameter.ContractID;
            }
            // This must run before the type details load, because LoadInspectionTypeDetails only
            // works out _allowedContractIds while the type picker is hidden.
            InspectionTypeVisible = false;
            await LoadInspectionTypeDetails(InspectionGroup?.InspectionTypeID ?? 0, null, true);
            // With a known contract the region and contract are loaded from it; otherwise the
            // region list is filled and may auto-select.
            if (InspectionGroup.ContractID != null)
            {
                await LoadRegion(InspectionGroup.ContractID.Value);
                await LoadContract(InspectionGroup.ContractID.Value);
            }
            else
            {
                await PopulateRegion(true);
            }
            EditInspectionViewModel form;
            // An existing single inspection is reused as the form; in any other case a new view
            // model is created, added and the buttons are refreshed.
            if (Inspections.Count == 1)
                form = Inspections[0];
            else
            {
                form = await CreateNewInspectionViewModel();
                Inspections.Add(form);
                UpdateButtons();
            }
            SetInspectionViewModelAsForm(form, category);
            await form.ApplyContractReferenceValues();
        }

        private void SetInspectionViewModelAsForm(EditInspectionViewModel inspectionViewModel, DatabaseValue.InspectionTypeCategory category)
        {
            inspectionViewModel.InspectionTypeCategory = category;
            inspectionViewModel.AssignedUserId = App.UserID;
            inspectionViewModel.ModifiedVisible = false;
            inspectionViewModel.StartEndTimeVisible = false;
            // The form stays hidden until the group has a contract.
            inspectionViewModel.Visible = InspectionGroup.ContractID != null;
        }

        /// <summary>
        /// Asset inspections take their type and region from pickers; autoSelect is passed to both
        /// loaders.
        /// </summary>
        private async Task PrepareNewAssetInspection(bool autoSelect = true)
        {
            await LoadInspectionTypes(true, autoSelect);
            await PopulateRegion(autoSelect);
        }

        private async Task ReloadJobAssetTypes()
        {
            // The shared list is cleared and refilled, and then each inspection gets its own copy
            // through ReplaceWith, so all of them show the same groups.
            JobAssetTypes.Clear();
            JobAssetTypes.AddRange(await LoadAssetTypesForJobs());

            foreach (var inspection in Inspections)
            {
                inspection.JobAssetTypes.ReplaceWith(JobAssetTypes);
            }
        }

        private async Task<List<AssetTypeGroupedByName>> LoadAssetTypesForJobs()
        {
            // Adding jobs is turned off during the fetch and restored afterwards, but only when
            // the original value was on and at least one group came back.
            var tempEnabled = AllowAddJobs;
            AllowAddJobs = false;
            // The query is scoped to the selected contract, so SelectedContract must be set first,
            // which is why LoadContract calls this after assigning it.
            var assetTypesForCreatingJobs = await _assetTypeService.AssetTypesForCreatingJobs(SelectedContract?._id, "Inspection", "Device - Add Job");

            // Asset types that share a name become one entry, e.g. three types with two named
            // alike give two groups, one holding two types. Name, prefix and colours come from the
            // first type in each group.
            var jobAssetTypesGroupedByName = assetTypesForCreatingJobs.GroupBy(assetType => assetType.Name);
            var assetTypesForJobs = new List<AssetTypeGroupedByName>() { };
            foreach (var item in jobAssetTypesGroupedByName)
            {
                var assetTypesForGroup = new AssetTypeGroupedByName();
                var assetTypes = item.ToList();
                assetTypesForGroup.AssetTypeName = assetTypes[0].Name;
                assetTypesForGroup.AssetTypePrefix = assetTypes[0].Prefix;
                assetTypesForGroup.AssetBackgroundColour = assetTypes[0].BackgroundColour;
                assetTypesForGroup.AssetForegroundColour = assetTypes[0].ForegroundColour;
                assetTypesForGroup.AssetTypes = assetTypes;
                assetTypesForJobs.Add(assetTypesForGroup);
            }
            // The bitwise & evaluates both sides; with booleans the result is the same as a
            // logical and.
            AllowAddJobs = assetTypesForJobs.Count > 0 & tempEnabled;
            return assetTypesForJobs;
        }


        private async Task LoadRegion(int contractID)
        {
            // The region is found through the contract's RegionID; when the contract is not found
            // SelectedRegion is left unchanged.
            var contract = await _contractService.WithID(contractID);
            if (contract == null)
            {
                return;
            }
            var region = await _regionService.WithID(contract.RegionID);

            SelectedRegion = region;
        }

        private async Task LoadContract(int contractID)
        {
            SelectedContract = await _contractService.WithID(contractID);
            await ReloadJobAssetTypes();
        }

        /// <summary>
        /// Fills inspection type state in steps, each reading what the one before it set: the type
        /// itself, an optional title, the asset type, allowed contracts and child types. An already
        /// selected type is kept, and inspectionTypeID is used only when none is selected.
        /// </summary>
        private async Task LoadInspectionTypeDetails(int inspectionTypeID, List<Inspection>? childInspections, bool useAsTitle = false)
        {
            if (SelectedInspectionType == null)
            {
                var task = await _inspectionTypeService.Repository.WhereAsync(it => it._id == inspectionTypeID);
                var inspectionType = task.FirstOrDefault();
                // When the type is not found nothing later in this method runs, so the title,
                // asset type, contract filter and child types keep their previous values.
                if (inspectionType == null)
                {
                    //Offline inspection, control msut be made visible
                    return;
                }
                SelectedInspectionType = inspectionType;
            }

            if (useAsTitle)
            {
                //Use inspection type as form title
                _title = SelectedInspectionType.Name;
                // _title is written to the field directly, so the header text change has to be
                // raised by hand.
                await RaisePropertyChanged(() => InspectionHeaderText);
            }

            // The asset type is taken from the inspection type only when none is set yet.
            if (AssetType == null && SelectedInspectionType.AssetTypeID != null)
            {
                AssetType = await _assetTypeService.Repository.FindAsync(at => at._id == SelectedInspectionType.AssetTypeID);

                await SetCanViewAssetType();

                // The asset type is added to _allowedAssetTypeIds only when the user may view it.
                // A null list is created holding just this id, and duplicates are not added.
                if (_canViewAssetType)
                {
                    var assetTypeId = AssetType._id;
                    if (_allowedAssetTypeIds == null)
                        _allowedAssetTypeIds = new List<int> { assetTypeId };
                    if (!_allowedAssetTypeIds.Contains(assetTypeId))
                        _allowedAssetTypeIds.Add(assetTypeId);
                }
            }

            //Need to filter on contract as well as inspection type as some inspection types are used on multiple contracts
            //Exclude it if it isn't active or if the contract doesn't have the inspection type allowed
            if (!InspectionTypeVisible)
            {
                var contractInspectionTypeRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractInspectionType>>();
                var selectedInspectionTypeId = SelectedInspectionType?._id ?? 0;

                // Only active links for the selected type count. With active links for contracts 3
                // and 9 the result is [3, 9].
                var InspectionTypeContracts = await contractInspectionTypeRepo.WhereAsync(cit => cit.Status == (int)DatabaseValue.Status.Active && cit.InspectionTypeID == selectedInspectionTypeId);
                // With no links the list becomes [0] rather than empty, so the allowed set always
                // has at least one entry.
                if (InspectionTypeContracts.IsNullOrEmpty())
                    _allowedContractIds = new List<int> { 0 };
                else
                    _allowedContractIds = InspectionTypeContracts.ConvertAll(cit => cit.ContractID);
            }

            if (childInspections != null)
            {
                // The filter below reads AssetType._id, so this step expects the asset type to be
                // loaded already.
                var childInspectionTypes = new List<InspectionType>() { };

                foreach (var childInspection in childInspections)
                {
                    //If the loaded inspection type is a child of itself (i.e. Right Ins as parent, Right Ins as child) leave ignore it - as it is a direction inspection
                    //Otherwise, direction inspection will get added as a child which creates more problems
                    if (childInspection.InspectionTypeID == SelectedInspectionType._id)
                        continue;

                    //This filter works because the child inspections listed here have the same asset type (as the parent) and contract (as it was created under)
                    var filter = new Data.DataServices.InspectionTypes.InspectionTypeFilter()
                    {
                        ContractIDs = childInspection.ContractID != null ? new List<int>() { (int)childInspection.ContractID } : null,
                        AllowNoContracts = true,
                        AssetTypeIDs = new List<int>() { AssetType._id }
                    };
                    // A child's type is kept only when the type query for that child's contract
                    // (or no contract) and the group's asset type returns it.
                    var inspectionTypesForContract = await _inspectionTypeService.GetInspectionTypes(filter);
                    var foundInspectionType = inspectionTypesForContract.FirstOrDefault(it => it._id == childInspection.InspectionTypeID);
                    // Types are de-duplicated by id, so several children of one type add it only
                    // once.
                    var isContained = foundInspectionType != null && childInspectionTypes.Any(it => it._id == foundInspectionType._id);
                    if (foundInspectionType != null && !isContained)
                        childInspectionTypes.Add(foundInspectionType);
                }
                // Both lists are built from the same types but get separate CheckableViewModel
                // instances, all marked checked.
                SelectedChildInspectionTypes = childInspectionTypes.ConvertAll<ICheckableViewModel>(it => new CheckableViewModel()
                {
                    Checked = true,
                    ID = it._id,
                    Name = it.Name,
                    Status = it.Status
                });

                ChildInspectionTypes = childInspectionTypes.ConvertAll<ICheckableViewModel>(it => new CheckableViewModel()
                {
                    Checked = true,
                    ID = it._id,
                    Name = it.Name,
                    Status = it.Status
                });
            }
        }

        /// <summary>
        /// The unique ID is tried first; the numeric id is used only when no unique ID is given,
        /// and then a null id is read as 0.
        /// </summary>
        private async Task<EditInspectionViewModel> LoadInspection(string? inspectionUniqueId, int? inspectionID, bool useInspectionTypeAsTitle)
        {
            var inspection = inspectionUniqueId != null
                ? await _inspectionService.Repository.FindAsync(i => i.UniqueID == inspectionUniqueId)
                : await _inspectionService.Repository.FindAsync(inspectionID!.GetValueOrDefault());

            return await LoadInspection(inspection, useInspectionTypeAsTitle);
        }

        /// <summary>
        /// The order matters: children are fetched first, then the asset and asset type are set up,
        /// because LoadInspectionTypeDetails uses AssetType when it filters child types. The
        /// previous inspections are cleared before the new view model is created.
        /// </summary>
        private async Task<EditInspectionViewModel> LoadInspection(Inspection inspection, bool useInspectionTypeAsTitle)
        {
            var childInspections = await _inspectionService.ChildAndOtherDirectionInspections(inspection._id);

            await LoadAssetAndAssetTypeFromInspection(inspection);

            await SetCanViewAssetType();

            await LoadInspectionTypeDetails(inspection.InspectionTypeID, childInspections, useInspectionTypeAsTitle);

            ClearInspections();

            // Parented modules hide the contract and inspection type selectors.
            if (Arguments.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule)
            {
                ContractAndInspectionTypeHidden = true;
            }

            var newInspection = await CreateInspectionViewModel(inspection, childInspections, Arguments.AssetUniqueID, Arguments.AssetID);
            // Values held by the group view model win over those stored on the inspection; the
            // inspection's own values are used only when the group's are null.
            newInspection.JobID = JobID ?? inspection.JobID;
            newInspection.JobUniqueId = JobUniqueId ?? inspection.JobUniqueID;
            newInspection.CapitalWorkID = CapitalWorkID ?? inspection.CapitalWorkID;
            await newInspection.SetSurveillanceParentInspection(SurveillanceParentInspectionID ?? inspection.SurveillanceParentInspectionID);
            newInspection.SurveillanceParentInspectionUniqueID = SurveillanceParentInspectionUniqueID ?? inspection.SurveillanceParentInspectionUniqueID;
            newInspection.InspectionType = SelectedInspectionType;
            // The loaded inspection is disabled and its header hidden inside this view model.
            newInspection.InspectionDisabled = true;
            newInspection.HideHeader = true;

            // Only inspections that allow location editing load and highlight their asset on the
            // map. A null AssetID is passed as 0.
            if (newInspection.CanEditLocation)
            {
                //Load Asset and highlight on map
                await newInspection.LoadContractAssetOntoMap(inspection.AssetID!.GetValueOrDefault(), true);
            }

            InspectionName = inspection.Name;

            newInspection.JobAddedToInspection += Inspection_JobAddedToInspection;
            newInspection.ShowOnMap += Inspection_ShowOnMap;
            newInspection.Validated += Inspection_Validated;
            newInspection.QuickInspectionChanged += Inspection_QuickInspectionChanged;
            // Status changes are forwarded with the inspection view model as sender, the buttons
            // are refreshed, and the unsaved-change flag is cleared.
            newInspection.StatusChanged += (s, arg) =>
            {
                StatusChanged?.Invoke(s, arg);
                UpdateButtons();
                _changed = false;
            };
            newInspection.UpdateMapButtonVisibility += NewInspection_UpdateMapButtonVisibility;

            // InspectionsLoaded is raised only after the view model has been added and the buttons
            // refreshed.
            Inspections.Add(newInspection);
            UpdateButtons();
            InspectionsLoaded?.Invoke(this, new EventArgs());
            return newInspection;
        }

        /// <summary>
        /// Raises change notifications for every property the start, stop, complete and status
        /// button bindings read.
        /// </summary>
        private void UpdateButtons()
        {
            RaisePropertyChanged(() => this.StopButtonText);
            RaisePropertyChanged(() => this.StopButtonVisible);
            RaisePropertyChanged(() => this.StartButtonText);
            RaisePropertyChanged(() => this.StartButtonVisible);
            RaisePropertyChanged(() => this.CompleteButtonVisible);
            RaisePropertyChanged(() => this.StatusButtonsVisible);
            RaisePropertyChanged(() => this.StatusAndMapButtonsVisible);
        }

        /// <summary>
        /// Re-raises the inspection's quick-inspection change with this view model as sender.
        /// </summary>
        private void Inspection_QuickInspectionChanged(object sender, QuickInspectionCheckedEventArgs e)
        {
            QuickInspectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Parent inspections are those with no other-direction, parent or quick-inspection parent
        /// link.
        /// </summary>
        private bool InspectionGroupHasDiverseInspectionTypes(List<Inspection> inspections)
        {
            var parentInspections = inspections.Where(i => i.OtherDirectionInspectionID == null && i.ParentInspectionID == null && i.QuickInspectionParentID == null);
            int? previousInspectionTypeID = null;
            List<int>? previousChildInspectionTypes = null;
            foreach (var inspection in parentInspections)
            {
                // The group is diverse as soon as two parents have different inspection types.
                if (previousInspectionTypeID != null && previousInspectionTypeID != inspection.InspectionTypeID)
                    return true;
                previousInspectionTypeID = inspection.InspectionTypeID;

                var childInspectionTypes = inspections.Where(i => i.ParentInspectionID == inspection._id)
                                                          .Select(i => i.InspectionTypeID)
                                                          .ToList();
                // The child type list is taken from the first parent only, so every later parent
                // is checked against that first set.
                if (previousChildInspectionTypes == null)
                    previousChildInspectionTypes = new List<int>(childInspectionTypes);
                // Returns true when some child type of the first parent is missing from this
                // parent's children. E.g. first [7, 8] and later [7] gives true; a later [7, 8, 9]
                // gives false.
                if (!previousChildInspectionTypes.All(childInspectionTypes.Contains))
                    return true;
            }
            return false;
        }
        #endregion

        #region Loading Multiple Inspection Group

        /// <summary>
        /// Maps each inspection to its asset, leaving out inspections whose asset is not found.
        /// </summary>
        private async Task<Dictionary<Inspection, Asset>> LoadAssetsAndSetAssetTypeForGroup(List<Inspection> inspections)
        {
            Dictionary<Inspection, Asset> assets = new Dictionary<Inspection, Asset>();
            foreach (var inspection in inspections)
            {
                var asset = await _assetService.Repository.FindAsync(inspection.AssetID);
                if (asset != null)
                {
                    try
                    {
                        // Dictionary.Add throws when the key is already present; that case is
                        // caught and logged as critical, and the loop goes on.
                        assets.Add(inspection, asset);
                    } catch 
                    {
                        await _logService.AddLog(LogLevel.Critical, nameof(EditInspectionGroupViewModel), $"Problem Adding Inspection To List({inspection._id})");
                    }
                }
            }
            // When no asset type is set yet, it is taken from the asset of the first inspection
            // that has an AssetID, and that asset is looked up again if it is not in the map.
            if (_assetType == null)
            {
                var firstNotNullInspection = inspections.FirstOrDefault(i => i.AssetID != null);
                if (firstNotNullInspection != null)
                {
                    if (!assets.Keys.Contains(firstNotNullInspection))
                    {
                        var asset = await _assetService.Repository.FindAsync(firstNotNullInspection.AssetID);
                        if (asset != null)
                        {
                            assets.Add(firstNotNullInspection, asset);
                        }
                    }
                    if (assets.Keys.Contains(firstNotNullInspection))
                    {
                        if (assets[firstNotNullInspection] != null)
                        {
                            AssetType = await _assetTypeService.Repository.FindAsync(assets[firstNotNullInspection].AssetTypeID);
                            await SetCanViewAssetType();
                        }
                    }
                }
            }
            return assets;

        }

        /// <summary>
        /// Checks create and view rights across the surveillance inspection types of the selected
        /// contract. With no contract, 0 is sent as the contract id.
        /// </summary>
        private async Task<EditInspectionGroupViewModel.SurveillanceInspectionTypes> GetSurveillanceInspectionDetails()
        {
            var contractID = SelectedContract?._id;

            var surveillanceInspectionTypes = await _inspectionTypeService.GetSurveillanceInspectionTypesWithContract(new List<int> { contractID!.GetValueOrDefault() });

            bool createSurveillanceAllowed = false;
            bool viewSurveillanceAllowed = false;

            if (!surveillanceInspectionTypes.IsNullOrEmpty())
            {
                // Types are grouped by id, and each group is checked once with its first entry.
                // The entry's own company is used, or App.CompanyID when it has none.
                var surveillanceGroupedByInspectionTypeID = surveillanceInspectionTypes.GroupBy(it => it._id);
                foreach (var surveillanceGroupIDAndInspectionTypes in surveillanceGroupedByInspectionTypeID)
                {
                    var firstInspectionType = surveillanceGroupIDAndInspectionTypes.FirstOrDefault();

                    // Rights are ORed across types, so one allowing type is enough, e.g. create
                    // from type A and view from type B gives both true.
                    createSurveillanceAllowed = createSurveillanceAllowed | await _permissionsService.IsCompanyAndUserAllowed(
                                                                                          firstInspectionType?.CompanyID ?? App.CompanyID,
                                                                                          contractID, null,
                                                                                          "Device - Create", true,
                                                                                          false, 
                                                                                          "InspectionType",
                                                                                          firstInspectionType._id
                                                                                        );
                    viewSurveillanceAllowed = viewSurveillanceAllowed | await _permissionsService.IsCompanyAndUserAllowed(
                                                                                          firstInspectionType?.CompanyID ?? App.CompanyID,
                                                                                          contractID, null,
                                                                                          "Device - View", true, 
                                                                                          false, 
                                                                                          "InspectionType",
                                                                                          firstInspectionType._id
                                                                                        );
                    // The loop stops early once both rights are granted.
                    if (createSurveillanceAllowed && viewSurveillanceAllowed)
                        break;
                }
            }
            return new EditInspectionGroupViewModel.SurveillanceInspectionTypes()
            {
                InspectionTypes = surveillanceInspectionTypes,
                CreateAllowed = createSurveillanceAllowed,
                ViewAllowed = viewSurveillanceAllowed
            };
        }

        /// <summary>
        /// Runs only while no asset type is set. The asset type comes from the inspection's asset,
        /// and if that asset is missing the asset type stays null.
        /// </summary>
        private async Task LoadAssetAndAssetTypeFromInspection(Inspection inspection)
        {
            if (_assetType == null)
            {
                var asset = await _assetService.Repository.FindAsync(inspection.AssetID);
                if (asset != null)
                {
                    var assetType = await _assetTypeService.Repository.FindAsync(asset.AssetTypeID);
                    AssetType = assetType;
                    await SetCanViewAssetType();
                }
            }
        }

        #endregion


        private void EditInspectionHeaderViewModel_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Only events from a header view model are forwarded, and they are re-raised with this
            // view model as sender.
            if (sender is EditInspectionHeaderViewModel) // Sent from correct header viewmodel
            {
                StatusChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// For each header: refresh the context menu, reload the status of every header other than
        /// the sender, clear the new-inspection flag, and raise InspectionHeaderChanged where a
        /// status changed.
        /// </summary>
        private async void EditInspectionHeaderViewModel_Changed(object sender, EditInspectionHeaderViewModel.InspectionChangedEventArgs e)
        {
            foreach (var header in InspectionHeaders)
            {
                var updateButtons = false;
                header.UpdateContextMenuVisible();
                if (e.Header != header)
                {
                    var originalStatus = header.InspectionStatusForView;
                    await header.LoadCurrentInspectionStatus();
                    // The sender header never reloads here, so updateButtons is always false for
                    // it.
                    updateButtons = originalStatus != header.InspectionStatusForView;
                }

                NewInspection = false;
                header.SetNewInspection(false);

                // Skips unchanged headers. InspectionHeaderChanged is raised for another header
                // whose reloaded status differs, or for the sender when PreviousStatus differs
                // from CurrentStatus.
                if (updateButtons == false && (header != e.Header || e.PreviousStatus == e.CurrentStatus))
                    continue;
                InspectionHeaderChanged?.Invoke(this, new InspectionHeaderChangedEventArgs(header) { InspectionStatus = header.InspectionStatus });
            }

            ShowCompleteAllChanged?.Invoke(this, new EventArgs());

            // Only a completion that finishes the whole route offers timesheets for every header's
            // inspection.
            if (e.CurrentStatus == DatabaseValue.InspectionStatus.Completed && RouteIsComplete)
            {
                if (await PromptToCreateTimesheetsForAllInspections())
                {
                    await NavigateToCompleteAllTimesheet(InspectionHeaders.ToList().ConvertAll(header => header.InspectionWithRouteRoad.Inspection), null, TimesheetTypes);
                }
            }

            // Job changes on the sender header are reported with both its numeric and unique
            // inspection ids.
            if (e.JobsUpdated)
            {
                JobAddedToInspection?.Invoke(this, new InspectionMapViewModel.JobAddedToInspectionEventArgs()
                {
                    InspectionId = e.Header.InspectionWithRouteRoad.Inspection._id,
                    InspectionUniqueId = e.Header.InspectionWithRouteRoad.Inspection.UniqueID
                });
            }
            if (e.JumpToMap)
            {
                JumpToInspectionOnMap(e.Header.InspectionWithRouteRoad.Inspection);
            }
        }

        /// <summary>
        /// Reloads the group's inspections and gives every header the ones that have an
        /// other-direction, parent or quick-inspection parent link, the opposite of the parent rule
        /// used for diverse-type checks.
        /// </summary>
        private async void EditInspectionHeaderViewModel_NonPrimaryInspectionsChanged(object sender, EventArgs e)
        {
            if (InspectionGroup == null)
                return;
            var existingInspections = await GetExistingInspectionsForGroup(InspectionGroup._id, InspectionGroup.UniqueID);

            var nonPrimaryInspectionsInGroup = existingInspections.Where(i => i.OtherDirectionInspectionID != null ||
                                                                              i.ParentInspectionID != null ||
                                                                              i.QuickInspectionParentID != null);

            // Each header's list is cleared and refilled, so stale entries do not remain.
            InspectionHeaders.ToList().ForEach((header) => {
                header.NonPrimaryInspectionsInRoute.Clear();
                header.NonPrimaryInspectionsInRoute.AddRange(nonPrimaryInspectionsInGroup);
            });
        }

        #endregion

    }
}
