/*
 * Prepares the job edit screen once per view model instance. It always refreshes the asset-type
 * setting, then loads permissions and screen settings. From there it either loads an existing job
 * with its hierarchy and workflow, or prepares a new job and may fill in a default region and
 * contract. It then sets up the map and workflow visibility, validates, raises Initialised and
 * sets the _initialised flag. A null parameter, or a job whose asset type cannot be loaded, leaves
 * the flag unset, so the next call runs the whole load again; any exception is logged as critical
 * and shown as the standard error alert.
 */
using static NormeTix.Constants;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Newtonsoft.Json;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>,
        ITasksHandler
    {
        #region Load

        /// <summary>
        /// Loads all the picker values so that when prepared, the selected items are automatically highlighted.
        /// </summary>
        public override async Task Initialize()
        {
            // The base initialization is awaited first so the MvvmCross base work finishes before
            // any of this screen's loading starts.
            await base.Initialize();

            try
            {
                await this._logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), "Initialize", LogKeyList);

                // This read sits before the already-initialised guard, so UseAllAssetTypes is
                // refreshed on every call, including repeat calls that bail out; false is passed
                // as the default value.
                this.UseAllAssetTypes = await this._dbSettingService.GetBooleanValue("Add Jobs From Any Asset Type", false);

                // The flag is set only at the very end of the parameter branch, so a run that
                // returned early or had no parameter is not treated as done.
                if (this._initialised)
                {
                    await this._logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), "Already initialised, bailing", LogKeyList);
                    return;
                }

                await this.LoadUserPermissions(); //Should always be first, as everything else is dependant on correctly setting these up

                this._scanAssetEnabled = await this._dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);

                // Writing the backing field raises no notification by itself, so
                // ScanBarcodeEnabled is raised explicitly for the bound view.
                await this.RaisePropertyChanged(() => this.ScanBarcodeEnabled);
                await this.AssetProximityFilterViewModel.LoadDefaults();

                // Load this job, this will also load our types (needed for the sub pickers, contractors etc.).
                if (this._parameter != null)
                {
                    // Either identifier marks an existing job; when both are null a new job is
                    // prepared instead.
                    if (this._parameter.JobID != null || this._parameter.JobUniqueID != null)
                    {

                        // When only the unique ID is supplied, GetValueOrDefault passes 0 as the
                        // numeric ID, e.g. JobID null with a unique ID set gives LoadJob(0,
                        // uniqueId).
                        await this.LoadJob(this._parameter.JobID.GetValueOrDefault(), this._parameter.JobUniqueID);

                        if (this.SelectedContract != null)
                        {
                            // The hierarchy is limited to the single selected contract, so it is
                            // only built once LoadJob has set that contract.
                            this.AssetHierarchyViewModel.Prepare(new AssetHierarchyViewModelArguments { ContractIDs = new List<int> { this.SelectedContract._id } });
                            await this.AssetHierarchyViewModel.Initialize();
                            await this.RaisePropertyChanged<bool>(() => this.ShowHierarchy);

                            var assets = new List<AssetHierarchyItemAsset>();

                            if (this.SelectedAsset != null)
                            {
                                // With no selected asset the list stays empty, so the hierarchy is
                                // told to select no items.
                                assets = await this._assetHierarchyItemAssetRepository.WhereAsync(ahia => ahia.AssetID == this.SelectedAsset.AssetID);
                            }

                            await this.AssetHierarchyViewModel.SetSelectedAssetHierarchyItems(assets.ConvertAll(ahia => ahia.AssetHierarchyItemID));

                            // Raised a second time because the selected hierarchy items have
                            // changed since the first notification.
                            await this.RaisePropertyChanged<bool>(() => this.ShowHierarchy);
                        }

                        await this.DetermineInterCompanyPermissions();

                        // Workflow view model always requires our job ID, so we need to call after workflow model.
                        if (this.DisplayedJobType != null)
                        {
                            // This guard stops a workflow that is already initialized from being
                            // set up again on a repeat run.
                            if (!this.WorkflowViewModel.Initialized)
                            {
                                await this.InitialiseWorkflowViewModel();
                            }
                        }

                        // Without an asset type the screen cannot be used, so it alerts and
                        // returns before _initialised is set.
                        if (this.AssetType == null)
                        {
                            await this._logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Error opening job screen for job {this.Job?._id}, unable to load asset type.");
                            this.ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                            return;
                        }
                        else
                        {
                            // Job is always changeable
                            await this.RaisePropertyChanged(() => this.MustChangeAssignedUser);
                        }
                    }
                    else
                    {
                        // A new job gets workflow arguments that carry no job identifiers.
                        this.WorkflowViewModel.Prepare(new WorkflowViewModelArguments());

                        await this.PrepareNewJob(this._parameter.JobIDLinkedJob, this._parameter.JobUniqueIDLinkedJob, this._parameter.CopyFromJobUniqueID, this._parameter.AddToInspectionID, this._parameter.AddToInspectionUniqueID, this._parameter.AddToInspectionActionID, this._parameter.AddToInspectionActionUniqueID, this._parameter.AssetUniqueID, this._parameter.AssetID, this._parameter.CopyInspectionCarriageway, this._parameter.InspectionContractRoadIds);
                        // The hierarchy stays disabled until a contract exists, e.g. one carried
                        // over by PrepareNewJob from a linked job or inspection.
                        this.AssetHierarchyViewModel.Disabled = this.SelectedContract == null;
                        await this.RaisePropertyChanged<bool>(() => this.ShowHierarchy);
                        // A default contract is considered only when PrepareNewJob left no
                        // contract selected, and only if the setting enables it.
                        bool defaultContractEnabled = this.SelectedContract == null;

                        if (defaultContractEnabled)
                        {
                            defaultContractEnabled =
                                await this._dbSettingService.GetBooleanValue("Use Default Contract For Jobs", false);
                        }

                        if (defaultContractEnabled)
                        {
                            var defaultContractId =
                                await this._dbSettingService.GetIntValue("Default Contract");

                            if (defaultContractId.HasValue)
                            {
                                var defaultContract = await this._contractService.WithID(defaultContractId.Value);

                                if (defaultContract != null)
                                {
                                    // The default contract's region must be among the loaded
                                    // Regions; if it is not, neither region nor contract is
                                    // chosen.
                                    var regionToUse = this.Regions.FirstOrDefault((region) => region._id == defaultContract.RegionID);

                                    if (regionToUse != null)
                                    {
                                        await this.RegionSelected(regionToUse, false);

                                        // This is checked again after RegionSelected, so a
                                        // contract that selecting the region already set is kept.
                                        if (this.SelectedContract == null)
                                        {
                                            var contractToUse = this.Contracts.FirstOrDefault((contract) => contract._id == defaultContractId);

                                            if (contractToUse != null)
                                            {
                                                await this.ContractSelected(contractToUse, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Used to always show location in inspections, now handled in AssetType.
                        this.UseCurrentLocationDisplayed = this.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.None ? false : true;
                        // Inter-company permissions are worked out only after the default region
                        // and contract have been settled.
                        await this.DetermineInterCompanyPermissions();

                        await this.LoadLinksCardFromJob();

                        // Job is changeable if we don't have a workflow
                        this.ChangeAssignment = true;
                        await this.RaisePropertyChanged(() => this.MustChangeAssignedUser);
                    }

                    //Now we're sure everything's loaded properly.
                    if (this.ShowLocation)
                    {
                        // The map is given the job's contract before it is initialised.
                        this.MapViewModel.ContractID = this.Job.ContractID;
                        await this.InitialiseMapViewModel();
                    }

                    // With no selected asset the company ID falls back to 0, and with no contract
                    // a null contract ID is passed.
                    var hasMapWorkflows = await this._permissionsService.IsCompanyAndUserAllowed(this.SelectedAsset?.AssetCompanyID ?? 0, this.SelectedContract?._id, JobLocationKey, "Device - Edit Workflow", true, false);

                    // Both values are already-computed booleans, so the non-short-circuit & gives
                    // the same result as &&.
                    this.WorkflowVisible = this.WorkflowViewModel.ContractUsesWorkflows & hasMapWorkflows;

                    //Validation and setup
                    this.Validate();
                    await this._logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), "Initialize finished", LogKeyList);

                    if (this.ShowLocation)
                    {
                        await this.MapViewModel?.SetLocationInfoVisible();
                    }
                    // Subscribers receive the event before _initialised is set, so while their
                    // handlers run the flag still reads false.
                    this.Initialised?.Invoke(this, new EventArgs());

                    this._initialised = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here: it is logged with the job ID if one
                // was loaded, and the same standard alert is shown.
                await this._logService?.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Error opening job screen {this.Job?._id}", ex);
                this.ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
            }
        }

        #endregion Load
    }
}
