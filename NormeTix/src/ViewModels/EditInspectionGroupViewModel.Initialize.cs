/*
 * Loads everything the inspection group editing screen needs, in one async pass. Initialize finds
 * the group in one of three ways: from a temporary in-memory copy, by unique ID, or by numeric ID.
 * If none of these yields a group, it builds a new one with a locally assigned ID and prepares it
 * as a surveillance, form or region-based inspection. For a new group it then picks a contract
 * from the asset's active links, the arguments, or a stored default setting. While fields are
 * filled, _ignoreChangedFlag is held true, and any exception is logged and shown as a standard
 * error alert.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using NormeTix.Extensions;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        public override async Task Initialize()
        {
            await base.Initialize();

            try
            {
                InitializeStarted = true;
                await Task.Delay(200);
                _ignoreChangedFlag = true;

                // An InspectionID means a particular inspection is opened at the very end, so the
                // view is told to show its own loading state.
                if (Arguments.InspectionID != null)
                    TriggerLoadingInView?.Invoke(this, new EventArgs());

                // When the view has taken over the loading display, this dialog is skipped; the
                // same flag also guards HideLoading near the end.
                if (!_loadingTriggeredExternally)
                    _userDialogService.ShowLoading("Loading...");

                // The placeholder title goes into the backing field and is announced by hand. It
                // is cleared after loading unless an asset type name replaced it.
                _title = "Loading...";
                await RaisePropertyChanged(() => InspectionHeaderText);

                await LoadSettings();

                _allowedAssetTypeIds = Arguments.AssetTypeIDs;

                if (Arguments.AssetTypeName != null)
                {
                    _title = $"{Arguments.AssetTypeName} Inspection";
                    await RaisePropertyChanged(() => InspectionHeaderText);
                }

                if (Arguments?.InspectionType != null)
                {
                    SelectedInspectionType = Arguments.InspectionType;
                    // When the caller gave no category, it is taken from the selected type so that
                    // later category checks see it. These are the hiding rule and the form
                    // preparation branch.
                    if (Arguments.InspectionTypeCategory == null)
                        Arguments.InspectionTypeCategory = (InspectionTypeCategory?)SelectedInspectionType?.Category;
                }

                // The temporary path needs all three parts present. It writes the group's _id back
                // into Arguments so that later steps reading Arguments.InspectionGroupID use it.
                if (Arguments.TemporaryInspection != null && !Arguments.TemporaryInspectionTaskGroups.IsNullOrEmpty() &&
                    Arguments.TemporaryInspectionGroup != null)
                {
                    InspectionName = Arguments.TemporaryInspection.Name;
                    CreatedDate = TimeUtility.DateFromUnixTime(Arguments.TemporaryInspection.CreatedDate);
                    InspectionGroup = Arguments.TemporaryInspectionGroup;
                    Arguments.InspectionGroupID = InspectionGroup._id;
                }
                else
                {
                    // A unique ID takes priority over a numeric ID. Either lookup runs only when
                    // no group is already set, and a failed lookup leaves InspectionGroup null,
                    // which sends the code down the new-group branch.
                    if (Arguments.InspectionGroupUniqueId != null)
                    {
                        if (InspectionGroup == null)
                        {
                            var inspectionGroup =
                                await _inspectionGroupRepository.FindAsync(inspectionGroup => inspectionGroup.UniqueID ==
                                                                                              Arguments
                                                                                                  .InspectionGroupUniqueId);
                            InspectionGroup = inspectionGroup;
                        }

                        if (InspectionGroup != null)
                            Arguments.InspectionGroupID = InspectionGroup._id;

                    }
                    else if (Arguments.InspectionGroupID != null && InspectionGroup == null)
                    {
                        var inspectionGroup =
                            await _inspectionGroupRepository.FindAsync(Arguments.InspectionGroupID);
                        InspectionGroup = inspectionGroup;
                    }
                }

                // With no type given, the type is inferred from the inspections already in the
                // group.
                if (SelectedInspectionType == null && InspectionGroup?._id != null)
                {
                    var inspectionsForGroup =
                        await GetExistingInspectionsForGroup(InspectionGroup._id, InspectionGroup.UniqueID);
                    // For a group with mixed types, no type is selected. Only the first
                    // inspection's type ID is kept, as a fallback for a new group's type and as
                    // the flag passed when copying values.
                    if (InspectionGroupHasDiverseInspectionTypes(inspectionsForGroup))
                    {
                        _defaultInspectionTypeID_HACK = inspectionsForGroup[0].InspectionTypeID;
                    }
                    else if (inspectionsForGroup != null)
                    {
                        // This looks for a top-level inspection, one with no other-direction,
                        // parent or quick-inspection parent link. If none exists, the type stays
                        // unselected.
                        var inspection = inspectionsForGroup.FirstOrDefault(i =>
                            i.OtherDirectionInspectionID == null && i.ParentInspectionID == null &&
                            i.QuickInspectionParentID == null);

                        int? inspectionTypeId = inspection?.InspectionTypeID;

                        if (inspectionTypeId != null)
                            SelectedInspectionType = await _inspectionTypeService.Repository.FindAsync((int) inspectionTypeId);
                    }
                }

                // Contract and type pickers are hidden whenever the group belongs to a job,
                // capital work or surveillance parent, or is a parented module.
                ContractAndInspectionTypeHidden = Arguments.JobID != null ||
                                                Arguments.CapitalWorkID != null ||
                                                Arguments.SurveillanceParentInspectionID != null ||
                                                Arguments.InspectionTypeCategory ==
                                                InspectionTypeCategory.ParentedModule;

                // Permissions are set here before visibility and loading depend on them. They are
                // set again after contract and asset state may have changed.
                await SetPermissions();

                if (InspectionGroup != null)
                {
                    await DetermineInspectionTypeVisibility();
                    // Only the first of the allowed asset type IDs is used to load AssetType.
                    if (!Arguments.AssetTypeIDs.IsNullOrEmpty())
                    {
                        var assetTypeID = Arguments.AssetTypeIDs.FirstOrDefault();
                        AssetType = await _assetTypeService.Repository.FindAsync((at) => at._id == assetTypeID);
                    }

                    await PrepareLoadInspectionGroup(Arguments);

                    // Workflow items are refreshed only on the first loaded inspection, using the
                    // selected type's ID, which may be null.
                    if (Inspections.Count > 0)
                        await Inspections[0].UpdateWorkflowItems(SelectedInspectionType?._id);
                }
                else
                {
                    // This also runs when no type is selected, because a null CompanyID differs
                    // from App.CompanyID. It collects the contract IDs whose inter-company
                    // permission for "Device - Create" is not allowed.
                    if (SelectedInspectionType?.CompanyID != App.CompanyID)
                    {
                        List<IInterCompanyPermission> availableContractResults = await  _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, AclItem, "Device - Create");
                        _disallowedContractIds = availableContractResults.Where((branch) => !branch.Allowed).ToList().ConvertAll((branch) => branch.ContractId);
                    }

                    // The type ID falls back first to the value kept from a mixed-type group, then
                    // to 0.
                    InspectionGroup = new InspectionGroup()
                    {
                        InspectionTypeID = SelectedInspectionType?._id ??
                                            _defaultInspectionTypeID_HACK ?? 0,
                        ModifiedUserID = App.UserID,
                        UniqueID = Guid.NewGuid().ToString()
                    };

                    // New-group IDs come from a shared counter. On first use, the repository
                    // assigns an ID and the counter stores that value minus one. For example, if
                    // SetNewId gives 10, the counter holds 9, and the next new group takes 9 and
                    // decrements the counter under _newGroupIDLocker.
                    if (_nextNewInspectionGroupID.ID == 0)
                    {
                        await _inspectionGroupRepository.SetNewId(InspectionGroup, false);
                        _nextNewInspectionGroupID.SetID(InspectionGroup._id - 1);
                    }
                    else
                    {
                        var id = _nextNewInspectionGroupID.ID;
                        _nextNewInspectionGroupID.DecrementID(_newGroupIDLocker);
                        InspectionGroup._id = id;
                    }

                    NewInspection = true;

                    // Any job, capital work or surveillance link, or a pre-created surveillance,
                    // takes the surveillance path ahead of the category checks.
                    if (Arguments.JobID != null ||
                        Arguments.CapitalWorkID != null ||
                        Arguments.SurveillanceParentInspectionID != null ||
                        Arguments.PreCreatedSurveillance)
                    {
                        await PrepareNewSurveillanceInspection(Arguments);
                    }
                    else
                    {
                        if (Arguments.InspectionTypeCategory != null &&
                            (Arguments.InspectionTypeCategory == InspectionTypeCategory.Form ||
                             Arguments.InspectionTypeCategory == InspectionTypeCategory.Container ||
                             Arguments.InspectionTypeCategory == InspectionTypeCategory.ParentedModule))
                        {
                            await PrepareNewFormInspection(
                                Arguments, (InspectionTypeCategory) Arguments.InspectionTypeCategory);
                        }
                        else
                        {
                            // Region population receives true only when the group is not being
                            // copied from another group.
                            await PopulateRegion(Arguments.InspectionGroupIdToCopy == null);
                        }
                    }

                    // When an asset is given, the contract comes from the asset's active contract
                    // links instead of from the default settings.
                    if (Arguments.AssetUniqueID != null)
                    {
                        var asset = await _assetService.Repository.FindAsync((a) =>
                            a.UniqueID == Arguments.AssetUniqueID);
                        if (asset?._id != null)
                        {
                            var assetType = await _assetTypeService.Repository.FindAsync((at) =>
                                at._id == asset.AssetTypeID);
                            AssetType = assetType;
                            await SetCanViewAssetType();
                            List<ContractAsset> contractAssets;
                            // If a contract is already selected, the search is narrowed to links
                            // for that contract.
                            if (SelectedContract != null)
                            {
                                contractAssets = await _contractAssetRepository.WhereAsync((ca) => ca.AssetID ==
                                    asset._id && ca.ContractID == SelectedContract._id && ca.Status == (int)DatabaseValue.Status.Active);
                            }
                            else
                            {
                                contractAssets = await _contractAssetRepository.WhereAsync((ca) => ca.AssetID ==
                                    asset._id && ca.Status == (int)DatabaseValue.Status.Active);
                            }

                            // A contract card is loaded automatically only when exactly one active
                            // link matches. Zero links or several leave the contract for the user
                            // to pick.
                            if (contractAssets.Count == 1)
                            {
                                await LoadContractCardFromContractId(contractAssets[0].ContractID);
                            }
                        }
                    }
                    else
                    {
                        // A default contract applies only while none is selected, and only if the
                        // caller passed one or the "Use Default Contract For Inspections" setting
                        // is on.
                        var loadContractAndRegionsFromSettings = SelectedContract == null
                                                               && (Arguments.ContractID != null
                                                                   || await _dbSettingService.GetBooleanValue("Use Default Contract For Inspections", false));

                        if (loadContractAndRegionsFromSettings && Arguments.InspectionGroupIdToCopy == null)
                        {
                            // A contract ID passed in the arguments wins over the stored "Default
                            // Contract" setting.
                            var defaultContractId = Arguments.ContractID ?? await _dbSettingService.GetIntValue("Default Contract");
                            if (defaultContractId != null)
                            {
                                var defaultContract = await _contractService.WithID((int) defaultContractId);
                                if (defaultContract != null)
                                {
                                    // The contract is applied only if its region is in Regions.
                                    // The region is selected first, and Contracts is searched only
                                    // after RegionSelected has run.
                                    var defaultRegion = Regions.FirstOrDefault((reg) => defaultContract.RegionID == reg._id);
                                    if (defaultRegion != null)
                                    {
                                        await RegionSelected(defaultRegion);

                                        var defaultContractFromList = Contracts.FirstOrDefault((c) => c._id == defaultContractId);
                                        if (defaultContractFromList != null)
                                        {
                                            await ContractSelected(defaultContractFromList, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (_title == "Loading...")
                {
                    _title = null;
                    await RaisePropertyChanged(() => InspectionHeaderText);
                }

                try
                {
                    // This diagnostic log runs only for one specific contract ID. Any failure
                    // while building or sending it is swallowed, so it cannot stop initialization.
                    if (InspectionGroup?.ContractID == 90)
                        await _logService.AddServerAndLocalLog(LogLevel.Debug,
                            "DEBUG",
                            $"Inspections {string.Join(", ", InspectionHeaders?.Select((header) => header.InspectionWithRouteRoad?.Inspection?._id))} with inspection group ids {string.Join(", ", InspectionHeaders?.Select((header) => header.InspectionWithRouteRoad?.Inspection?.InspectionGroupID))} have loaded with InspectionGroupID {InspectionGroup?._id} in EditInspectionGroupViewModel.Initialize",
                            _fullSyncService.LastUsedHost, false);
                }
                catch
                {
                }

                // A group with no date from a temporary inspection gets the current local time.
                if (CreatedDate == null)
                {
                    CreatedDate = DateTime.Now;
                }

                await SetPermissions();
                await LoadTimesheetTypes();

                // Copying passes both IDs of the source group and whether a fallback type ID was
                // kept from a mixed-type group.
                if (Arguments.InspectionGroupIdToCopy != null)
                    await LoadValuesFromExistingInspection(Arguments.InspectionGroupUniqueIdToCopy,
                        (int) Arguments.InspectionGroupIdToCopy, _defaultInspectionTypeID_HACK != null);

                // LoadValuesFromStasis runs after the copy, so its values are applied last.
                LoadValuesFromStasis();

                if (!_loadingTriggeredExternally)
                    _userDialogService.HideLoading();
                // Change handling is turned back on only after all loading steps have filled their
                // fields.
                _ignoreChangedFlag = false;

                // Subscribers are told initialization is complete before any specific inspection
                // is opened.
                InitializeCompleted?.Invoke(this, new EventArgs());

                if (InspectionHeaders.Count > 0 && Arguments.InspectionID != null)
                {
                    // The target inspection is matched by numeric ID, or by unique ID when one is
                    // given. If no header matches, nothing is opened.
                    InspectionHeaders.FirstOrDefault(h => h.InspectionWithRouteRoad.Inspection._id == Arguments.InspectionID || (Arguments.InspectionUniqueId != null && h.InspectionWithRouteRoad.Inspection.UniqueID == Arguments.InspectionUniqueId))?.OpenInspectionCommand
                        .Execute(null);
                }
            }
            catch (Exception ex)
            {
                // On failure the loading dialog is hidden whether or not the view triggered
                // loading, before the error is logged and the alert shown.
                _userDialogService.HideLoading();
                await _logService?.AddLog(LogLevel.Critical, LogName,
                    $"Error opening inspection screen for group {Arguments.InspectionGroupID}", ex);
                ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
            }
        }
    }
}
