/*
 * Prepares the edit-inspection screen and copies values from an existing inspection into it.
 * Initialize runs a fixed sequence: collections and timer, asset filter, hierarchy and map,
 * settings, status and asset, child inspections, workflow, map geometry, tasks, comments, and
 * finally jobs and photos for saved inspections. It reads Inspection and the fields that
 * CopyParameterIntoVariables fills from the navigation arguments, so those must be set before it
 * runs. The _initialising and _allowLoadInspectionLinesOnMap flags hold for the whole run and are
 * restored in its finally block. SetValuesFromInspection copies surveillance links, asset
 * location, tasks and quick-inspection selection, and uses the _cancel flags while it assigns
 * properties.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.CouncilRoads;
using NormeTix.Data.DataServices.InspectionGroups;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using static NormeTix.DatabaseValue;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Statements;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Point = NormeTix.Models.Point;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Any exception in the sequence is logged and turned into an alert rather than thrown.
        /// Order matters: LoadAssetAndAssetType runs before the child-inspection step because
        /// CreateInspectionForOtherDirection uses _selectedAsset and the chainage ranges
        /// established there.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                // Map geometry loading stays disabled until the asset and child inspections are
                // known. The finally block re-enables it and clears _initialising even when a step
                // fails.
                _initialising = true;
                _allowLoadInspectionLinesOnMap = false;
                await base.Initialize();

                // Jobs and Photos are created here, before any later step can fill them, so their
                // change handlers are attached from the start.
                SetupCollectionsAndEvents();
                CreateTimer();

                try
                {
                    // Diagnostic only: a group with a negative _id paired with an inspection whose
                    // _id is positive is logged as critical. The surrounding empty catch means a
                    // logging failure never stops initialisation.
                    if (_inspectionGroup?._id < 0)
                    {
                        if (Inspection?._id > 0)
                        {
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG",
                                $"Inspection {Inspection?._id} has loaded InspectionGroup {_inspectionGroup._id}/{_inspectionGroup.UniqueID} in EditInspectionViewModel.Initialize", _fullSyncService.LastUsedHost);
                        }
                    }
                }
                catch
                {
                }


                IsNewInspection = _parameter.NewInspection;

                // A new proximity filter is built on each Initialize, and its defaults are loaded
                // before anything uses it.
                AssetProximityFilterViewModel = new AssetWithContractRoadProximityDropDownFilterViewModel(_assetWithContractRoadService, _dbSettingService, _locationTrackingService, _messenger);
                await AssetProximityFilterViewModel.LoadDefaults();

                // Inspection is dereferenced here without a null check, so it must already be
                // assigned.
                MapViewModel.ContractID = Inspection.ContractID;
                MapViewModel.MapName = "InspectionMiniMap";

                // The hierarchy is limited to the inspection's single contract; a null ContractID
                // becomes 0.
                AssetHierarchyViewModel.Prepare(new AssetHierarchyViewModelArguments()
                {
                    ContractIDs = new List<int>() { Inspection.ContractID.GetValueOrDefault() }
                });

                await AssetHierarchyViewModel.Initialize();
                // The hierarchy can only be edited for a new inspection that has a contract
                // selected.
                AssetHierarchyViewModel.Disabled = SelectedContract == null || !IsNewInspection;


                await RaisePropertyChanged(() => ShowHierarchy);

                // Matches by UniqueID when the inspection has one, otherwise only by _id. A match
                // overwrites the parent source values that CopyParameterIntoVariables took from
                // the parameter.
                CustomModuleParent customModuleParent = await _customModuleParentRepository.FindAsync(cmp =>
                    (Inspection.UniqueID != null && cmp.InspectionUniqueID == Inspection.UniqueID) ||
                    cmp.InspectionID == Inspection._id
                );
                if (customModuleParent != null)
                {
                    ParentSourceTableID = customModuleParent.SourceTableID;
                    ParentSourceTableUniqueID = customModuleParent.SourceTableUniqueID;
                    ParentSourceTableName = customModuleParent.SourceTableName;
                }

                await MapViewModel.Initialize();

                // Custom layers load in the background, so failures there do not reach this
                // method's catch block.
                TaskExtensions.DoNotAwait(MapViewModel.LoadCustomLayers());

                string pointTerm = _termService.GetTerminology(TerminologyKey.Point);
                NoPointSelected = "No " + pointTerm + " selected";

                // add event handlers for each of the warning handlers
                _handlers.ForEach(handler => { handler.AddHandler(); });

                // The list is replaced rather than merged, and only when the parameter supplies
                // one.
                if (_parameter?.JobAssetTypes != null)
                {
                    JobAssetTypes.Clear();
                    JobAssetTypes.AddRange(_parameter.JobAssetTypes);
                }

                // The map is shown on start unless the setting turns it off.
                _showMapOnStart = await _dbSettingService.GetBooleanValue("Show Inspection Map on Start", true);
                _scanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled");

                await LoadStatusAndModifiedUserDetails();
                await LoadAssetAndAssetType();

                // Child inspections load when LoadChildInspections is true or unset. An unsaved
                // (_id 0) both-directions inspection uses the passed-in other-direction inspection
                // or creates one. Any other non-zero _id queries the existing children.
                if (_parameter?.LoadChildInspections ?? true)
                {
                    if (Inspection._id == 0 && Inspection.BothDirections)
                    {
                        if (_parameter.OtherDirectionInspection != null)
                        {
                            // other direction inspection has been passed in
                            ChildInspections = new List<Inspection>()
                            {
                                _parameter.OtherDirectionInspection
                            };
                        }
                        else
                        {
                            // If no inspection comes back, ChildInspections keeps the list set by
                            // CopyParameterIntoVariables.
                            IInspectionService.IInspectionResult otherDirectionResult = await _inspectionService.CreateInspectionForOtherDirection(Inspection, _selectedAsset, ApplicableContractChainageRanges, ApplicableCouncilChainageRanges, AllowedCouncilIds);
                            if (otherDirectionResult?.Inspection != null)
                            {
                                ChildInspections = new List<Inspection>()
                                {
                                    otherDirectionResult?.Inspection
                                };
                            }
                        }
                    }
                    else if (Inspection._id != 0)
                    {
                        ChildInspections = await _inspectionService.ChildAndOtherDirectionInspections(Inspection._id);
                    }
                }

                await UpdateWorkflowItems(InspectionType?._id);

                // Map loading is re-enabled here, now that child inspections exist and before the
                // geometry calls below.
                _allowLoadInspectionLinesOnMap = true;
                if (SelectedAsset != null)
                {
                    // Only new inspections generate quick inspections. Saved ones refresh theirs
                    // later through UpdateQuickInspectionsAndComments.
                    if (_isNewInspection)
                    {
                        // if new inspection, and asset is selected, then generate the quick inspections onto the map
                        await GenerateQuickInspections();
                    }

                    await LoadInspectionGeometryOntoMap(true);
                }

                await RefreshInspection(new InspectionMapViewModel.InspectionWithStatus() { Inspection = Inspection }, true);
                await PopulateTimesheetTypes();
                await LoadTasksAndActionsForInspection(_isNewInspection, _parameter.TemporaryInspectionTaskGroups);
                // The flag is cleared after the assignment so the loaded text starts out as
                // unchanged.
                Comments = Inspection.Comments;
                _commentsChanged = false;

                // Jobs, photos and quick-inspection state are looked up by the saved _id, so a new
                // inspection skips them.
                if (!_isNewInspection)
                {
                    await LoadJobsAndPhotos();
                    await UpdateQuickInspectionsAndComments();
                }

                // Raised only when every step above has succeeded, and before the planned-date
                // alert.
                Initialised?.Invoke(this, new EventArgs());

                // planned dates
                if (Inspection.PlannedDate != null &&
                    TimeUtility.DateFromUnixTime((Inspection.PlannedDateFrom != null) ? Inspection.PlannedDateFrom : Inspection.PlannedDate) is DateTime dateTime &&
                    CurrentInspectionStatus == InspectionStatus.Planned &&
                    dateTime.Date > DateTime.Now.Date)
                {
                    _userDialogService.Alert($"Please note, this inspection is not due to start until {dateTime:d MMM yyyy}. Make sure this is the Inspection you want before starting it.");
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the local log only (AddLog), and the user sees the
                // standard error title and message.
                await _logService.AddLog(LogLevel.Critical, "EditInspectionViewModel",
                    $"Unable to initialise inspection {Inspection?._id}/{Inspection?.UniqueID}", ex);
                AlertRaised?.Invoke(this, new AlertEventArgs(StandardErrorTitle, StandardErrorMessage));
            }
            finally
            {
                _allowLoadInspectionLinesOnMap = true;
                _initialising = false;
            }
        }

        /// <summary>
        /// Reloads the workflow for the given type and then refreshes WorkflowTitle so the view
        /// re-reads the terminology.
        /// </summary>
        public async Task UpdateWorkflowItems(int? inspectionTypeID)
        {
            await LoadWorkflowForInspectionType(inspectionTypeID);
            await base.RaisePropertyChanged(() => WorkflowTitle);
        }

        public string WorkflowTitle => _termService.GetTerminology(TerminologyKey.Workflow);

        /// <summary>
        /// When completing, the default follows the type category. Asset gives InspectionComplete,
        /// Surveillance gives SurveillanceComplete, and Form, Container or ParentedModule give
        /// CustomModuleComplete. A null or other category falls through to InspectionComplete. When
        /// not completing, null is passed.
        /// </summary>
        public async Task SaveWorkflow(bool completing = false)
        {
            WorkflowDefaultFor? workflowFor = null;
            if (completing)
            {
                workflowFor = (DatabaseValue.InspectionTypeCategory?)InspectionType?.Category switch
                {
                    DatabaseValue.InspectionTypeCategory.Asset => WorkflowDefaultFor.InspectionComplete,
                    DatabaseValue.InspectionTypeCategory.Surveillance => WorkflowDefaultFor.SurveillanceComplete,

                    DatabaseValue.InspectionTypeCategory.Form
                    or DatabaseValue.InspectionTypeCategory.Container
                    or DatabaseValue.InspectionTypeCategory.ParentedModule
                        => WorkflowDefaultFor.CustomModuleComplete,

                    _ => WorkflowDefaultFor.InspectionComplete,
                };
            }
            await WorkflowViewModel.SaveChangesWithDefaults(Inspection._id, workflowFor);
        }

        /// <summary>
        /// Inspection, NextNewInspectionID, InspectionType and AssignedUserId use ??=, so values
        /// that are already set are kept; every other field is overwritten. A Container inspection
        /// type forces _closeOnSave to true whatever CloseOnSave says.
        /// </summary>
        private void CopyParameterIntoVariables()
        {
            // A temporary inspection from the parameter takes precedence over the stored one.
            Inspection ??= _parameter?.TemporaryInspection ?? _parameter?.Inspection;
            NextNewInspectionID ??= _parameter?.NextNewInspectionID;
            _closeOnSave = (_parameter?.CloseOnSave ?? false) || (_parameter?.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container);
            CanEditPhotos = _parameter?.CanEditPhotos ?? false;
            AllReferenceItems = _parameter?.AllReferenceItems;
            SelectedContract = _parameter?.Contract;
            ContractID = SelectedContract?._id;
            AssetType = _parameter?.AssetType;

            // The temporary group is preferred over the stored group, as with the inspection
            // above.
            _inspectionGroup = _parameter?.TemporaryInspectionGroup ?? _parameter?.InspectionGroup;

            // ChildInspections is never null after this, even without a parameter.
            ChildInspections = _parameter?.ChildInspections ?? new List<Inspection>();

            _routeContractRoadId = _parameter?.RouteContractRoadId;
            _assetUniqueID = _parameter?.AssetUniqueId;
            _assetID = _parameter?.AssetId;

            JobUniqueId = _parameter?.JobUniqueId;
            CanEditInspection = _parameter?.CanEditInspection ?? false;
            CanCreateTimesheets = _parameter?.EnableTimesheets ?? false;
            AllowAddJobs = _parameter?.AllowAddJobs ?? false;
            // Route-road mode is inferred from the group carrying an InspectionRouteID.
            IsRouteRoad = _parameter?.InspectionGroup?.InspectionRouteID != null;
            InspectionDisabled = _parameter?.InspectionDisabled ?? false;
            CanViewAssetDetails = _parameter?.CanViewAssetDetails ?? false;
            InspectionType ??= _parameter?.InspectionType;

            ParentSourceTableName = _parameter?.ParentSourceTableName;
            ParentSourceTableUniqueID = _parameter?.ParentSourceTableUniqueID;
            ParentSourceTableID = _parameter?.ParentSourceTableID;

            IndependentInspectionTypes = _parameter?.IndependentInspectionTypes;

            AssignedUserId ??= _parameter.AssignedUserId;
        }

        /// <summary>
        /// Jobs and Photos get new instances, while QuickInspections and TaskGroups keep their
        /// existing ones and only gain handlers. Each handler raises the properties derived from
        /// that collection so counts, labels and visibility stay current.
        /// </summary>
        private void SetupCollectionsAndEvents()
        {
            Jobs = new MvxObservableCollection<Job>();
            Jobs.CollectionChanged += (sender, e) =>
            {
                base.RaisePropertyChanged(() => ViewJobLabelText);
                base.RaisePropertyChanged(() => JobCount);
            };

            Photos = new MvxObservableCollection<Photo>();
            Photos.CollectionChanged += (sender, e) =>
            {
                base.RaisePropertyChanged(() => ViewPhotoLabelText);
                base.RaisePropertyChanged(() => HasPhotos);
            };

            QuickInspections.CollectionChanged += (sender, e) =>
            {
                base.RaisePropertyChanged(() => QuickInspectionsVisible);
                base.RaisePropertyChanged(() => SelectAllQuickInspectionsVisible);
            };

            TaskGroups.CollectionChanged += (sender, e) =>
            {
                base.RaisePropertyChanged(() => TasksVisible);
            };
        }

        /// <summary>
        /// The asset type is looked up from the loaded asset only when none was supplied. For
        /// linear types Direction comes from Inspection.Carriageway, and the enum's default value
        /// is used when that is null.
        /// </summary>
        private async Task LoadAssetAndAssetType()
        {
            await LoadAssetDetails();
            AssetType ??= SelectedAsset == null ? null : await _assetTypeService.Repository.FindAsync(SelectedAsset.AssetTypeID);

            if (AssetType?.SpatialType == (int)AssetTypeSpatialType.Linear)
            {
                Direction = ((DatabaseValue.Carriageway?)Inspection?.Carriageway).GetValueOrDefault();
            }

            string pointTerm = _termService.GetTerminology(TerminologyKey.Point);
            NoPointSelected = "No " + pointTerm + " selected";

            string distancePastTerm = _termService.GetTerminology(TerminologyKey.DistancePast);
            string distancePastUnit = _termService.GetTerminology(TerminologyKey.DistancePastUnit);
            // For example, the terms "Distance" and " m " produce "Distance (m)", because only the
            // unit is trimmed.
            DistancePastTitle = distancePastTerm + " (" + distancePastUnit.Trim() + ")";

            if (SelectedAsset != null)
            {
                // Only new inspections work out chainage ranges and fill start and end points and
                // carriageways; saved ones keep their stored location. An asset of any kind sets
                // _triggerCameraUpdate.
                if (_isNewInspection)
                {
                    await EstablishApplicableChainageRanges();

                    if (IsAssetTypeLinear)
                    {
                        await PopulateStartPoint(true);
                        await PopulateEndPoint(true);
                        await PopulateRoadCarriageways(Inspection.RoadID);
                    }
                }

                _triggerCameraUpdate = true;
            }
        }

        /// <summary>
        /// Sets the current status, its start and latest dates, and the modified user's display
        /// name from the live, non-cancelled status rows for this inspection.
        /// </summary>
        private async Task LoadStatusAndModifiedUserDetails()
        {
            // show the first inspection status of type 1 (this might need to change but currently we only show one line but need to know when we started)
            // get the most recent status of any type, except if it has been deleted
            var statuses = await _inspectionStatusRepository.WhereAsync(iss => (iss.InspectionID == Inspection._id && iss.InspectionStatus != (int)InspectionStatus.Cancelled && iss.Status == (int)Status.Active));
            // The start time is the earliest Started status by Modified. Cancelled and non-live rows
            // are already filtered out, so a reset inspection shows its restart rather than the
            // first start.
            var startStatus = statuses.Where(iss => iss.InspectionStatus == (int)InspectionStatus.Started).OrderBy(iss => iss.Modified).FirstOrDefault();
            // Ties on StatusDate are broken by the later Modified, then the higher _id. For
            // example, two rows with equal StatusDate and Modified 100 and 200 give the row with
            // 200.
            var latestStatus = statuses.OrderByDescending(iss => iss.StatusDate).ThenByDescending(iss => iss.Modified).ThenByDescending(iss => iss._id).FirstOrDefault();
            // With no status rows, latestStatus is null and the current status becomes null.
            CurrentInspectionStatus = (InspectionStatus?)latestStatus?.InspectionStatus;

            StartedStatusDate = TimeUtility.LocalDateFromUTCUnixTime(startStatus?.StatusDate);
            LatestStatusDate = TimeUtility.LocalDateFromUTCUnixTime(latestStatus?.StatusDate);

            // With no status rows, a ModifiedUserID of 0 on the inspection falls back to
            // CreatedUserID.
            var modifiedUserID = latestStatus?.ModifiedUserID ?? (Inspection.ModifiedUserID > 0 ? Inspection.ModifiedUserID : Inspection.CreatedUserID); // most recent user (won't have one for 'not-started' so just use users. sometimes the ModifiedUserID for the Inspection isn't set for some reason
            var modUser = await _systemUserRepository.FindAsync(modifiedUserID);
            // A user id with no matching row on the device leaves the name blank.
            ModifiedUserName = modUser?.Firstname + " " + modUser?.Lastname;
        }

        /// <summary>
        /// Photos are cleared and refilled with the active photos linked to this inspection's _id,
        /// which fires the Photos change handlers.
        /// </summary>
        private async Task LoadJobsAndPhotos()
        {
            await LoadJobs();

            Photos.Clear();
            var photos = await _photoService.Repository.WhereAsync(photo => photo.SourceTableName == TableNames.Inspection && photo.SourceTableID == Inspection._id && photo.Status == (int)Status.Active);
            Photos.AddRange(photos.ToList());
        }

        /// <summary>
        /// The finally block resets the entire-road and chainage cancel flags even if a step
        /// throws, so later user edits are not suppressed. Form and Container categories hide the
        /// modified and start/end time fields.
        /// </summary>
        public async Task SetValuesFromInspection(Inspection inspectionToCopy, InspectionType inspectionType, List<Inspection> childInspections)
        {
            try
            {
                InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)inspectionType?.Category;
                if (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
                {
                    ModifiedVisible = false;
                    StartEndTimeVisible = false;
                }

                SetSurveillanceValuesFromInspection(inspectionToCopy);
                await SetSurveillanceParentInspection(inspectionToCopy.SurveillanceParentInspectionID);
                await SetAssetValuesFromInspection(inspectionToCopy);
                await NewInspection(inspectionToCopy);
                SetQuickInspectionsFromInspection(childInspections);
            }
            finally
            {
                _cancelEntireRoadChangedProcessing = false;
                _cancelUpdateLocationFromChainage = false;
            }
        }

        /// <summary>
        /// Job and capital-work links are written both to the view model properties and directly
        /// onto Inspection.
        /// </summary>
        private void SetSurveillanceValuesFromInspection(Inspection inspectionToCopy)
        {
            JobID = inspectionToCopy.JobID;
            JobUniqueId = inspectionToCopy.JobUniqueID;
            CapitalWorkID = inspectionToCopy.CapitalWorkID;
            SurveillanceParentInspectionUniqueID = inspectionToCopy.SurveillanceParentInspectionUniqueID;

            Inspection.JobID = inspectionToCopy.JobID;
            Inspection.JobUniqueID = inspectionToCopy.JobUniqueID;
            Inspection.CapitalWorkID = inspectionToCopy.CapitalWorkID;
        }

        /// <summary>
        /// Nothing is copied unless the source inspection has an asset. Each flag-bracketed
        /// assignment sets the value without running the processing that flag cancels.
        /// </summary>
        private async Task SetAssetValuesFromInspection(Inspection inspectionToCopy)
        {
            if (inspectionToCopy.AssetID != null)
            {
                await EstablishApplicableChainageRanges();

                if (inspectionToCopy.Carriageway != null)
                {
                    int carriageway = (int)inspectionToCopy.Carriageway;
                    Direction = (DatabaseValue.Carriageway?)carriageway;
                }

                _cancelBothDirectionsChangedProcessing = true;
                BothDirections = inspectionToCopy.BothDirections;
                _cancelBothDirectionsChangedProcessing = false;

                _cancelEntireRoadChangedProcessing = true;
                EntireRoad = inspectionToCopy.EntireRoad;
                _cancelEntireRoadChangedProcessing = false;

                // Points are copied only for a partial road with both point ids present, and each
                // point is resolved by unique id or id. A missing end point hides the end
                // location.
                if (!inspectionToCopy.EntireRoad)
                {
                    if (inspectionToCopy.StartPointID != null)
                    {
                        int startPointId = (int)inspectionToCopy.StartPointID;
                        if (inspectionToCopy.EndPointID != null)
                        {
                            int endPointId = (int)inspectionToCopy.EndPointID;

                            _cancelUpdateLocationFromChainage = true;

                            Point startPoint = await _pointService.Repository.FindByUniqueIdOrId<Point>(inspectionToCopy.StartPointUniqueID, startPointId);
                            Point endPoint = await _pointService.Repository.FindByUniqueIdOrId<Point>(inspectionToCopy.EndPointUniqueID, endPointId);
                            await StartPointSelected(startPoint);
                            if (endPoint != null)
                            {
                                await EndPointSelected(endPoint);
                                ShowEndLocation = true;
                            }
                            else
                            {
                                ShowEndLocation = false;
                            }

                            // Chainage is assigned after both points are selected, and the
                            // distance-past values are derived from it, with null treated as 0.
                            ChainageFrom = inspectionToCopy.ChainageFrom;
                            ChainageTo = inspectionToCopy.ChainageTo;
                            SetStartDistancePastFromChainageFrom(ChainageFrom ?? 0);
                            SetEndDistancePastFromChainageTo(ChainageTo ?? 0);

                            _cancelUpdateLocationFromChainage = false;
                        }
                    }
                }

                // After the location is copied, the other-direction inspection is created or
                // removed, geometry is drawn without the flag Initialize passes, and quick
                // inspections are regenerated.
                await CreateOrRemoveOtherDirectionInspection();
                await LoadInspectionGeometryOntoMap(false);
                await GenerateQuickInspections();
            }
        }

        /// <summary>
        /// The inspection is looked up by unique id or id and passed to NewInspection.
        /// </summary>
        public async Task SetTaskValuesFromInspection(int inspectionIdToCopy, string inspectionToCopyUniqueId)
        {
            Inspection inspectionToCopy = await _inspectionService.Repository.FindByUniqueIdOrId<Inspection>(inspectionToCopyUniqueId, inspectionIdToCopy);
            await NewInspection(inspectionToCopy);
        }

        /// <summary>
        /// Walks the task tree depth-first and fills each task from the first action with a
        /// matching TaskID; any later duplicates are ignored. A failure on one task is logged and
        /// the loop continues, and a null list does nothing.
        /// </summary>
        private async Task SetTaskValuesInListOfTasks(List<TaskViewModel> tasks, List<InspectionAction> actions, List<InspectionActionReferenceItem> allSelectedMultiReferenceItems)
        {
            if (tasks != null)
            {
                foreach (TaskViewModel task in tasks)
                {
                    try
                    {
                        InspectionAction action = actions.FirstOrDefault(a => a.TaskID == task.TaskID);
                        if (action != null)
                        {
                            await TaskViewModel.PopulateTaskValueFromAction(action, task, allSelectedMultiReferenceItems);
                        }

                        if (!task.ChildTasks.IsNullOrEmpty())
                        {
                            await SetTaskValuesInListOfTasks(task.ChildTasks, actions, allSelectedMultiReferenceItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "EditInspectionViewModel", $"Unable to copy inspection action for task {task.TaskID} to inspection {Inspection?.UniqueID}", ex, _fullSyncService.LastUsedHost);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a quick inspection as selected when any child inspection shares its AssetID. It
        /// never deselects, so earlier selections remain.
        /// </summary>
        private void SetQuickInspectionsFromInspection(List<Inspection> childInspections)
        {
            QuickInspections.ToList().ForEach(qi =>
            {
                if (childInspections.Any(i => i.AssetID == qi.AssetID))
                {
                    qi.Selected = true;
                }
            });
        }

        /// <summary>
        /// A null status gives InspectionScheduled. A status the switch does not list keeps the
        /// NormeTixGreen default. For example, Recommenced gives InspectionInProgress and Cancelled
        /// gives InspectionPaused.
        /// </summary>
        private Color GetStatusColour(InspectionStatus? inspectionStatus)
        {
            Color statusColour = Colour.NormeTixGreen; // default
            if (inspectionStatus != null)
            {
                statusColour = inspectionStatus switch
                {
                    InspectionStatus.Planned => Colour.InspectionScheduled,
                    InspectionStatus.Started or InspectionStatus.Recommenced => Colour.InspectionInProgress,
                    InspectionStatus.Paused or InspectionStatus.Cancelled => Colour.InspectionPaused,
                    InspectionStatus.Completed => Colour.InspectionComplete,
                    _ => statusColour,
                };
            }
            else
            {
                statusColour = Colour.InspectionScheduled;
            }

            return statusColour;
        }
    }
}
