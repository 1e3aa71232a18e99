using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Windows.Input;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using NormeTix.Extensions;
using System;
using Acr.UserDialogs;
using System.Linq;
using NormeTix.Models;
using System.Threading;
using static NormeTix.Constants;
using MvvmCross.Plugin.Messenger;
using NormeTix.Data.DataServices.Settings;
using System.IO.Abstractions;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.Repository;
using NormeTix.Services;
using NormeTix.Data;
using Plugin.Media.Abstractions;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using NormeTix.Data.DataServices.Permissions;
using System.Runtime.CompilerServices;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Applies a start distance past as a new ChainageFrom, or puts the distance past back to
        /// its value before the edit when tagged asset validation fails. Only the newest call may
        /// act: each call cancels the one before it.
        /// </summary>
        private async Task SetChainageFromOrRevertDistancePast(int? newDistancePast, bool updateLocationFromChainage, bool createAutomaticJobAssets, bool resetBoundsForLinearJob)
        {
            // Create a unique cancellation token to stop potential race conditions
            _chainageFromChangedToken?.Cancel();
            var cancellationToken = new CancellationTokenSource();
            _chainageFromChangedToken = cancellationToken;

            // Chainage is the start point's offset for the selected carriageway plus the distance
            // past, with null taken as 0. For example, a Forward offset of 1200 plus a distance
            // past of 35 gives 1235. With no start point the chainage is null.
            int? chainageFrom = SelectedStartPoint != null 
                ? (SelectedCarriageway == DatabaseValue.Carriageway.Reverse 
                    ? SelectedStartPoint.Reverse 
                    : SelectedStartPoint.Forward) + (newDistancePast ?? 0)
                : (int?)null;

            // Nothing changes, so the debounce delay and validation are skipped. The before-change
            // value is not cleared on this path.
            if (ChainageFrom == chainageFrom)
            {
                return;
            }

            // Give the user time for all key strokes
            if (_delayBeforeSettingChainage)
            {
                // This is a debounce. A later keystroke cancels this token during the wait, and
                // only the last call goes on.
                await Task.Delay(1500);
            }

            // Do not proceed if another change request has been made after this one
            if (cancellationToken.IsCancellationRequested)
            {
                // A newer edit has taken over, and it owns the chainage and the before-change
                // value from here.
                return;
            }

            // Store whether distance past was locked
            var distancePastWasLocked = DistancePastLocked;
            // The finally block always clears the before-change value and restores the lock, even
            // when the call returns early because it was cancelled after validation.
            try
            {
                // Lock distance past to prevent current chainage being overwritten (during tagged asset validation and reset below)
                DistancePastLocked = true;
            
                // Validate tagged asset chainages
                if (!updateLocationFromChainage || await ValidateExcessiveTaggedAssets(SelectedCarriageway, chainageFrom, ChainageTo, BothDirections))
                {
                    // The check runs a second time because validation can await a dialog, and a
                    // newer edit may have started in the meantime.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                
                    ChainageFrom = chainageFrom;
                    
                    // Refresh job's polygon points and map bounds
                    if (updateLocationFromChainage)
                    {
                        // The distance past from before the edit is passed in so the map reload
                        // can work out how far the start marker moved.
                        await ReloadPointsAndMapAfterChainageChange(MapMarkerType.LineStart, _startDistancePastBeforeChange, newDistancePast, createAutomaticJobAssets, resetBoundsForLinearJob);
                    }
                }
                else
                {
                    // Revert distance past
                    SetProperty(ref _startDistancePast, _startDistancePastBeforeChange);
                    // SetProperty on the backing field avoids the setter, so the revert does not
                    // start another chainage update.
                    await RaisePropertyChanged(() => StartDistancePast);
                    await RaisePropertyChanged(() => StartDistancePastString);
                    await RaisePropertyChanged(() => DistancePastPoint);
                }
            }
            finally
            {
                // Reset before change values
                _startDistancePastBeforeChange = null;

                // Reset locked
                DistancePastLocked = distancePastWasLocked;
            }
        }

        /// <summary>
        /// The end distance past setter records the value from before the edit, then starts the
        /// matching ChainageTo update without awaiting it.
        /// </summary>
        public int? EndDistancePast
        {
            get => _endDistancePast;
            set
            {
                // Keep only the last stored _endDistancePastBeforeChange before a set chainage is called so it is not overridden
                if (_endDistancePastBeforeChange == null)
                {
                    // Only the first value in a run of fast edits is kept, so a revert goes back
                    // to the value from before the burst and not to one of the keystrokes in it.
                    _endDistancePastBeforeChange = _endDistancePast;
                }
                SetProperty(ref _endDistancePast, value);
                RaisePropertyChanged(() => DistancePastPoint);
                RaisePropertyChanged(() => EndDistancePastString);

                Validate();

                // The call runs without being awaited, so the setter returns at once. The async
                // method settles the chainage later, or reverts the value.
                TaskExtensions.DoNotAwait(SetChainageToOrRevertDistancePast(value, !_cancelUpdateLocationFromChainage, _distancePastTriggersCreateAutomaticJobAssets, _resetBoundsForLinearJob));
            }
        }

        /// <summary>
        /// This is the end point version of SetChainageFromOrRevertDistancePast. It has its own
        /// token, so start and end edits do not cancel each other.
        /// </summary>
        private async Task SetChainageToOrRevertDistancePast(int? newDistancePast, bool updateLocationFromChainage, bool createAutomaticJobAssets, bool resetBoundsForLinearJob)
        {
            // Create a unique cancellation token to stop potential race conditions
            _chainageToChangedToken?.Cancel();
            var cancellationToken = new CancellationTokenSource();
            _chainageToChangedToken = cancellationToken;

            // ChainageTo is worked out the same way, from the end point's offset for the selected
            // carriageway plus the distance past.
            int? chainageTo = SelectedEndPoint != null
                ? (SelectedCarriageway == DatabaseValue.Carriageway.Reverse
                    ? SelectedEndPoint.Reverse
                    : SelectedEndPoint.Forward) + (newDistancePast ?? 0)
                : (int?)null;

            if (ChainageTo == chainageTo)
            {
                return;
            }

            // Give the user time for all key strokes
            if (_delayBeforeSettingChainage)
            {
                await Task.Delay(1500);
            }

            // Do not proceed if another change request has been made after this one
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Store whether distance past was locked
            var distancePastWasLocked = DistancePastLocked;
            try
            {
                // Lock distance past to prevent current chainage being overwritten (during tagged asset validation and reset below)
                DistancePastLocked = true;
            
                // Validate tagged asset chainages
                if (!updateLocationFromChainage || await ValidateExcessiveTaggedAssets(SelectedCarriageway, ChainageFrom, chainageTo, BothDirections))
	            {
                    // A newer end edit may have started while the validation dialog was awaited.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                
                    ChainageTo = chainageTo;

                    // Refresh job's polygon points and map bounds
                    if (updateLocationFromChainage)
                    {
                        // The value from before the edit lets the map reload work out how far the
                        // end marker moved.
                        await ReloadPointsAndMapAfterChainageChange(MapMarkerType.LineEnd, _endDistancePastBeforeChange, newDistancePast, createAutomaticJobAssets, resetBoundsForLinearJob);
                    }
                }
                else
                {
                    // Revert distance past
                    SetProperty(ref _endDistancePast, _endDistancePastBeforeChange);
                    await RaisePropertyChanged(() => EndDistancePast);
                    await RaisePropertyChanged(() => EndDistancePastString);
                    await RaisePropertyChanged(() => DistancePastPoint);
                }
            }
            finally
            {
                // Reset before change values
                _endDistancePastBeforeChange = null;

                // Reset locked
                DistancePastLocked = distancePastWasLocked;
            }
        }

        public List<RoadCarriageway> RoadCarriageways
        {
            get => _roadCarriageways;
            set
            {
                SetProperty(ref _roadCarriageways, value);
                RaisePropertyChanged(() => BothDirectionsVisible);
            }
        }

        /// <summary>
        /// A null road clears the list instead of querying, so BothDirectionsVisible always has a
        /// list to test.
        /// </summary>
        private async Task PopulateRoadCarriageways(int? roadID)
        {
            if (roadID == null)
            {
                RoadCarriageways = new List<RoadCarriageway>();
                return;
            }
            
            RoadCarriageways = await _roadCarriagewayRepository.WhereAsync(rc => rc.RoadID == roadID && rc.Status == (int)DatabaseValue.Status.Active);
            await RaisePropertyChanged(() => BothDirectionsVisible);
        }

        /// <summary>
        /// Both directions is offered only when a dual-carriageway section on the selected
        /// carriageway overlaps the job's range. The overlap test is strict, so a section that only
        /// touches the job at one end does not count. A null ChainageFrom makes the comparison
        /// false.
        /// </summary>
        public bool BothDirectionsVisible => NewJobOrLocationEditable 
                                             && ChainageTo != null 
                                             && _roadCarriageways.Any(rc => 
                                                 rc.Carriageway == (int?) SelectedCarriageway
                                                 && rc.DualCarriageway
                                                 && rc.StartTDI < ChainageTo
                                                 && ChainageFrom < rc.EndTDI)
                                             && CarriagewayDisplayed;

        public ICommand BothDirectionsToggleCommand => new MvxAsyncCommand(async () => { await BothDirectionsToggle(); });

        /// <summary>
        /// Validation runs against the proposed value before it is committed. When validation is
        /// skipped, the toggle always applies.
        /// </summary>
        private async Task BothDirectionsToggle(bool validateExcessiveTags = true)
        {
            // Old value for reverting the change if invalid
            var oldValue = _bothDirections;

            // Toggle BothDirections
            var newValue = !BothDirections;
            // Validate chainage excessive assets
            if (!validateExcessiveTags || await ValidateExcessiveTaggedAssets(SelectedCarriageway, ChainageFrom, ChainageTo, newValue))
            // Successfull validation, set new value
            {
                BothDirections = newValue;

                using (_userDialogService.LoadingWithCatch("Updating Location"))
                {
                    // The automatic assets and map lines depend on BothDirections, so they are
                    // rebuilt only after the new value is set.
                    await CreateAutomaticJobAssets(SelectedAsset.AssetID);
                    await LoadAssetLocationsOntoMap(false);
                    await LoadJobLinesOnMap(false);
                }
            }
            else
            // Revert to the old value
            {
                // Setting the new value first and then the old one makes the bound toggle see a
                // real change, so the UI springs back even though the stored value ends up where
                // it began.
                BothDirections = newValue;
                BothDirections = oldValue;
            }
        }

        public bool BothDirections
        {
            get => _bothDirections;
            set
            {
                SetProperty(ref _bothDirections, value);
                // The value is copied onto the job so it is saved with it.
                Job.BothDirections = value;
            }
        }

        public string DistancePastTitle
        {
            get => _distancePastTitle;
            set => SetProperty(ref _distancePastTitle, value);
        }

        public bool DistancePastDisplayed => AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && !_jobLocationNotNearLinearAsset;

        /// <summary>
        /// While this is locked, both distance past inputs are disabled. The chainage methods use
        /// it to stop the user editing during validation.
        /// </summary>
        public bool DistancePastLocked {
            get => _distancePastLocked;
            set
            {
                SetProperty(ref _distancePastLocked, value);
                RaisePropertyChanged(() => StartDistancePastEnabled);
                RaisePropertyChanged(() => EndDistancePastEnabled);
            }
        }

        public bool StartDistancePastEnabled => !_distancePastLocked && SelectedStartPoint != null;

        public bool EndDistancePastEnabled => !_distancePastLocked && SelectedEndPoint != null;

        public event EventHandler AssetTypeSet;

        public bool AssetDetailsVisible => SelectedAsset != null && _canViewAssetType;

        public string AssetDetailsButtonText => "OPEN DETAILS IN ASSET REGISTER";

        public string NoPointSelected
        {
            get
            {
                var point = _termService.GetTerminology(TerminologyKey.Point);
                return $"No {point} selected";
            }
        }

        /// <summary>
        /// Once the view right has been granted it stays granted. Later calls return early and do
        /// not query again.
        /// </summary>
        private async Task DetermineCanViewAssetType()
        {
            var assetTypeId = AssetType?._id;
            if (assetTypeId == null || _canViewAssetType)
            {
                return;
            }
            
            // Get allowed asset type ids
            var contractAssetType = await _contractAssetTypeRepository.FindAsync(cat => cat.AssetTypeID == assetTypeId && cat.Status == (int)DatabaseValue.Status.Active);

            // Viewing needs an active contract link to the asset type and the company and user
            // "Device - View" permission on that asset type. A null company id is passed as 0.
            _canViewAssetType = _canViewAssetType || (contractAssetType != null && await _permissionsService.IsCompanyAndUserAllowed(AssetType.CompanyID ?? 0, null, null, "Device - View", true, false, "AssetType", AssetType._id));
        }

        /// <summary>
        /// Works out the job's asset type from the allowed asset type ids and the top-level company
        /// on the selected contract. When there is no match, AssetType becomes null and the name
        /// comes from the group or the marker key.
        /// </summary>
        public async Task DetermineAssetType()
        {
            AssetType assetType = null;

            // Get all company contracts for the selected contract
            List<CompanyContract> companyContracts = null;
            // With no allowed ids there are no company contracts, so no asset type can be chosen.
            if (!_allowedAssetTypeIds.IsNullOrEmpty())
            {
                if (SelectedContract != null)
                {
                    // Return the top level company
                    companyContracts = await _companyContractService.Repository.WhereAsync(companyContract => companyContract.Status == (int)DatabaseValue.Status.Active && companyContract.ContractID == SelectedContract._id && companyContract.ParentCompanyID == null);
                }
                else
                {
                    companyContracts = null;
                }
            }

            // Get possible asset types
            List<AssetType> possibleAssetTypes = null;
            if (!companyContracts.IsNullOrEmpty())
            {
                // Only the first top-level company is used. More than one is logged as critical
                // but does not stop the lookup.
                var companyId = companyContracts[0].CompanyID;

                if (companyContracts.Count > 1)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"More than one top level company contract returned for contract {SelectedContract._id}");
                }

                if (SelectedAssetTypeGroup == null)
                {
                    // Get list of asset types with the role id list
                    possibleAssetTypes = await _assetTypeService.Repository.WhereAsync(at => _allowedAssetTypeIds.Contains(at._id) && (at.CompanyID == null || companyId == at.CompanyID));
                }
                else
                {
                    // Get list of asset types with the role id list
                    possibleAssetTypes = SelectedAssetTypeGroup.AssetTypes.Where(at => at.CompanyID == null || at.CompanyID == companyId).ToList();
                }
            }

            // Check if there is more than one possible asset type
            if (!possibleAssetTypes.IsNullOrEmpty())
            {
                // If there is more than one asset type, log a critical
                if (possibleAssetTypes.Count > 1)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"More than one possible asset types found for company {companyContracts[0].CompanyID}, asset types {string.Join(", ", _allowedAssetTypeIds.ToArray())}");
                }
                // When there are several candidates, the first one wins after a critical log.
                assetType = possibleAssetTypes[0];
                AssetTypeName = assetType.Name ?? MapAssetMarkerKey;
            }
            else
            {
                AssetTypeName = SelectedAssetTypeGroup?.AssetTypeName ?? MapAssetMarkerKey;
            }

            // The change is recorded before the assignment so that parent asset options are reset
            // only when the type really changed.
            var assetTypeChanged = AssetType != assetType;
            AssetType = assetType;

            // The steps below depend on the AssetType that has just been set, so the order
            // matters.
            await DetermineCanViewAssetType();

            // Set possible inherited spatial type
            await SetInheritedSpatialType();

            // Set the timesheet types
            await PopulateTimesheetTypes();

            // Set possible inherited spatial type and parent asset possibilities
            await PopulateParentAssetType(assetTypeChanged);
        }

        public ICommand AssetTypeSelectedCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(async assetType => await AssetTypeSelected(assetType));

        public AssetType AssetType
        {
            get => _assetType;
            set
            {
                SetProperty(ref _assetType, value);
                RaisePropertyChanged(() => CouncilDisplayed);
                RaisePropertyChanged(() => CarriagewayDisplayed);
                RaisePropertyChanged(() => PointDisplayed);
                RaisePropertyChanged(() => DistancePastDisplayed);
                RaisePropertyChanged(() => ShowLocation);
                RaisePropertyChanged(() => EntireLengthTitle);
                AssetTypeSet?.Invoke(this, EventArgs.Empty);
            }
        }

        public string AssetTypeName
        {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        public AssetTypeGroupedByName[] AssetTypeArray => AssetTypes.ToArray();
        public List<AssetTypeGroupedByName> AssetTypes
        {
            get => _assetTypes;
            set
            {
                SetProperty(ref _assetTypes, value);
                RaisePropertyChanged(() => AssetTypeArray);
                RaisePropertyChanged(() => ShowAssetTypeOptions);
            }
        }

        public AssetTypeGroupedByName SelectedAssetTypeGroup
        {
            get => _selectedAssetTypeGroup;
            set
            {
                SetProperty(ref _selectedAssetTypeGroup, value);
                RaisePropertyChanged(() => SelectedAssetTypeName);
                RaisePropertyChanged(() => ShowLocation);
            }
        }

        public string SelectedAssetTypeName => _selectedAssetTypeGroup?.AssetTypeName ?? "";

        public bool ShowAssetTypeOptions => !_useAllAssetTypes && !AssetTypes.IsNullOrEmpty();

        private async Task PopulateConfirmFields()
        {
            using (var loading = _userDialogService.LoadingWithCatch("Loading..."))
            {
                // Store original assigned values when the UI was launched
                _originalAssignedUserId ??= Job.AssignedUserID;
                // The "??=" keeps the values from the first time the form opened across repeated
                // confirm popups, so they can be put back later.
                _originalAssignedDate ??= Job.AssignedDate;

                // Job workflow status messages
                // Ignore the await as it can be processed simultaneously with other tasks
                // JobActivity may have been posted/got from the server
                SetConfirmActivityDescription();

                // Assigned user combo
                // This depends upon SelectedContract?._id and DisplayedJobType?._id
                // so must not be done on construction of the popup
                await PopulateAssignedUser();
                // This runs after PopulateAssignedUser because the selection is looked up in
                // CompaniesAndUsers.
                await SetSelectedUser();

                // Update user fields
                await RaisePropertyChanged(() => CanEditScheduling);
                ConfirmResponseTimeDescriptionDisplayed = ConfirmMode == SaveMode.Incomplete &&
                                                          Job.DueDate.HasValue;
                ConfirmResponseTimeDisplayed = Job.DueDate.HasValue;

                SetConfirmResponseTime();
            }
        }

        /// <summary>
        /// Picks the assignee for the confirm step. When the assignment is not being changed, the
        /// job goes back to its original assignee and date, unless an intervention or priority
        /// change set the date.
        /// </summary>
        private async Task SetSelectedUser()
        {
            if (!ChangeAssignment)
            {
                Job.AssignedUserID = _originalAssignedUserId ?? Job.AssignedUserID;
                
                if (!_assignedDateSetDueToInterventionChange && !_assignedDateSetDueToPriorityChange)
                {
                    Job.AssignedDate = _originalAssignedDate ?? Job.AssignedDate;
                }

                await SetSelectedUserFromJobAssignedUser();
                return;
            }

            using (var loading = _userDialogService.Loading("Determining assignment..."))
            {
                var previouslyAssigned = SelectedAssignedCompanyOrUser;

                // Only set the user
                if (NewJob)
                {
                    if (ConfirmMode == SaveMode.Complete)
                    {
                        await SetSelectedUserToCurrentUser();
                    }
                    else
                    {
                        await SetSelectedUserFromLastAssigned();
                    }
                }

                // For an existing job, or a new job that still has no assigned user
                if (SelectedAssignedCompanyOrUser == null || !NewJob)
                {
                    // Check the setting for the contract to see if it should default
                    // to the council or the contractor
                    if (Job.AssignedUserID == 0 || _interventionChanged)
                    {
                        await SetSelectedUserBySettingsOrDefault();
                    }
                    else
                    {
                        // Use whomever is assigned this job in the database
                        await SetSelectedUserFromJobAssignedUser();
                        CurrentlyAssigned = SelectedAssignedCompanyOrUser?.SystemUser != null
                            ? $"{SelectedAssignedCompanyOrUser.SystemUser.Firstname} {SelectedAssignedCompanyOrUser.SystemUser.Lastname}"
                            : SelectedAssignedCompanyOrUser?.Company != null
                                ? SelectedAssignedCompanyOrUser.Company.Name
                                : "Unknown";
                    }
                }

                // The flag is set only when this method changed the selection and assigning is
                // allowed.
                AssignedUserAutomaticallySet = previouslyAssigned != SelectedAssignedCompanyOrUser && AssignUserAllowed;
            }
        }

        /// <summary>
        /// The saved value takes the form "C_&lt;id&gt;" for a company or "U_&lt;id&gt;" for a
        /// user. A value with no underscore would make splitArray[1] go out of range.
        /// </summary>
        private async Task SetSelectedUserFromLastAssigned()
        {
            // If remember assigned is ticked in the settings and this job hasn't been saved before
            if (await _dbSettingService.GetBooleanValue("Remember Job Assigned User"))
            {
                // Load a value from the settings table
                var savedValue = await _dbSettingService.GetIdValue("Saved Job Assigned User or Company", SelectedContract?._id ?? 0);
                if (!string.IsNullOrEmpty(savedValue))
                {
                    var splitArray = savedValue.Split('_');
                    if (splitArray[0] == "C" && int.TryParse(splitArray[1], out var loadedId))
                    {
                        await SetSelectedUserByCompanyId(loadedId);
                    }
                    else if (splitArray[0] == "U" && int.TryParse(splitArray[1], out loadedId))
                    {
                        await SetSelectedUserByUserId(loadedId);
                    }
                }
            }
        }

        private async Task SetSelectedUserFromJobAssignedUser()
        {
            // Find the assigned user in the list that's been loaded and set the combobox to them
            SelectedAssignedCompanyOrUser = CompaniesAndUsers.FirstOrDefault(companyOrUser =>
                companyOrUser.SystemUser?._id == Job.AssignedUserID);
            // If the user no matches
            if (SelectedAssignedCompanyOrUser == null)
            {
                // Go back to the database and get that assigned user with a wider net for who can be assigned
                var assignedUser = await _systemUserRepository.FindAsync(Job.AssignedUserID);
                if (assignedUser != null)
                {
                    // A user who is not in the list falls back to the list entry for that user's
                    // company.
                    SelectedAssignedCompanyOrUser =
                        CompaniesAndUsers.FirstOrDefault(companyOrUser =>
                            companyOrUser.Company?._id == assignedUser.CompanyID);
                }
            }
        }

        private async Task SetSelectedUserBySettingsOrDefault()
        {
            // Set selected user using contract user setting
            await SetSelectedUserUsingContractSetting();
            // If still selected user is null or couldn't find any contract administrator user 
            if (SelectedAssignedCompanyOrUser == null)
            {
                // Set it as this user (_many cases we're at the job as part of our job, we just forgot to set it as us)
                await SetSelectedUserToCurrentUser();
            }
        }

        /// <summary>
        /// With no job type, no administrator lookup is possible, and the selection is left
        /// unchanged.
        /// </summary>
        private async Task SetSelectedUserByCompanyId(int companyId)
        {
            if (DisplayedJobType == null)
            {
                return;
            }
            
            using (var loading = _userDialogService.Loading($"Finding {_termService.GetTerminology(TerminologyKey.Contract)} Administrator..."))
            {
                var contractAdministratorResult = await _companyOrSystemUserService.GetContractAdministrator(
                    companyId, 
                    SelectedContract?._id ?? 0, 
                    DisplayedJobType._id,
                    CompaniesAndUsers);

                var companyOrSystemUser = contractAdministratorResult?.CompanyOrSystemUser;

                // If could not find a contact administrator user, then use the first available user
                companyOrSystemUser ??= CompaniesAndUsers.FirstOrDefault(cu =>
                    cu.SystemUser?._id == App.UserID);

                SelectedAssignedCompanyOrUser = companyOrSystemUser;
                // The job id is taken from the administrator result and is kept separate from the
                // displayed entry. When neither is found, the current user is used.
                Job.AssignedUserID = contractAdministratorResult?.ContractAdministratorSystemUserId ?? App.UserID;
            }
        }

        private async Task SetSelectedUserByUserId(int userId)
        {
            SelectedAssignedCompanyOrUser = CompaniesAndUsers.FirstOrDefault(cu => cu.SystemUser?._id == userId);
            if (SelectedAssignedCompanyOrUser == null)
            {
                var systemUser = await _systemUserRepository.FindAsync(userId);

                if (systemUser != null)
                {
                    // A user who is not in the list is resolved through that user's company
                    // administrator.
                    await SetSelectedUserByCompanyId(systemUser.CompanyID);
                }
            }
            else
            {
                Job.AssignedUserID = userId;
            }
        }
    }
}
