/*
 * Applies a newly chosen contract to the inspection group being edited. It records the choice,
 * resets or reloads inspection-type, permission, asset-type and route data, and may create a first
 * inspection. When the contract really differs, it raises ContractChanged and reloads each
 * inspection's tasks, reference values and asset hierarchies, then job asset types and timesheet
 * types. Any exception is logged and shown as an alert rather than rethrown.
 */
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        public async Task ContractSelected(NormeTix.Models.Contract contract, bool autoSelectAndCreateInspection = true)
        {
            try
            {
                // The loading dialog is disposed when the using block ends, including when an
                // exception leaves it for the catch below.
                using (_userDialogService.Loading("Loading details..."))
                {
                    _crashReportingService.RecordAction(string.Format("{0} - {1} - {2}", "EditInspectionGroupViewModel", "ContractSelected", contract), "EditInspectionGroupViewModel");

                    // True only for a first selection from no contract. Example: null to contract
                    // A gives true, so A's inspections keep their assets; A to B gives false, so
                    // the loop below clears SelectedAsset.
                    bool contractSelectedChanged = this.SelectedContract == null && contract != null;

                    // Choosing the same contract again leaves this false, which skips the
                    // permission, route-clearing and reload steps further down.
                    bool contractDifferent = this.SelectedContract != contract;

                    // Once set, _changed stays true; a later reselection of the same contract
                    // cannot reset it.
                    this._changed = this._changed || contractDifferent;

                    // The flag is true only while SelectedContract is being assigned.
                    _cancelContractChangedEvent = true;
                    this.SelectedContract = contract;
                    _cancelContractChangedEvent = false;

                    // Clearing the contract also clears the inspection type and child types.
                    // Because SelectedInspectionType is then null, the next two blocks are skipped
                    // and SelectedContract._id is never read while the contract is null.
                    if (contract == null) {
                        this.SelectedInspectionType = null;
                        _childInspectionTypes.Clear();
                    }

                    if (this.SelectedInspectionType != null)
                    {
                        await PopulateChildInspectionTypes(this.SelectedInspectionType._id, this.SelectedContract._id, this.AssetType?._id, true);
                    }
                    
                    if (contractDifferent && this.SelectedInspectionType != null)
                    {
                        await SetPermissions();
                    }
                    
                    // Asset type detection and new asset inspection setup run only for groups not
                    // tied to a job, capital work or surveillance parent inspection.
                    if (this.Arguments.JobID == null && this.Arguments.CapitalWorkID == null && this.Arguments.SurveillanceParentInspectionID == null)
                    {
                        await DetermineAssetType();

                        // A missing type or category 0 is handled as the asset inspection path.
                        if (this.SelectedInspectionType == null || this.SelectedInspectionType.Category == 0)
                        {
                            await PrepareNewAssetInspection(autoSelectAndCreateInspection);
                        }
                    }

                    // Existing inspections are cleared only when the contract changed and a route
                    // with an id above zero was selected.
                    if(contractDifferent) {
                        if((this.SelectedRoute?._id ?? 0) > 0)
                            this.ClearInspections();
                    }

                    if (this.SelectedInspectionType == null || this.SelectedInspectionType.Category == null || this.SelectedInspectionType.Category == 0)
                    {
                        await PopulateRoute(true);
                    }

                    // Any non-empty route list gets a "No Route" entry inserted at index 0, and
                    // that entry becomes the selected route.
                    if(this.Routes.Count > 0)
                    {
                        var noRouteRoad = new Models.InspectionRoute() {
                            Name = "No Route",
                        };
                        this.Routes.Insert(0, noRouteRoad);
                        this.SelectedRoute = noRouteRoad;
                    }

                    await RaisePropertyChanged(() => RouteDisabled);
                    await RaisePropertyChanged(() => RouteNames);
                    await RaisePropertyChanged(() => ShowRoute);
                    
                    // A first inspection is created only if none exist, a type is chosen and
                    // auto-creation was requested. The asset type must also be known, unless the
                    // type is a Form or Container, which need no asset.
                    if (this.Inspections.Count == 0 && this.SelectedInspectionType != null && autoSelectAndCreateInspection && (this.AssetType != null || this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Form || this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Container))
                    {
                        var inspection = await CreateNewInspectionViewModel();

                        if (this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Form || this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Container)
                            SetInspectionViewModelAsForm(inspection, (NormeTix.DatabaseValue.InspectionTypeCategory)this.SelectedInspectionType.Category);

                        this.Inspections.Add(inspection);

                        this.UpdateButtons();
                    }
                    
                    // Form and Container inspections are made visible whether or not they were
                    // just created.
                    if (this.SelectedInspectionType != null && (this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Form || this.SelectedInspectionType.Category == (int)DatabaseValue.InspectionTypeCategory.Container))
                    {
                        this.Inspections.ToList().ForEach(inspection => {
                            inspection.Visible = true;
                        });
                    }

                    // Only the first inspection has its workflow items refreshed, using the
                    // current type id or null.
                    if (this.Inspections.Count > 0)
                        await this.Inspections[0].UpdateWorkflowItems(this.SelectedInspectionType?._id);

                    // Need to refresh the questions
                    if (contractDifferent)
                    {
                        // Listeners are notified before the per-inspection reloads start.
                        this.ContractChanged?.Invoke(this, new System.EventArgs());
                        
                        foreach (var inspectionVm in this.Inspections)
                        {
                            // If the inspection group is changed but contract is same, we
                            // need to update the form structure as questions are not reloaded
                            // due to it existing in the group
                            if (inspectionVm.Inspection != null)
                            {
                                inspectionVm.Inspection.Name = this.InspectionName;
                            }

                            // Assets are kept after a first selection and cleared when one
                            // contract is replaced by another.
                            if (!contractSelectedChanged)
                            {
                                inspectionVm.SelectedAsset = null;
                                inspectionVm.ContractChanged = true;
                            }

                            // Each step is awaited in turn for each inspection, so one inspection
                            // is fully reloaded before the next starts.
                            await inspectionVm.StartInspectionReload();
                            await inspectionVm.LoadTasksAndActionsForInspection(true);
                            await inspectionVm.ApplyContractReferenceValues(0);
                            await inspectionVm.LoadAssetHierarchiesForContract(this.SelectedContract?._id);
                        }

                        await this.ReloadJobAssetTypes();

                        await this.LoadTimesheetTypes();
                    }
                }
            }
            catch (Exception ex)
            {
                // An ArgumentOutOfRangeException nested two levels inside the caught exception
                // gets its own log text and an alert asking the user to recreate the inspection.
                // Every other error gets the standard message.
                if (ex.InnerException?.InnerException != null && ex.InnerException.InnerException is ArgumentOutOfRangeException exception)
                {
                    await this._logService?.AddLog(LogLevel.Critical, LogName, string.Format("Argument out of range error when contract selected for group {0}", this.InspectionGroup._id), ex);
                    ShowAlert(StandardErrorTitle, "Unfortunately we could not load that information, if you were changing an incorrect selection, please try to create the inspection again.", true);
                }
                else
                {
                    await this._logService?.AddLog(LogLevel.Critical, LogName, string.Format("Error when contract selected for group {0}", this.InspectionGroup._id), ex);
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                }
            }
        }
    }
}
