/*
 * Sets up the inspection tab's child view models and wires their events into this one. Initialize
 * builds the group editor, the map, the container content list, the documents and the timesheet
 * view models on a fresh load. When reloading from stasis, it instead waits for the children that
 * already exist. Every event subscription is first recorded as a Handler in _handlers. They are
 * then attached as a batch under _handlersAddedLocker, either at the end of Initialize or later in
 * ViewCreated, and the shared _handlersAdded flag stops a second attach. After that, the group
 * editor's InitializeCompleted and StatusChanged events drive the map, the tracking state, the
 * container list and the timesheets.
 */
using NormeTix;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.ViewLogic;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// The order here matters. The add and remove lambdas in each Handler read the child
        /// properties only when they are invoked, so a child must exist before the batch attach
        /// near the end. On a reload, the group handlers registered in the first branch are not
        /// recorded again. Only the handlers added after that if/else are recorded on every call.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            _updateLocation = await _dbSettingService.GetBooleanValue("Update Location from Inspection", true);

            // MvvmCross messenger subscriptions are weak by default, so the returned tokens are
            // kept in fields to keep these callbacks alive.
            _syncListener = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            _notificationListener = _messenger.Subscribe<NotificationMessage>(OnNotificationMessage);
            UnreadAlerts = await _pushNotificationService.AreThereUnreadNotifications();

            await SetupCoPilot();

            if (!_reloadingFromStasis)
            {
                // New child view models are only created on a fresh load. After stasis, the
                // instances from the earlier load are reused.
                EditInspectionGroupViewModel = Mvx.IoCProvider.IoCConstruct<EditInspectionGroupViewModel>();
            }

            if (!_reloadingFromStasis)
            {
                // Re-runs TitleChanged whenever the group editor's InspectionHeaderText changes.
                // The listener is held in _titleListener.
                _titleListener = new MvxPropertyChangedListener(EditInspectionGroupViewModel)
                                 .Listen(() => EditInspectionGroupViewModel.InspectionHeaderText, TitleChanged);

                // Prepare is called before the close and group-created callbacks are assigned.
                EditInspectionGroupViewModel?.Prepare(GetEditInspectionGroupViewArguments());
                EditInspectionGroupViewModel.CloseRequested = ClearAndCloseInspection;
                EditInspectionGroupViewModel.InspectionGroupCreated = EditInspectionGroupViewModel_InspectionGroupCreated;

                // Each Handler pairs a target method with lambdas that attach and detach it.
                // Nothing is subscribed until AddHandler runs in the locked block below.
                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_ContractChanged,
                                  handler => EditInspectionGroupViewModel.ContractChanged += handler,
                                  handler => EditInspectionGroupViewModel.ContractChanged -= handler));

                _handlers.Add(new Handler<EventHandler<EditInspectionGroupViewModel.InspectionChangedEventArgs>>(
                                  EditInspectionGroupViewModel_InspectionChanged,
                                  handler => EditInspectionGroupViewModel.InspectionChanged += handler,
                                  handler => EditInspectionGroupViewModel.InspectionChanged -= handler));

                _handlers.Add(new Handler<EventHandler<EditInspectionGroupViewModel.InspectionHeaderChangedEventArgs>>(
                                  EditInspectionGroupViewModel_InspectionHeaderChanged,
                                  handler => EditInspectionGroupViewModel.InspectionHeaderChanged += handler,
                                  handler => EditInspectionGroupViewModel.InspectionHeaderChanged -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_InspectionTypeChanged,
                                  handler => EditInspectionGroupViewModel.InspectionTypeChanged += handler,
                                  handler => EditInspectionGroupViewModel.InspectionTypeChanged -= handler));

                // Attaching reads whichever Inspections collection the group editor holds at that
                // moment. The same applies to InspectionHeaders below.
                _handlers.Add(new Handler<System.Collections.Specialized.NotifyCollectionChangedEventHandler>(
                                  EditInspectionGroupViewModel_InspectionsChanged,
                                  handler => EditInspectionGroupViewModel.Inspections.CollectionChanged += handler,
                                  handler => EditInspectionGroupViewModel.Inspections.CollectionChanged -= handler));

                _handlers.Add(new Handler<System.Collections.Specialized.NotifyCollectionChangedEventHandler>(
                                  EditInspectionGroupViewModel_InspectionHeadersChanged,
                                  handler => EditInspectionGroupViewModel.InspectionHeaders.CollectionChanged += handler,
                                  handler => EditInspectionGroupViewModel.InspectionHeaders.CollectionChanged -= handler));

                _handlers.Add(new Handler<EventHandler<RouteChangedEventArgs>>(
                                  EditInspectionGroupViewModel_RouteChanged,
                                  handler => EditInspectionGroupViewModel.RouteChanged += handler,
                                  handler => EditInspectionGroupViewModel.RouteChanged -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_TimesheetTypesChanged,
                                  handler => EditInspectionGroupViewModel.TimesheetTypesChanged += handler,
                                  handler => EditInspectionGroupViewModel.TimesheetTypesChanged -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_ShowCompleteAllChanged,
                                  handler => EditInspectionGroupViewModel.ShowCompleteAllChanged += handler,
                                  handler => EditInspectionGroupViewModel.ShowCompleteAllChanged -= handler));

                _handlers.Add(new Handler<EventHandler<EditInspectionGroupViewModel.ShowInspectionOnMapEventArgs>>(
                                  EditInspectionGroupViewModel_ShowInspectionOnMap,
                                  handler => EditInspectionGroupViewModel.ShowInspectionOnMap += handler,
                                  handler => EditInspectionGroupViewModel.ShowInspectionOnMap -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_InspectionsLoaded,
                                  handler => EditInspectionGroupViewModel.InspectionsLoaded += handler,
                                  handler => EditInspectionGroupViewModel.InspectionsLoaded -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  EditInspectionGroupViewModel_CanEditChanged,
                                  handler => EditInspectionGroupViewModel.CanEditChanged += handler,
                                  handler => EditInspectionGroupViewModel.CanEditChanged -= handler));
            }
            else
            {
                // On a reload, the group editor comes from the earlier load. This waits for it,
                // with a limit of 5 passed to WaitUntilTrue, and then refreshes the title from it.
                await FuncExtensions.WaitUntilTrue(() => EditInspectionGroupViewModel != null, 5);

                TitleChanged();
            }

            // These three handlers are recorded on both fresh loads and reloads.
            _handlers.Add(new Handler<EventHandler>(
                              EditInspectionGroupViewModel_InitializeCompleted,
                              handler => EditInspectionGroupViewModel.InitializeCompleted += handler,
                              handler => EditInspectionGroupViewModel.InitializeCompleted -= handler));

            _handlers.Add(new Handler<EventHandler<StatusChangedEventArgs>>(
                              EditInspectionGroupViewModel_StatusChanged,
                              handler => EditInspectionGroupViewModel.StatusChanged += handler,
                              handler => EditInspectionGroupViewModel.StatusChanged -= handler));

            _handlers.Add(new Handler<EventHandler<QuickInspectionCheckedEventArgs>>(
                              EditInspectionGroupViewModel_QuickInspectionChanged,
                              handler => EditInspectionGroupViewModel.QuickInspectionChanged += handler,
                              handler => EditInspectionGroupViewModel.QuickInspectionChanged -= handler));

            // Only container inspections get a content list. A null InspectionID becomes 0 through
            // GetValueOrDefault.
            if (_parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
            {
                ContainerContentListViewModel = Mvx.IoCProvider.IoCConstruct<ContainerContentListViewModel>();

                ContainerContentListViewModel.Prepare(new ContainerContentListViewModelArguments
                {
                    ContainerInspectionID = _parameter.InspectionID.GetValueOrDefault(),
                    ContainerInspectionType = _parameter.InspectionType,
                    TemporaryContainerItemSourceTableID = _parameter.ContainerItemSourceTableID,
                    TemporaryContainerItemSourceTableUniqueID = _parameter.ContainerItemSourceTableUniqueID,
                    TemporaryContainerItemSourceTableName = _parameter.ContainerItemSourceTableName,
                    TemporaryContainerItemType = _parameter.ContainerItemType
                });

               // Content loading is routed to the map. This is reached only for Container, which
               // the map block below also covers, so the map exists here.
               ContainerContentListViewModel.LoadContentsOnMap = LoadContainerContentsOntoMap;  
            }

            // Asset and Container inspections both get a map. Any other category leaves
            // InspectionMapViewModel unset, and the code below uses ?. on it.
            if (_parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset
                || _parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
            {
                if (!_reloadingFromStasis)
                {
                    InspectionMapViewModel = Mvx.IoCProvider.IoCConstruct<InspectionMapViewModel>();
                    InspectionMapViewModel.Prepare(new InspectionMapViewArguments
                    {
                        AssetTypeIds = _parameter.AssetTypeIDs
                    });

                    // The map does not keep the device awake itself. This view model calls
                    // KeepScreenOn at the end of Initialize instead.
                    InspectionMapViewModel.AllowKeepAwake = false;
                }
                else
                {
                    await FuncExtensions.WaitUntilTrue(() => InspectionMapViewModel != null, 2);
                }

                // JobAddedToInspection is subscribed on both the group editor and the map, each
                // with its own target method.
                _handlers.Add(new Handler<EventHandler<InspectionMapViewModel.JobAddedToInspectionEventArgs>>(
                                  EditInspectionGroupViewModel_JobAddedToInspection,
                                  handler => EditInspectionGroupViewModel.JobAddedToInspection += handler,
                                  handler => EditInspectionGroupViewModel.JobAddedToInspection -= handler));

                _handlers.Add(new Handler<EventHandler<InspectionMapViewModel.OpenInspectionEventArgs>>(
                                  InspectionMapViewModel_OpenInspection,
                                  handler => InspectionMapViewModel.OpenInspection += handler,
                                  handler => InspectionMapViewModel.OpenInspection -= handler));

                _handlers.Add(new Handler<EventHandler<InspectionMapViewModel.JobAddedToInspectionEventArgs>>(
                                  InspectionMapViewModel_JobAddedToInspection,
                                  handler => InspectionMapViewModel.JobAddedToInspection += handler,
                                  handler => InspectionMapViewModel.JobAddedToInspection -= handler));

                _handlers.Add(new Handler<EventHandler>(
                                  InspectionMapViewModel_ReloadContainerContents,
                                  handler => InspectionMapViewModel.ReloadContainerContents += handler,
                                  handler => InspectionMapViewModel.ReloadContainerContents -= handler));

                // Asset inspections get false here, and Container inspections get true.
                InspectionMapViewModel.IsContainer = _parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
            }

            // The document list cannot add documents directly (CanAdd is false), and it starts
            // with no sections. Documents passed to PostAddDocument are appended to
            // _unlinkedDocuments. On a reload, the existing list is refilled through
            // ReloadDocuments.
            if (!_reloadingFromStasis)
            {
                DocumentListViewModel = new DocumentListViewModel();
                DocumentListViewModel.Prepare(new DocumentListViewModelArguments
                {
                    CanAdd = false,
                    DocumentSections = new List<DocumentListViewModelArgumentsSection>(),
                    PostAddDocument = (document) =>
                    {
                        return Task.Run(() => _unlinkedDocuments.Add(document));
                    }
                });
            }
            else
            {
                await FuncExtensions.WaitUntilTrue(() => DocumentListViewModel != null, 2);

                await ReloadDocuments();
            }

            if (!_reloadingFromStasis)
            {
                // Two separate TimesheetListViewModel instances are created: one for timesheets
                // and one for planned resources.
                TimesheetListViewModel = new TimesheetListViewModel();
                PlannedResourcesViewModel = new TimesheetListViewModel();
            }

            // The lock and the flag make sure the recorded handlers are attached at most once
            // between Initialize and ViewCreated, whichever runs first. _initialized tells
            // ViewCreated that _handlers is fully filled.
            lock (_handlersAddedLocker)
            {
                if (!_handlersAdded)
                {
                    _handlers.ForEach(handler => handler.AddHandler());
                }

                _handlersAdded = true;

                _initialized = true;
            }

            await UpdateTabs(_parameter?.ContractID, true);

            TitleChanged();

            // This is cleared only after every reload branch above has been taken, so later calls
            // behave as a fresh load.
            _reloadingFromStasis = false;

            // The saved tracking setting is read here for the InitializeCompleted handler, which
            // uses it to decide whether to turn tracking on.
            _savedTrackingSetting = await _dbSettingService.GetBooleanValue("TrackingInspections", true);
            await LoadCopilotButtonLocation();

            await RaisePropertyChanged(() => ShowTabs);
            await RaisePropertyChanged(() => TrackingButtonEnabled);

            // The tab view always opens on the first tab.
            SelectedTabIndex = 0;

            _hardwareService.KeepScreenOn(_screenOnToken);
        }

        private async Task LoadContainerContentsOntoMap(List<IContainerContentViewModel> contents)
        {
            await InspectionMapViewModel.LoadContainerContentsOntoMap(contents);
        }
        /// <summary>
        /// The Flic and quick-job messages are handled only while the view is visible.
        /// ViewDisappearing removes both subscriptions. Flic messages go to OnFlicMessage with
        /// false as the second argument.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _flicMessageSubscription = _messenger.Subscribe<FlicMessage>(async (message) => await OnFlicMessage(message, false));
            _quickJobMessageSubscription = _messenger.Subscribe<QuickJobMessage>(OnQuickJobMessage);
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _messenger.Unsubscribe<FlicMessage>(_flicMessageSubscription);
            _messenger.Unsubscribe<QuickJobMessage>(_quickJobMessageSubscription);
        }

        /// <summary>
        /// Reads the saved virtual button position as "x,y". For example, "120,300" gives X=120 and
        /// Y=300. Any value that does not split into exactly two parts leaves both fields as they
        /// were. int.TryParse writes 0 on failure, so "12,abc" gives X=12 and Y=0. Nothing happens
        /// when co-pilot is not allowed or there is no camera overlay.
        /// </summary>
        private async Task LoadCopilotButtonLocation()
        {
            if (!_allowCoPilot || CameraOverlayViewModel == null) return;

            var initialButtonLocation = _settingsService.CoPilotVirtualButtonLocation;

            if (initialButtonLocation != null)
            {
                string[] locationStringParts = null;
                if (initialButtonLocation != null)
                {
                    locationStringParts = initialButtonLocation.Split(',');
                }
                locationStringParts = locationStringParts ?? new[] { "40", "80" };

                if (locationStringParts.Length == 2)
                {
                    int.TryParse(locationStringParts[0], out _coPilotButtonX);
                    int.TryParse(locationStringParts[1], out _coPilotButtonY);
                    await RaisePropertyChanged(() => CoPilotButtonX);
                }
            }
        }

        /// <summary>
        /// Rebuilding the map is started without waiting for it, so the event handler returns at
        /// once.
        /// </summary>
        private void EditInspectionGroupViewModel_QuickInspectionChanged(object sender, QuickInspectionCheckedEventArgs e)
        {
            PopulateMapAndCreateOtherDirectionInspections(disableLocationLoadingOverlay: e.DisableLocationLoadingOverlay).DoNotAwait();
        }

        /// <summary>
        /// This runs once the group editor has loaded. The initialised flag is set before
        /// TrackingButtonEnabled is raised.
        /// </summary>
        private void EditInspectionGroupViewModel_InitializeCompleted(object sender, EventArgs e)
        {
            _inspectionGroupViewModelInitialised = true;

            RaisePropertyChanged(() => TrackingButtonEnabled);

            // Tracking is switched on automatically only for an existing group (one given by
            // unique ID or numeric ID). It also needs the button enabled, co-pilot or auto-pilot
            // allowed, and the saved setting true. If any of these is false, TrackingEnabled is
            // set to false. A new group leaves TrackingEnabled untouched.
            if (!string.IsNullOrWhiteSpace(_parameter.InspectionGroupUniqueId) || _parameter.InspectionGroupID.HasValue)
            {
                TrackingEnabled = TrackingButtonEnabled && (_allowCoPilot || _allowAutoPilot) && _savedTrackingSetting;
            }

            PopulateMapAndCreateOtherDirectionInspections(false).DoNotAwait();

            // The first inspection in the group supplies the container list's ID and unique ID.
            // The list's EnsureCreated is bound to that inspection's ConfirmSaveNewIfNecessary.
            var inspection = this.EditInspectionGroupViewModel?.Inspections?.FirstOrDefault();
            if(inspection != null)
            {
                if(this.ContainerContentListViewModel != null)
                {
                    this.ContainerContentListViewModel.EnsureCreated = inspection.ConfirmSaveNewIfNecessary;
                    this.ContainerContentListViewModel.ContainerInspectionID = inspection.Inspection._id;
                    this.ContainerContentListViewModel.ContainerInspectionUniqueID = inspection.Inspection.UniqueID;
                }

                _newlyCreated = this.EditInspectionGroupViewModel?.NewInspection ?? false;
            }
            else if (this.ContainerContentListViewModel != null)
            {
                // A saved container opens as its group's headers, with no inspection to create; its
                // list already has the container's ID from the arguments.
                this.ContainerContentListViewModel.EnsureCreated = () => Task.FromResult(true);
                this.ContainerContentListViewModel.ContainerInspectionUniqueID = _parameter.InspectionUniqueId;
            }

            // Group-wide locations are loaded when NewInspection is false, or when the editor is
            // missing and the comparison with null is not true.
            if (this.EditInspectionGroupViewModel?.NewInspection != true)
            {
                PopulateAllInspectionsLocationAndPoints().DoNotAwait();
            }
        }

        /// <summary>
        /// This fills the group cache only when _allInspectionsInGroup is null or empty. If the
        /// query returns nothing, the next call queries again. Inspections are matched by group
        /// unique ID or by numeric group ID, and each test applies only when that ID is non-null.
        /// </summary>
        private async Task PopulateAllInspectionsLocationAndPoints()
        {
            if (this.EditInspectionGroupViewModel?.InspectionGroup != null)
            {
                var inspectionGroupUniqueID = this.EditInspectionGroupViewModel?.InspectionGroup?.UniqueID;
                var inspectionGroupID = this.EditInspectionGroupViewModel?.InspectionGroup?._id;
                if (_allInspectionsInGroup.IsNullOrEmpty())
                {
                    var inspectionsInGroup = await _inspectionService.Repository.WhereAsync(i => (inspectionGroupUniqueID != null && i.InspectionGroupUniqueID == inspectionGroupUniqueID) || (inspectionGroupID != null && i.InspectionGroupID == inspectionGroupID));
                    _allInspectionsInGroup = inspectionsInGroup;

                    // Only inspections with a road are used, for both lists. For example, roads 5,
                    // 5 and none give roadIDs [5, 5] and two inspection IDs. Duplicates are passed
                    // on as they are.
                    var roadIDs = _allInspectionsInGroup.Where(i => i.RoadID.HasValue).Select(i => i.RoadID.Value).ToList();

                    var inspectionIDs = _allInspectionsInGroup.Where(i => i.RoadID.HasValue).Select(i => i._id).ToList();
                    var filter = new NormeTix.Data.DataServices.InspectionList.InspectionFilter
                    {
                        AllAssetTypes = true, // Default to true as we don't want to exclude other types of assets when getting the location
                        InspectionIDs = inspectionIDs,
                        IncludeOtherDirectionInspections = true,
                        IncludeQuickInspections = true
                    };

                    _allInspectionLocations = await _inspectionForListService.GetInspectionLocations(filter, inspectionIDs);
                    var points = await _pointService.GetPoints(new NormeTix.Data.DataServices.Points.PointFilter { RoadIds = roadIDs });

                    _allPointsInRoute = points;
                }
            }
        }

        /// <summary>
        /// Looks the group editor up through Tabs rather than through the property. The first
        /// inspection with UI status Running wins. Failing that, the first running header's
        /// inspection is returned. It returns null when neither exists, or when no tab holds a
        /// group editor.
        /// </summary>
        private Inspection GetRunningInspection()
        {
            var inspectionGroupVM = (EditInspectionGroupViewModel)Tabs.FirstOrDefault(tab => tab.ViewModel is EditInspectionGroupViewModel)?.ViewModel;

            if (inspectionGroupVM != null)
            {
                var runningInspectionVM = inspectionGroupVM.Inspections.ToList().Find(i => i.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Running);

                if (runningInspectionVM != null)
                {
                    return runningInspectionVM?.Inspection;
                }
                else if (inspectionGroupVM.InspectionHeaders?.Any() == true)
                {
                    var runningInspectionHeaderVM = inspectionGroupVM.InspectionHeaders?.FirstOrDefault(h => h.InspectionStatusForView == ViewLogic.Enumerations.InspectionStatus.Running);
                    return runningInspectionHeaderVM?.InspectionWithRouteRoad?.Inspection;
                }
            }

            return null;
        }
        /// <summary>
        /// Status changes from the group editor spread to the map, the container list and both
        /// timesheet lists.
        /// </summary>
        private async void EditInspectionGroupViewModel_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Tracking is turned off and saved only when the inspection pauses with PauseTracking
            // set while tracking is on. Other statuses leave tracking as it is.
            if (e.InspectionStatus == DatabaseValue.InspectionStatus.Paused 
                && TrackingEnabled
                && e.PauseTracking)
            {
                TrackingEnabled = false;
                _dbSettingService.Save("TrackingInspections", TrackingEnabled ? DatabaseValue.TrueString : DatabaseValue.FalseString).DoNotAwait();
            }

            InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus { Inspection = e.Inspection, InspectionStatus = e.InspectionStatus });

            // Temporary container items are saved into the container only when the inspection
            // moves to Started.
            if (ContainerContentListViewModel != null && e.InspectionStatus == DatabaseValue.InspectionStatus.Started)
            {
                ContainerContentListViewModel.SaveTemporaryItemsToContainer().DoNotAwait();
            }

            // Timesheet changes are committed only for an inspection that is not new.
            TimesheetListViewModel?.UpdateCommitTimesheetChanges(!EditInspectionGroupViewModel.NewInspection);

            // Timesheets are reloaded only in lists whose Timesheets collection is already set.
            if (TimesheetListViewModel?.Timesheets != null)
            {
                await TimesheetListViewModel.LoadTimesheets();
            }

            if (PlannedResourcesViewModel?.Timesheets != null)
            {
                await PlannedResourcesViewModel.LoadTimesheets();
            }
        }

        /// <summary>
        /// Mirrors the group editor's ShowCompleteAll into the button visibility each time it
        /// changes.
        /// </summary>
        private void EditInspectionGroupViewModel_ShowCompleteAllChanged(object sender, EventArgs e)
        {
            ShowCompleteAllButton = EditInspectionGroupViewModel.ShowCompleteAll;
        }

        /// <summary>
        /// This covers the case where Initialize has finished but the recorded handlers are not
        /// attached. It attaches them here, under the same lock Initialize uses.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();

            lock (_handlersAddedLocker)
            {
                if (!_handlersAdded && _initialized)
                {
                    _handlers.ForEach(handler => handler.AddHandler());
                    _handlersAdded = true;
                }
            }
        }
    }
}
