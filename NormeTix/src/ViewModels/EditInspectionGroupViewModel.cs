/*
 * Part of an MvvmCross view model that edits a group of inspections, taking
 * EditInspectionGroupViewArguments in and handing back EditInspectionGroupViewResult. The
 * constructor stores the injected data services and repositories, records a crash-reporting
 * breadcrumb and subscribes to SyncMessage; Prepare then keeps the navigation arguments and the
 * two NextID counters. Most of the button text and visibility properties come from the first entry
 * in Inspections, judged by its InspectionTypeCategory and UIInspectionStatus. The start, complete
 * and stop commands forward to that same first EditInspectionViewModel after a CanEditInspection
 * check. LoadSettings copies one database setting into two flags, and
 * GetExistingInspectionsForGroup caches the group's inspections after its first query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.LocalModels;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionRouteRoads;
using NormeTix.Data.DataServices.InspectionRouteRoadInspectionTypes;
using NormeTix.Data.DataServices.InspectionTaskLogs;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.ViewModels.DropDown;
using static NormeTix.DatabaseValue;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Noding;
using Pluralize.NET;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        #region Private Members
        /// <summary>
        /// Services and repositories supplied through constructor injection; being readonly, each
        /// keeps the instance it was given for the life of the view model.
        /// </summary>
        private readonly IAssetService _assetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IContractService _contractService;
        private readonly IWritableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IContractRoadService _contractRoadService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IInspectionService _inspectionService;
        private readonly IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private readonly IWritableRepositoryAsync<InspectionActionReferenceItem> _inspectionActionReferenceItemRepository;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IInspectionRouteService _inspectionRouteService;
        private readonly IInspectionRouteRoadService _inspectionRouteRoadService;
        private readonly IInspectionRouteRoadInspectionTypeService _inspectionRouteRoadInspectionTypeService;
        private readonly IInspectionTaskLogService _inspectionTaskLogService;
        private readonly IReadableRepositoryAsync<InspectionTask> _inspectionTaskRepository;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IReadableRepositoryAsync<Point> _pointRepository;
        private readonly IWritableRepositoryAsync<ReferenceItem> _referenceItemRepository;
        private readonly IRegionService _regionService;
        private readonly IReadableRepositoryAsync<RoadCarriageway> _roadCarriagewayRepository;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly ITerminologyService _termService;
        private readonly IWritableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly ITimesheetTypeWithCompanyService _timesheetTypeService;
        private readonly IUserDialogs _userDialogService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IWritableRepositoryAsync<SystemUser> _userRepository;
        private readonly IWritableRepositoryAsync<SystemUserContract> _userContractRepository;
        private readonly IWritableRepositoryAsync<SystemUserCouncil> _userCouncilRepository;
        private bool _changed;
        private bool _loadingTriggeredExternally;
        private readonly object _newGroupIDLocker = new object();
        /// <summary>
        /// Both NextID counters are set in Prepare; a counter passed in the arguments is used in
        /// place of a fresh one.
        /// </summary>
        private NextID _nextNewInspectionGroupID;
        private readonly object _newActionIDLocker = new object();
        private NextID _nextNewInspectionID;
        /// <summary>
        /// Single-element list holding LogKey, the constant declared at the bottom of the class; a
        /// const can be read in a field initializer, so the list is ready before the constructor
        /// body runs.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string> { LogKey };
        /// <summary>
        /// Created empty rather than left null, so code that reads it before loading sees no items
        /// instead of a null reference.
        /// </summary>
        private MvxObservableCollection<EditInspectionViewModel> _inspections = new MvxObservableCollection<EditInspectionViewModel>();
        public MvxObservableCollection<EditInspectionHeaderViewModel> InspectionHeaders = new MvxObservableCollection<EditInspectionHeaderViewModel>();
        /// <summary>
        /// Cache for GetExistingInspectionsForGroup; null means the query has not run yet.
        /// </summary>
        private List<Inspection> _inspectionsInGroup;
        private List<int> _allowedAssetTypeIds;
        private Dictionary<int, bool> _viewAssetTypePermissions = new Dictionary<int, bool>();
        private bool _canViewAssetType;
        private List<int> _allowedContractIds;
        private List<int> _disallowedContractIds;
        /// <summary>
        /// Both flags are written from the same database setting in LoadSettings, so they hold
        /// equal values once it has run.
        /// </summary>
        private bool _canCompleteAll;
        private bool _combineRouteInspections;
        #endregion
        #region Public Members
        public event EventHandler ChildInspectionTypesLoaded;
        public event EventHandler ContractChanged;
        public event EventHandler<InspectionChangedEventArgs> InspectionChanged;
        public event EventHandler<InspectionHeaderChangedEventArgs> InspectionHeaderChanged;
        public event EventHandler InspectionTypeChanged;
        public event EventHandler<RouteChangedEventArgs> RouteChanged;
        public event EventHandler TimesheetTypesChanged;
        public event EventHandler ShowCompleteAllChanged;
        public event EventHandler<ShowInspectionOnMapEventArgs> ShowInspectionOnMap;
        public event EventHandler TriggerLoadingInView;
        public event EventHandler<ValidationEventArgs> Validated;
        public event EventHandler InitializeCompleted;
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<QuickInspectionCheckedEventArgs> QuickInspectionChanged;
        public event EventHandler InspectionsLoaded;
        public event EventHandler CanEditChanged;
        public event EventHandler<InspectionMapViewModel.JobAddedToInspectionEventArgs> JobAddedToInspection;
        /// <summary>
        /// Both flags start as true.
        /// </summary>
        public bool PauseGroupEnabled { get; set; } = true;
        public bool TriggerLoadingInViewEnabled { get; set; } = true;
        #endregion
        #region MvxConstructor/Lifecycle (Prepare/Initialize)
        /// <summary>
        /// Dependencies arrive in a fixed parameter order set by the container; the order of the
        /// assignments below carries no meaning.
        /// </summary>
        public EditInspectionGroupViewModel(
            IAssetService assetService,
            IAssetTypeService assetTypeService,
            ICompanyContractService companyContractService,
            IContractService contractService,
            IWritableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IContractRoadService contractRoadService,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingService,
            IFullSyncService fullSyncService,
            IInspectionService inspectionService,
            IWritableRepositoryAsync<InspectionAction> inspectionActionRepository,
            IWritableRepositoryAsync<InspectionActionReferenceItem> inspectionActionReferenceItemRepository,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IInspectionRouteService inspectionRouteService,
            IInspectionRouteRoadService inspectionRouteRoadService,
            IInspectionRouteRoadInspectionTypeService inspectionRouteRoadInspectionTypeService,
            IInspectionTaskLogService inspectionTaskLogService,
            IReadableRepositoryAsync<InspectionTask> inspectionTaskRepository,
            IInspectionTypeService inspectionTypeService,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMediaService mediaService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IReadableRepositoryAsync<Point> pointRepository,
            IWritableRepositoryAsync<ReferenceItem> referenceItemRepository,
            IRegionService regionService,
            IReadableRepositoryAsync<RoadCarriageway> roadCarriagewayRepository,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            ITerminologyService termService,
            IWritableRepositoryAsync<Timesheet> timesheetRepository,
            ITimesheetTypeWithCompanyService timesheetTypeService,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService)
        {
            _assetService = assetService;
            _assetTypeService = assetTypeService;
            _companyContractService = companyContractService;
            _contractService = contractService;
            _contractAssetRepository = contractAssetRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractRoadService = contractRoadService;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _inspectionService = inspectionService;
            _inspectionActionRepository = inspectionActionRepository;
            _inspectionActionReferenceItemRepository = inspectionActionReferenceItemRepository;
            _inspectionGroupRepository = inspectionGroupRepository;
            _inspectionRouteService = inspectionRouteService;
            _inspectionRouteRoadService = inspectionRouteRoadService;
            _inspectionRouteRoadInspectionTypeService = inspectionRouteRoadInspectionTypeService;
            _inspectionTaskRepository = inspectionTaskRepository;
            _inspectionTaskLogService = inspectionTaskLogService;
            _inspectionTypeService = inspectionTypeService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _mediaService = mediaService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _pointRepository = pointRepository;
            _referenceItemRepository = referenceItemRepository;
            _regionService = regionService;
            _systemUserRepository = systemUserRepository;
            _roadCarriagewayRepository = roadCarriagewayRepository;
            _termService = termService;
            _timesheetRepository = timesheetRepository;
            _timesheetTypeService = timesheetTypeService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            // Breadcrumb naming this view model, recorded once per instance as soon as its fields
            // are set.
            _crashReportingService.RecordAction(nameof(EditInspectionGroupViewModel));
            // The returned token is kept in _syncMessageSubscription; with the MvvmCross messenger
            // a subscription lasts only while its token is still referenced.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize, so the
        /// arguments and ID counters are in place before any loading begins.
        /// </summary>
        public override void Prepare(EditInspectionGroupViewArguments parameter)
        {
            Arguments = parameter;
            // The ?. and ?? together cover a null parameter as well as a parameter whose counter
            // is null; in both cases a new NextID is created.
            _nextNewInspectionGroupID = parameter?.NextNewInspectionGroupID ?? new NextID();
            _nextNewInspectionID = parameter?.NextNewInspectionID ?? new NextID();
        }

        #endregion
        /// <summary>
        /// Empty when there are no inspections or the first one is a Form, Surveillance or
        /// Container type; otherwise START for a new or planned inspection, RESUME for a paused
        /// one, and empty for any other status.
        /// </summary>
        public string StartButtonText
        {
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return string.Empty;
                }
                var editInspection = Inspections.First();
                // ParentedModule is not in this list, so a planned ParentedModule inspection still
                // gets START here; StartButtonVisible is what hides the button for that category.
                if (editInspection.InspectionTypeCategory == InspectionTypeCategory.Form
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.Surveillance
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.Container)
                {
                    return string.Empty;
                }
                switch (editInspection.UIInspectionStatus)
                {
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Planned:
                        return StatusButtonStart;
                    case InspectionStatus.Paused:
                        return StatusButtonResume;
                }
                return string.Empty;
            }
        }

        public string StopButtonText
        {
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return string.Empty;
                }
                var editInspection = Inspections.First();
                // The form-like set here also includes ParentedModule, which decides between SAVE
                // and the pause or empty caption below.
                var isForm = editInspection.InspectionTypeCategory == InspectionTypeCategory.Form
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.Surveillance
					|| editInspection.InspectionTypeCategory == InspectionTypeCategory.Container
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.ParentedModule;

                // Example: a Running Surveillance inspection gives SAVE, a Running non-form one
                // gives PAUSE, a Paused non-form one gives empty text, and a Completed inspection
                // falls through to empty text.
                switch (editInspection.UIInspectionStatus)
                {
                    case InspectionStatus.Planned:
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Paused:
                    case InspectionStatus.Unknown:
                        return isForm ? StatusButtonSave : string.Empty;
                    case InspectionStatus.Running:
                        return isForm ? StatusButtonSave : StatusButtonPause;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// One visibility value for the shared button area: true when the status buttons or the map
        /// button apply.
        /// </summary>
        public bool StatusAndMapButtonsVisible
        {
            get
            {
                return StatusButtonsVisible || MapButtonApplies;
            }
        }

        /// <summary>
        /// False with no inspections; otherwise taken as-is from the first inspection's own
        /// MapButtonApplies.
        /// </summary>
        public bool MapButtonApplies
        {
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return false;
                }
                var first = Inspections.First();
                
                return first.MapButtonApplies;
            }
        }

        /// <summary>
        /// A new MvxCommand is built each time the property is read. It does nothing with no
        /// inspections; otherwise it passes the first inspection's Inspection model to
        /// JumpToInspectionOnMap.
        /// </summary>
        public ICommand MapViewCommand => new MvxCommand(() =>
        {
            if (Inspections.IsNullOrEmpty())
            {
                return;
            }
            var firstInspection = Inspections.First();
            JumpToInspectionOnMap(firstInspection.Inspection);
        });

        /// <summary>
        /// Derived from StopButtonText, so the stop button shows exactly when it has a non-blank
        /// caption.
        /// </summary>
        public bool StopButtonVisible => !string.IsNullOrWhiteSpace(StopButtonText);

        /// <summary>
        /// Always the COMPLETE caption, whatever the inspection's status or category.
        /// </summary>
        public string CompleteButtonText => StatusButtonComplete;

        /// <summary>
        /// True only when the first inspection is Planned, NewInspection or Paused and outside the
        /// four form-like categories; for example a Paused Form inspection returns false.
        /// </summary>
        public bool StartButtonVisible
        {
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return false;
                }
                var editInspection = Inspections.First();
                if (editInspection.InspectionTypeCategory == InspectionTypeCategory.Form
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.Surveillance
					|| editInspection.InspectionTypeCategory == InspectionTypeCategory.Container
                    || editInspection.InspectionTypeCategory == InspectionTypeCategory.ParentedModule)
                {
                    return false;
                }
                switch (editInspection.UIInspectionStatus)
                {
                    case InspectionStatus.Planned:
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Paused:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Shown for every status except Completed unless the first inspection is a ParentedModule;
        /// an empty list hides it. Form, Surveillance and Container types are not excluded here.
        /// </summary>
        public bool CompleteButtonVisible
        {
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return false;
                }
                var editInspection = Inspections.First();
                if(editInspection.InspectionTypeCategory	 == InspectionTypeCategory.ParentedModule)
                {
                    return false;
                }
                //don't show complete button in menu when complete
                if (editInspection.UIInspectionStatus == InspectionStatus.Completed)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True if status buttons should be visible
        /// </summary>
        public bool StatusButtonsVisible
        {
            // False with no inspections; otherwise the first inspection's StatusButtonsVisible
            // decides.
            get
            {
                if (Inspections.IsNullOrEmpty())
                {
                    return false;
                }
                return Inspections.First().StatusButtonsVisible;
            }
        }

        /// <summary>
        /// Each command property builds a new command object on every read and forwards to the
        /// matching async method below.
        /// </summary>
        public ICommand StartOrResumeWithConfirmCommand => new MvxAsyncCommand(StartOrResumeWithConfirm);
        public ICommand StartInspectionCommand => new MvxAsyncCommand(async () =>
        {
            await StartOrResumeInspection();
        });
        public ICommand CompleteInspectionCommand => new MvxAsyncCommand(async () =>
        {
            await CompleteInspection();
        });
        public ICommand StopInspectionCommand => new MvxAsyncCommand(StopInspection);

        //START OR RESUME INSPECTION AND RELATED QUESTIONS
        public async Task StartOrResumeWithConfirm()
        {
            // The breadcrumb is labelled with the child EditInspectionViewModel's name, not this
            // group view model's.
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(StartOrResumeWithConfirm)}", nameof(EditInspectionViewModel));
            if (Inspections.IsNullOrEmpty())
            {
                return;
            }
            if (!CanEditInspection)
            {
                return;
            }
            var first = Inspections.First();
            // Acts only when the first inspection has an asset selected and is paused; every other
            // case returns without starting anything.
            if (first.SelectedAsset != null && first.InspectionPaused)
            {
                await StartOrResumeInspection();
            }
            return;
        }

        /// <summary>
        /// Precondition: Inspections must hold at least one item, since First() throws
        /// InvalidOperationException on an empty sequence. The five flags are passed unchanged to
        /// the first inspection's own StartOrResumeInspection.
        /// </summary>
        public async Task StartOrResumeInspection(bool showConfirmations = true, bool showMapIfApplicable = true, bool showTimesheet = true,
            bool allowCompletion = true, bool syncOnChange = true)
        {
            if (!CanEditInspection)
            {
                return;
            }
            var first = Inspections.First();
            await first.StartOrResumeInspection(showConfirmations, showMapIfApplicable, showTimesheet, allowCompletion, syncOnChange);
        }

        /// <summary>
        /// Same at-least-one-inspection precondition as StartOrResumeInspection; the confirmation,
        /// timesheet and validation flags go straight to the first inspection.
        /// </summary>
        public async Task CompleteInspection(bool showConfirmation = true, bool showTimesheet = true, bool validate = true)
        {
            if (!CanEditInspection)
            {
                return;
            }
            var first = Inspections.First();
            await first.CompleteInspection(showConfirmation, showTimesheet, validate);
        }

        /// <summary>
        /// Same at-least-one-inspection precondition; returns quietly when CanEditInspection is
        /// false.
        /// </summary>
        public async Task StopInspection()
        {
            if (!CanEditInspection)
            {
                return;
            }
            var first = Inspections.First();
            await first.StopInspection();
        }
        private bool _ignoreChangedFlag;

        /// <summary>
        /// Reads the boolean setting "Combine route inspections on map" and copies the one value
        /// into both _canCompleteAll and _combineRouteInspections, so the two cannot differ after
        /// this runs.
        /// </summary>
        private async Task LoadSettings()
        {
            {
                var settingsValue = await _dbSettingService.GetBooleanValue("Combine route inspections on map", false);
                _canCompleteAll = settingsValue;
                _combineRouteInspections = settingsValue;
            }
        }

        /// <summary>
        /// Returns null when inspectionGroupId is null. Otherwise the first call queries by
        /// InspectionGroup._id and InspectionGroup.UniqueID and stores the list, and every later
        /// call with a non-null ID returns that stored list without querying again.
        /// </summary>
        private async Task<List<Inspection>> GetExistingInspectionsForGroup(int? inspectionGroupId, string inspectionGroupUniqueId)
        {
            if (inspectionGroupId == null)
            {
                return null;
            }
            if (_inspectionsInGroup == null)
            {
                _inspectionsInGroup = await _inspectionService.InspectionsWithGroupIdOrUniqueId(InspectionGroup._id, InspectionGroup.UniqueID);
            }
            return _inspectionsInGroup;
        }

        #region Private members

        AssetType _assetType;
        private bool _showingInspectionJobsList;
        private string _title;
        #endregion
        #region Name Fields and RelatedRoadItems 
        /// <summary>
        /// SetProperty only assigns and raises PropertyChanged when the new title differs from the
        /// current one.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        #endregion

        #region Inspections
        bool _startingInspection;

        private bool _regionLoading;

        /// <summary>
        /// False with no inspections or when the first inspection has no WorkflowViewModel;
        /// otherwise the workflow must report IsEditable and also be visible.
        /// </summary>
        public bool IsWorkflowEditable()
        {
            if(!Inspections.IsNullOrEmpty())
            {
                var first = Inspections.First();
                if(first.WorkflowViewModel == null)
                {
                    return false;
                }

                return first.WorkflowViewModel.IsEditable() && first.WorkflowVisible;
            }

            return false;
        }

        #endregion
        #region InspectionType

        /// <summary>
        /// Drop-down filter whose items are keyed by each InspectionType's _id.
        /// </summary>
        public TextDropDownFilterViewModel<int, InspectionType> InspectionTypeTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, InspectionType>(it => it._id);
        private bool _cancelInspectionTypeChangedEvent;
        private int? _defaultInspectionTypeID_HACK = null;

        /// <summary>
        /// Drop-down filter over checkable child type view models, keyed by their ID.
        /// </summary>
        public TextDropDownFilterViewModel<int, ICheckableViewModel> ChildInspectionTypeTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, ICheckableViewModel>(vm => vm.ID);
        private List<InspectionType> _inspectionTypes = new List<InspectionType>();
        private List<ICheckableViewModel> _childInspectionTypes = new List<ICheckableViewModel>();
        private List<ICheckableViewModel> _selectedChildInspectionTypes = new List<ICheckableViewModel>();

        bool _inspectionTypeLoading;
        private InspectionType _selectedInspectionType;
        private TaskCancel _cancelInspectionLoad;
        private bool _cancelContractChangedEvent;
        private bool _childInspectionTypeLoading;
        private string _childInspectionTypesTitle;
        /// <summary>
        /// Fixed captions returned by the status button text properties above; they are literals,
        /// not looked up through the terminology service.
        /// </summary>
        private const string StatusButtonStart = "START";
        private const string StatusButtonCancel = "CANCEL";
        private const string StatusButtonComplete = "COMPLETE";
        private const string StatusButtonResume = "RESUME";
        private const string StatusButtonPause = "PAUSE";
        private const string StatusButtonSave = "SAVE";
        private bool _routeRoadsHaveInspectionTypes;

        #endregion
        #region Region
        List<Region> _regions = new List<Region>();
        private Region _selectedRegion;
        #endregion
        #region Contract
        /// <summary>
        /// The contract lookup values
        /// </summary>
        List<Contract> _contracts = new List<Contract>();
        #endregion
        #region Route
        private MvxObservableCollection<InspectionRoute> _routes = new MvxObservableCollection<InspectionRoute>();
        bool _contractLoading;
        private Contract _selectedContract;
        private bool _routeLoading;

        #endregion

        private bool _allowAddJobs;

        private InspectionRoute _selectedRoute;
        private bool _newInspection;
        private bool _contractAndInspectionTypeHidden;
        private bool _canEditInspection;
        private bool _inspectionTypeVisible = true;
        private bool _canCreateTimesheets;

        private bool _canEditPhotos;

        private bool _showingAssetList;
        private MvxObservableCollection<AssetTypeGroupedByName> _jobAssetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();
        private string _invalidMessage;
        private bool _invalidDisplayed;
        private int? _jobID;
        private int? _surveillanceParentInspectionID;
        private int? _capitalWorkID;
        private string _inspectionName;
        private DateTime? _createdDate;
        private EditInspectionViewModel _addJobToInspection;
        private Action<AssetTypeGroupedByName> _callbackForJobOnAction;
        /// <summary>
        /// Public constant, also the single entry placed in LogKeyList.
        /// </summary>
        public const string LogKey = "EditInspectionGroup";
        /// <summary>
        /// Holds the SyncMessage subscription made in the constructor; OnSyncMessage is the handler
        /// passed to Subscribe.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
        private Dictionary<string, string> _stasisComments;
        private Dictionary<string, List<InspectionTaskInStasis>> _stasisInspectionTasks;
    }
}
