/*
 * Drives the screen that links items to custom module container inspections. It works in one of
 * two modes set by Prepare. With a container inspection ID and type, it finds or creates jobs,
 * capital works, capital work tasks or module inspections to add to that container. With a child
 * item type and ID, it finds or creates container inspections to put that child into. Initialize
 * loads permission flags, builds the offered item types, the title and the job type sub filters.
 * The user then picks a type and Existing or New, and AddItemCommand navigates to search, list or
 * edit screens before closing through CloseAndSelectItems or CloseAndSelectContainers, which drop
 * items already linked. A messenger subscription keeps the stored IDs current when sync uploads
 * give records new IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Takes its input in Prepare and hands back an AddContainerItemViewModelResult on close. Each
    /// close in this class passes a result object, and the close command passes one with all
    /// members unset.
    /// </summary>
    public class AddContainerItemViewModel : MvxViewModel<AddContainerItemViewModelArguments, AddContainerItemViewModelResult>, IClosableViewModel
    {
        private readonly IReadableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IPermissionsService _permissionsService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ISettingsService _settingsService;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IUserDialogs _userDialogService;
        private readonly IReadableRepositoryAsync<CustomModuleLink> _customModuleLinkRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IJobForListService _jobForListService;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly IMvxMessenger _messenger;
        private readonly ICrashReportingService _crashReportingService;

        /// <summary>
        /// Prepare fills these from the arguments. If both container inspection ID and type are
        /// set, the screen runs in add-to-container mode. Otherwise, if both child item type and ID
        /// are set, it runs in add-to-containers mode. With neither, Initialize offers no item
        /// types and AddItems does nothing.
        /// </summary>
        private InspectionType _containerInspectionType;
        private int? _containerInspectionID;
        private int _regionID;
        private int _contractID;
        /// <summary>
        /// Zero or below names a ContainerItemType value. Above zero it is an inspection type ID,
        /// which Initialize looks up to fill _childItemTypeName.
        /// </summary>
        private int? _childItemType;
        private string _childItemTypeName;
        private int? _childID;
        private string _childUniqueID;
        /// <summary>
        /// Intercompany permission entries read in Initialize. BuildJobFilter turns the entries
        /// whose Allowed is set into company and contract ID pairs for job, capital work and
        /// capital work task lists.
        /// </summary>
        private List<IInterCompanyPermission> _inspectionAllowedToViewOtherCompaniesInterCompany;
        private List<IInterCompanyPermission> _jobAllowedToViewOtherCompaniesInterCompany;
        private List<IInterCompanyPermission> _capitalWorksAllowedToViewOtherCompaniesInterCompany;
        private List<IInterCompanyPermission> _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany;
        /// <summary>
        /// Both start empty and are replaced by BuildJobFilter after each search, so the next
        /// search screen opens filled with the previous choices. Capital works and capital work
        /// tasks share the second filter.
        /// </summary>
        private JobAndCapitalWorkFilter _jobFilter = new JobAndCapitalWorkFilter();
        private JobAndCapitalWorkFilter _capitalWorkFilter = new JobAndCapitalWorkFilter();
        /// <summary>
        /// Loaded from saved settings in Initialize and replaced on every inspection search. Each
        /// replacement copies the previous AssignedUserID, and the full inspection search path also
        /// carries over its AssetTypeFilters list.
        /// </summary>
        private InspectionFilter _inspectionFilter = new InspectionFilter();
        /// <summary>
        /// These permission flags start true and are overwritten one by one in Initialize. If
        /// Initialize fails before reaching a flag, that flag stays true.
        /// </summary>
        private bool _inspectionAllowedToViewOtherCompanies = true;
        private bool _inspectionAllowedToViewOtherUsers = true;
        private bool _jobAllowedToViewOtherCompanies = true;
        private bool _jobAllowedToViewOthers = true;
        private bool _capitalWorksAllowedToViewOtherCompanies = true;
        private bool _capitalWorksAllowedToViewOthers = true;
        private List<AssetType> _assetTypes = new List<AssetType>();
        /// <summary>
        /// Null until Initialize builds it. BuildJobFilter copies every entry when the search chose
        /// no single job type filter, so Initialize must have run first.
        /// </summary>
        private List<JobTypeSubFilter> _jobTypeFilters;
        /// <summary>
        /// MvvmCross messenger subscriptions are held weakly by default and end when their token is
        /// collected. Keeping the token in this field keeps the SyncMessage subscription alive for
        /// the life of the view model.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessage;
        private InspectionType _selectedItemType;
        private List<InspectionType> _itemTypes;
        private AssetType _selectedAssetType;
        /// <summary>
        /// 0 means search for existing items and 1 means create a new one. The add methods do
        /// nothing for any other value.
        /// </summary>
        private int _newExistingItemInt;
        private string _title;

        /// <summary>
        /// Optional hook set from outside. When present, both close-and-select methods await it
        /// before querying links and closing.
        /// </summary>
        public Func<Task> WaitUntilTopmost { get; set; }

        /// <summary>
        /// The kinds of item a custom module holds besides module inspections. Positive child item
        /// types are inspection type IDs, so these are zero and below. Declared in the order of
        /// their values as unsigned numbers, which is the order their descriptions are read in.
        /// </summary>
        public enum ContainerItemType
        {
            [Description("Job")]
            Job = 0,
            [Description("Inspection")]
            Inspection = -3,
            [Description("Capital Work")]
            CapitalWork = -2,
            [Description("Capital Work Task")]
            CapitalWorkTask = -1
        }

        public AddContainerItemViewModel(IReadableRepositoryAsync<Inspection> inspectionRepository,
                                         IInspectionTypeService inspectionTypeService,
                                         ILogService logService,
                                         IMvxNavigationService navigationService,
                                         IAssetTypeService assetTypeService,
                                         IPermissionsService permissionsService,
                                         IDbSettingService dbSettingService,
                                         ISettingsService settingsService,
                                         IReadableRepositoryAsync<JobType> jobTypeRepository,
                                         IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
                                         IReadableRepositoryAsync<Company> companyRepository,
                                         IUserDialogs userDialogService,
                                         IReadableRepositoryAsync<CustomModuleLink> customModuleLinkRepository,
                                         IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
                                         IJobForListService jobForListService,
                                         IInspectionForListService inspectionForListService,
                                         ILocationTrackingService locationTrackingService,
                                         IMvxMessenger messenger,
                                         ICrashReportingService crashReportingService)
        {
            _inspectionRepository = inspectionRepository;
            _inspectionTypeService = inspectionTypeService;
            _logService = logService;
            _navigationService = navigationService;
            _assetTypeService = assetTypeService;
            _permissionsService = permissionsService;
            _dbSettingService = dbSettingService;
            _settingsService = settingsService;
            _jobTypeRepository = jobTypeRepository;
            _contractJobTypeRepository = contractJobTypeRepository;
            _companyRepository = companyRepository;
            _userDialogService = userDialogService;
            _customModuleLinkRepository = customModuleLinkRepository;
            _contractSettingRepository = contractSettingRepository;
            _jobForListService = jobForListService;
            _inspectionForListService = inspectionForListService;
            _locationTrackingService = locationTrackingService;
            _messenger = messenger;
            _crashReportingService = crashReportingService;
            // From here on, OnSyncMessage runs for each SyncMessage published for as long as the
            // token in _syncMessage is held.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }

        /// <summary>
        /// Copies the arguments into fields. The title and placeholder texts depend on whether a
        /// container type was given, so their change is raised here. Item types and the title
        /// itself are built later, in Initialize.
        /// </summary>
        public override void Prepare(AddContainerItemViewModelArguments parameter)
        {
            _containerInspectionID = parameter.ContainerInspectionID;
            _containerInspectionType = parameter.ContainerInspectionType;
            _regionID = parameter.RegionID;
            _contractID = parameter.ContractID;
            _childItemType = parameter.ChildItemType;
            _childID = parameter.ChildID;
            _childUniqueID = parameter.ChildUniqueID;
            RaisePropertyChanged(() => ItemTypeTitle);
            RaisePropertyChanged(() => ItemTypePlaceholder);
        }

        public override async Task Initialize()
        {
            try
            {
                // Each IsUserAllowedByUsersCompany call answers whether the user's company may
                // view items assigned to other companies or to other users. The
                // GetInterCompanyPermissionsForAction calls return per-company entries for the
                // current App.CompanyID.
                _inspectionAllowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Other Companies");
                _inspectionAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Inspection", "Device - View Inspections Assigned To Other Companies");
                _inspectionAllowedToViewOtherUsers = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others");
                _jobAllowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Other Companies");
                _jobAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Job", "Device - View Jobs Assigned To Other Companies");
                _jobAllowedToViewOthers = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others");
                _capitalWorksAllowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Other Companies");
                _capitalWorksAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work", "Device - View Capital Work Assigned To Other Companies");
                _capitalWorksAllowedToViewOthers = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Others");
                _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work Task", "Device - View Capital Work Tasks Assigned To Other Companies");

                // Gives one entry per ContainerItemType member, with its value and Description
                // text. These become the fixed item types below.
                var itemTypeEnumerators = EnumerationModel.GetObjectsFromEnumeration(typeof(ContainerItemType));
                var itemTypes = new List<InspectionType>();
                // Add-to-container mode first offers the four fixed kinds as InspectionType
                // objects whose _id is the enum value, so Capital Work gets _id -2. It then adds
                // the contract's module inspection types that the user may create.
                if (_containerInspectionID != null && _containerInspectionType != null)
                {
                    itemTypes = itemTypeEnumerators.ConvertAll(enumModel => new InspectionType()
                    {
                        _id = enumModel.Value,
                        Name = enumModel.Description,
                    });
                    var moduleTypes = await _inspectionTypeService.GetModuleInspectionTypes(new List<int>() { _contractID }, null);
                    var inspectionTypeIDs = moduleTypes.Select(m => m._id).ToList();
                    var permissions = await _permissionsService.GetAllowedItems(nameof(InspectionType), inspectionTypeIDs, new List<string>() { "Device - Create"});
                    var allowedInspectionTypeIDs = permissions.Where(m => m.Allowed).Select(m => m.SourceTableID).ToList();
                    // Keeps only types whose ID comes back with Allowed set. A type with no
                    // permission entry at all is dropped.
                    moduleTypes = moduleTypes.Where(m => allowedInspectionTypeIDs.Contains(m._id)).ToList();
                    itemTypes.AddRange(moduleTypes);
                }
                else if (_childItemType != null && _childID != null)
                {
                    var moduleTypes = await _inspectionTypeService.GetModuleInspectionTypes(new List<int>() { _contractID }, (int)DatabaseValue.InspectionTypeCategory.Container);
                    var inspectionTypeIDs = moduleTypes.Select(m => m._id).ToList();
                    var permissions = await _permissionsService.GetAllowedItems(nameof(InspectionType), inspectionTypeIDs, new List<string>() { "Device - Add Items"});
                    var allowedInspectionTypeIDs = permissions.Where(m => m.Allowed).Select(m => m.SourceTableID).ToList();
                    moduleTypes = moduleTypes.Where(m => allowedInspectionTypeIDs.Contains(m._id)).ToList();
                    itemTypes.AddRange(moduleTypes);
                }
                // If neither mode applies, the list stays empty.
                ItemTypes = itemTypes;
                // In container mode the title names the container type, as in "Add Items to a"
                // followed by that type's name. In child mode the child's type name replaces Items
                // and Custom Module names the container, so a child type of -1 gives "Add Capital
                // Work Task to a Custom Module".
                var containerTypeName = _containerInspectionType?.Name;
                var itemTypeName = "Items";
                if (_childItemType != null)
                {
                    containerTypeName = "Custom Module";
                    if (_childItemType > 0)
                    {
                        // A positive child type is an inspection type ID. If no row is found the
                        // name is null, and the title reads "Add  to a Custom Module".
                        var inspectionType = await _inspectionTypeService.Repository.FindAsync(_childItemType);
                        _childItemTypeName = inspectionType?.Name;
                    }
                    else
                    {
                        // Non-positive values map to the ContainerItemType names. Any other value
                        // gives an empty name.
                        _childItemTypeName = _childItemType switch
                        {
                            (int)ContainerItemType.Job => "Job",
                            (int)ContainerItemType.CapitalWork => "Capital Work",
                            (int)ContainerItemType.CapitalWorkTask => "Capital Work Task",
                            (int)ContainerItemType.Inspection => "Inspection",
                            _ => ""
                        };
                    }

                    itemTypeName = _childItemTypeName;
                }
                Title = "Add " + itemTypeName + " to a " + containerTypeName;
                // Only active asset types that allow inspections are passed to the inspection
                // filter's saved-settings load.
                var assetTypes = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>().WhereAsync(assetType => assetType.AllowInspections && assetType.Status == (int)DatabaseValue.Status.Active);
                await _inspectionFilter.LoadFromSettings(_settingsService, assetTypes, null);

                // Load list of Job type filters
                var contractJobTypes = await _contractJobTypeRepository.WhereAsync(cjt => cjt.ContractID == _contractID && cjt.Status == (int)DatabaseValue.Status.Active);

                // Distinct, because the contract can list the same job type in more than one
                // active row.
                var jobTypeIDs = contractJobTypes.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();
                var jobTypes = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int)DatabaseValue.Status.Active && jobTypeIDs.Contains(cjt._id));

                _jobTypeFilters = new List<JobTypeSubFilter>();
                foreach (var jobType in jobTypes)
                {
                    // Only top-level job types get a filter entry. Their child types are folded
                    // into the parent's JobTypeIDs below.
                    if (jobType.ParentJobTypeID == null)
                    {
                        var filteringJobTypeIDs = new List<int>() { jobType._id };
                        // A hazard type filters on the job types that point to it through
                        // HazardJobTypeID, not on itself. If types 11 and 12 point at hazard 10,
                        // entry 10 covers 11 and 12 only. A hazard that nothing points to gets no
                        // entry.
                        if (jobType.ActivityType == (int)DatabaseValue.ActivityType.Hazard)
                        {
                            var filteringJobTypes = jobTypes.Where(jt => jt.HazardJobTypeID == jobType._id).ToList();
                            filteringJobTypeIDs = filteringJobTypes.ConvertAll(jt => jt._id);
                            if (!filteringJobTypeIDs.Any())
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Every other type covers itself and its direct children, so type 5
                            // with children 6 and 7 covers 5, 6 and 7. Grandchildren are not
                            // added.
                            var filteringJobChildTypes = jobTypes.Where(jt => jt.ParentJobTypeID == jobType._id).ToList();
                            filteringJobTypeIDs.AddRange(filteringJobChildTypes.ConvertAll(jt => jt._id));
                        }
                        // Names are compared lower-cased with trailing spaces trimmed, against
                        // every loaded type including children. On a clash the owning company's
                        // abbreviation is appended, as in "Drainage (AB)".
                        var notUniqueName = jobTypes.Any(jt => jt._id != jobType._id && jt.Name.ToLower().TrimEnd() == jobType.Name.ToLower().TrimEnd());
                        // All active companies are fetched again for each top-level type. A
                        // company that is inactive or missing gives a null abbreviation, and the
                        // suffix becomes " ()".
                        var jobTypeCompanyAbbreviation = (await _companyRepository.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active)).Find(c => c._id == jobType.CompanyID)?.Abbreviation;
                        // Routine types get saved Submitted, Approved and Future flags, while
                        // other types get a saved Open flag; the flags that do not apply are left
                        // null. Completed and NoAction are read for every type. Each saved value
                        // falls back to the default for the job type or activity type.
                        _jobTypeFilters.Add(new JobTypeSubFilter()
                        {
                            DisplayedJobTypeID = jobType._id,
                            JobTypeIDs = filteringJobTypeIDs,
                            Colour = jobType.Colour,
                            Name = jobType.Name + (notUniqueName ? " (" + jobTypeCompanyAbbreviation + ")" : string.Empty),
                            ActivityType = (DatabaseValue.ActivityType)jobType.ActivityType,
                            ShowSubmitted = jobType.ActivityType == (int)DatabaseValue.ActivityType.Routine ? _settingsService.GetShowSubmittedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultSubmittedSetting()) : (bool?)null,
                            ShowApproved = jobType.ActivityType == (int)DatabaseValue.ActivityType.Routine ? _settingsService.GetShowApprovedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultApprovedSetting()) : (bool?)null,
                            ShowFuture = jobType.ActivityType == (int)DatabaseValue.ActivityType.Routine ? _settingsService.GetShowFutureJobsForJobTypeID(jobType._id, _settingsService.GetDefaultFutureSetting()) : (bool?)null,
                            ShowOpen = jobType.ActivityType != (int)DatabaseValue.ActivityType.Routine ? _settingsService.GetShowOpenJobsForJobTypeID(jobType._id, _settingsService.GetDefaultOpenSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType)) : (bool?)null,
                            ShowCompleted = _settingsService.GetShowCompletedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultCompletedSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType)),
                            ShowNoAction = _settingsService.GetShowNoActionJobsForJobTypeID(jobType._id, _settingsService.GetDefaultNoActionSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType))
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged locally and to the server with the last used host and is
                // not rethrown, so the screen keeps whatever state was set before the failure.
                var connectionService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AssetViewModel", "Failed in Initialize", exception, connectionService.LastUsedHost);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // A new command object is made on every read of this property.
                return new MvxAsyncCommand(CloseCommandAction);
            }
        }

        public async Task CloseCommandAction()
        {
            // Closing with an empty result tells the caller there is nothing to add or refresh.
            await _navigationService.Close(this, new AddContainerItemViewModelResult());
        }

        /// <summary>
        /// Drops items already linked to this container in the selected kind's table before
        /// closing. With existing links for IDs 4 and 9 and items 4 and 7, only 7 is returned. A
        /// null item list gives a null ItemsToAdd.
        /// </summary>
        public async Task CloseAndSelectItems(IEnumerable<IContainerContentViewModel> itemsToAdd)
        {
            if (WaitUntilTopmost != null)
            {
                await WaitUntilTopmost();
            }
            // SourceTableName prefers the child type when one is set. In container mode it is
            // unset, so the selected type picks the table.
            var existingLinks = await _customModuleLinkRepository.WhereAsync(cml => cml.SourceTableName == SourceTableName && cml.InspectionID == _containerInspectionID);
            await _navigationService.Close(this, new AddContainerItemViewModelResult()
            {
                ItemsToAdd = itemsToAdd?.Where(item => !existingLinks.Exists(cml => cml.SourceTableID == item.ID)).ToList(),
                ContainerItemTypeID = SelectedItemType?._id
            });
        }

        /// <summary>
        /// Mirrors CloseAndSelectItems for child mode: containers whose InspectionID already links
        /// this child under its table are dropped.
        /// </summary>
        public async Task CloseAndSelectContainers(List<InspectionListItemViewModel> containersToAddTo)
        {
            if (WaitUntilTopmost != null)
            {
                await WaitUntilTopmost();
            }
            var existingLinks = await _customModuleLinkRepository.WhereAsync(cml => cml.SourceTableName == SourceTableName && cml.SourceTableID == _childID);
            await _navigationService.Close(this, new AddContainerItemViewModelResult()
            {
                ContainersToAddTo = containersToAddTo?.Where(item => !existingLinks.Exists(cml => cml.InspectionID == item.InspectionID)).ToList(),
                ContainerItemTypeID = SelectedItemType?._id
            });
        }

        public InspectionType SelectedItemType
        {
            get
            {
                return _selectedItemType;
            }
            set
            {
                SetProperty(ref _selectedItemType, value);
                // Neither capital works nor their tasks have a create path in AddItemsToParent, so
                // choosing either forces Existing. ShowNewExisting hides the choice for them.
                if (new List<int?>() { (int)ContainerItemType.CapitalWork, (int)ContainerItemType.CapitalWorkTask }.Contains(SelectedItemType?._id))
                {
                    NewExistingItemInt = 0;
                }
                // These properties are computed from SelectedItemType, so bound views are told to
                // read them again.
                RaisePropertyChanged(() => SelectedItemTypeName);
                RaisePropertyChanged(() => ShowNewExisting);
                RaisePropertyChanged(() => ShowAssetTypes);
                RaisePropertyChanged(() => ShowAddButton);
            }
        }

        private void OnSyncMessage(SyncMessage syncMessage)
        {
            // Only record-upload messages are handled; other message types are ignored.
            if (syncMessage.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(syncMessage.RecordUploadDetails);
            }
        }

        /// <summary>
        /// When a sync upload gives a record a new ID, any stored ID equal to its old ID is moved
        /// to the new one, so later link queries and filters still match. Equal IDs need no change,
        /// and a null upload record reads both IDs as null and also returns here.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (e?.NewId == e?.OriginalId)
            {
                return;
            }
            switch (e?.Item)
            {
                case Job j:
                    _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>() { nameof(InspectionViewModel), nameof(OnSyncMessage) });
                    // A job upload only remaps the child ID, and only when the child is of the Job
                    // kind.
                    if (_childItemType == (int)ContainerItemType.Job && _childID == e.OriginalId)
                    {
                        _childID = e.NewId;
                    }
                    break;
                case Inspection i:
                    _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>() { nameof(InspectionViewModel), nameof(OnSyncMessage) });
                    // The container ID is checked first. The child ID is remapped only when the
                    // child is an inspection, meaning either the fixed Inspection kind or a
                    // positive module type.
                    if (_containerInspectionID == e.OriginalId)
                    {
                        _containerInspectionID = e.NewId;
                    }
                    else if ((_childItemType == (int)ContainerItemType.Inspection || _childItemType > 0) && _childID == e.OriginalId)
                    {
                        _childID = e.NewId;
                    }
                    break;
            }
        }

        public string SelectedItemTypeName
        {
            get
            {
                return SelectedItemType?.Name;
            }
        }

        /// <summary>
        /// The child type wins over the selected type. Job, Capital Work and Capital Work Task map
        /// to their table names, and everything else maps to Inspection, including the Inspection
        /// kind, positive module types and null. With no child type, a selected -2 gives
        /// CapitalWork and a selected 42 gives Inspection.
        /// </summary>
        private string SourceTableName
        {
            get
            {
                var sourceTable = _childItemType ?? SelectedItemType?._id;
                switch (sourceTable)
                {
                    case (int)ContainerItemType.Job:
                        return "Job";
                    case (int)ContainerItemType.CapitalWork:
                        return "CapitalWork";
                    case (int)ContainerItemType.CapitalWorkTask:
                        return "CapitalWorkTask";
                    default:
                        return "Inspection";
                }
            }
        }

        /// <summary>
        /// Builds a new array from ItemTypes on each read, so ItemTypes must already be set by
        /// Initialize.
        /// </summary>
        public InspectionType[] ItemTypeArray
        {
            get
            {
                return ItemTypes.ToArray();
            }
        }

        public bool ShowNewExisting
        {
            get
            {
                // True while nothing is selected, and false only for the two capital work kinds.
                return !(new List<int?>() { (int)ContainerItemType.CapitalWork, (int)ContainerItemType.CapitalWorkTask }.Contains(SelectedItemType?._id));
            }
        }

        public List<InspectionType> ItemTypes
        {
            get
            {
                return _itemTypes;
            }
            set
            {
                // ItemTypeArray is derived from this list, so its change is raised as well.
                SetProperty(ref _itemTypes, value);
                RaisePropertyChanged(() => ItemTypeArray);
            }
        }

        public string AddItemButtonText
        {
            get
            {
                // Existing (0) reads Search; any other value reads Create.
                return NewExistingItemInt == 0 ? "Search" : "Create";
            }
        }

        public ICommand ItemTypeSelectedCommand
        {
            get
            {
                return new MvxCommand<InspectionType>(ItemTypeSelected);
            }
        }

        public void ItemTypeSelected(InspectionType itemType)
        {
            SelectedItemType = itemType;
            // Clearing the list in place makes the next PopulateAssetType call reload it for the
            // new type, because it loads only when the list is empty or a reload is asked for.
            AssetTypes.Clear();
        }

        public AssetType SelectedAssetType
        {
            get
            {
                return _selectedAssetType;
            }
            set
            {
                SetProperty(ref _selectedAssetType, value);
                RaisePropertyChanged(() => SelectedAssetTypeName);
                RaisePropertyChanged(() => ShowAddButton);
            }
        }

        public ICommand AddItemCommand
        {
            get
            {
                return new MvxAsyncCommand(AddItems);
            }
        }

        private async Task AddItems()
        {
            // Container mode is checked first, so arguments that fill both modes run
            // AddItemsToParent.
            if (_containerInspectionID != null && _containerInspectionType != null)
            {
                await AddItemsToParent();
            }
            else if (_childID != null && _childItemType != null)
            {
                await AddParentsToItem();
            }
        }

        /// <summary>
        /// Child mode. Existing prompts for a container search and returns the chosen containers.
        /// New opens the inspection editor for a new container of the selected type, with the child
        /// passed along.
        /// </summary>
        private async Task AddParentsToItem()
        {
            switch (NewExistingItemInt)
            {
                case 0:
                    // Cancelling the prompt leaves the screen open with nothing changed.
                    var searchResult = await _userDialogService.PromptAsync($"Search for {SelectedItemTypeName} by ID or Name");
                    if (searchResult.Ok)
                    {
                        // Containers that already hold this child are excluded. When the child is
                        // itself an inspection, its own ID is excluded too, so it is not offered
                        // as its own container.
                        var existingLinks = await _customModuleLinkRepository.WhereAsync(cml => cml.SourceTableName == SourceTableName && cml.SourceTableID == _childID);
                        var inspectionIds = existingLinks.ConvertAll(cml => cml.InspectionID);
                        if (SourceTableName == "Inspection" && _childID != null)
                        {
                            inspectionIds.Add(_childID.Value);
                        }

                        // The new filter keeps the previous AssignedUserID when the user may view
                        // others' inspections, and otherwise sets it to App.UserID.
                        // AssignedToMyCompany is true only when other companies may not be viewed,
                        // and null otherwise.
                        _inspectionFilter = new InspectionFilter()
                        {
                            InspectionIDOrName = searchResult.Value,
                            InspectionTypeID = SelectedItemType._id,
                            InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)SelectedItemType.Category,
                            AssignedToMyCompany = !_inspectionAllowedToViewOtherCompanies ? true : default(bool?),
                            AssignedUserID = _inspectionAllowedToViewOtherUsers ? _inspectionFilter.AssignedUserID : App.UserID,
                            ExcludeRoutes = true,
                            NotInspectionIDs = inspectionIds
                        };

                        var inspectionResult = await _navigationService.Navigate<InspectionActivityViewModel, InspectionViewModelArguments, InspectionViewModelResult>(new InspectionViewModelArguments()
                        {
                            MultiSelect = true,
                            MultiSelectConfirmText = "Confirm",
                            MultiSelectHeaderTitle = "Inspections",
                            AllowFilter = false,
                            AllowAdd = false,
                            Filter = _inspectionFilter,
                            ContainerSearch = true,
                            ChildItemTypeName = _childItemTypeName,
                            InitialSort = InspectionForListSortOrder.ModifiedDate,
                        });

                        // A null result or an empty selection leaves this screen open.
                        if (inspectionResult != null && !inspectionResult.SelectedInspections.IsNullOrEmpty())
                        {
                            var containersToAddTo = inspectionResult.SelectedInspections.Select(i => i as InspectionListItemViewModel).ToList();
                            await CloseAndSelectContainers(containersToAddTo);
                        }
                    }
                    break;
                case 1:
                    // The child's table name, ID, unique ID and type go to the editor together
                    // with the chosen container type, in the Container category.
                    var editInspectionTabViewModelArguments = new EditInspectionTabViewModelArguments
                    {
                        RegionID = _regionID,
                        ContractID = _contractID,
                        InspectionType = SelectedItemType,
                        InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Container,
                        AssetTypeIDs = SelectedItemType?.AssetTypeID != null ? new List<int>() { SelectedItemType.AssetTypeID.Value } : null,
                        ContainerItemSourceTableID = _childID,
                        ContainerItemSourceTableUniqueID = _childUniqueID,
                        ContainerItemSourceTableName = SourceTableName,
                        ContainerItemType = _childItemType,
                    };
                    var inspectionItemResult = await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(editInspectionTabViewModelArguments);
                    // Any result not marked Cancelled, including a null one, closes this screen.
                    // RefreshList is set when the chosen type's ID equals the child's type.
                    if (inspectionItemResult?.Cancelled != true)
                    {
                        await _navigationService.Close(this, new AddContainerItemViewModelResult()
                        {
                            RefreshList = SelectedItemType?._id == _childItemType
                        });
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Container mode. Existing runs a search screen and then a list screen for the selected
        /// kind, and returns the picked items. New opens the matching editor and returns the one
        /// item it created.
        /// </summary>
        private async Task AddItemsToParent()
        {
            switch (NewExistingItemInt)
            {
                case 0:
                    // These ID lists become NotAssetIds and NotCouncilIds on the filters built
                    // below, so the matching assets and councils are left out of the results.
                    var assetIDs = await _dbSettingService.GetIDList("Preferred Assets", "0");
                    var councilIDs = await _dbSettingService.GetIDList("Preferred Councils", "0");

                    // Links this container already has in the selected kind's table. They are used
                    // below to exclude items already added.
                    var existingLinks = await _customModuleLinkRepository.WhereAsync(cml => cml.SourceTableName == SourceTableName && cml.InspectionID == _containerInspectionID);

                    switch (SelectedItemType?._id)
                    {
                        case (int)ContainerItemType.Job:
                        case (int)ContainerItemType.CapitalWork:
                        case (int)ContainerItemType.CapitalWorkTask:
                        {
                            // Jobs reuse _jobFilter, while capital works and capital work tasks
                            // share _capitalWorkFilter. The search screen opens filled from
                            // whichever filter applies.
                            var itemFilter = SelectedItemType?._id == (int)ContainerItemType.Job ? _jobFilter : _capitalWorkFilter;
                            var jobSearchResult = await _navigationService.Navigate<JobSearchViewModel, JobSearchViewModelArgument, JobSearchViewModelResult>(new JobSearchViewModelArgument()
                            {
                                JobId = itemFilter?.JobId ?? itemFilter?.CapitalWorkId,
                                RegionId = itemFilter?.RegionId,
                                ContractId = itemFilter?.ContractId,
                                AssetTypeId = itemFilter?.AssetTypeId,
                                AssetId = itemFilter?.AssetId,
                                ActivityCategoryId = itemFilter?.ActivityCategoryId,
                                ActivityId = itemFilter?.ActivityId,
                                InterventionId = itemFilter?.InterventionId,
                                SystemUserId = itemFilter?.RelatedSystemUserId,
                                CompanyId = itemFilter?.JobAssignedToCompanyId,
                                DateCreatedFrom = itemFilter?.CreatedDateFrom.AsUnixTime(),
                                DateCreatedTo = itemFilter?.CreatedDateTo.AsUnixTime(),
                                Open = itemFilter?.SavedOpenSearch,
                                Approved = itemFilter?.SavedApprovedSearch,
                                Completed = itemFilter?.SavedCompletedSearch,
                                NoActionRequired = itemFilter?.SavedNoActionSearch,
                                JobTypeFilters = SelectedItemType?._id == (int)ContainerItemType.Job ? _jobTypeFilters : null,
                                SelectedJobTypeFilter = itemFilter?.SavedJobTypeFilter,
                                ShowOnlyCapitalWorks = itemFilter?.SavedShowOnlyCapitalWorksSearch,
                                ArchivedAssetData = itemFilter?.ArchivedAssetData ?? false,
                                OnlyAllowedContractID = _contractID,
                                SearchMode = SelectedItemType?._id == (int)ContainerItemType.Job ? JobSearchMode.JobsOnly :
                                            SelectedItemType?._id == (int)ContainerItemType.CapitalWork ? JobSearchMode.CapitalWorksOnly : JobSearchMode.CapitalWorkTasksOnly,
                            });

                            // A null search result ends here and leaves the screen open.
                            if (jobSearchResult != null)
                            {
                                // The built filter is stored in the field for its kind, so both
                                // the list below and the next search use it.
                                if (SelectedItemType?._id == (int)ContainerItemType.Job)
                                {
                                    var excludeIDs = existingLinks.Where(cml => cml.SourceTableName == "Job").Select(cml => cml.SourceTableID).ToList();
                                    _jobFilter = BuildJobFilter(assetIDs, councilIDs, jobSearchResult, (ContainerItemType)SelectedItemType._id, excludeIDs);
                                }
                                else if (SelectedItemType != null)
                                {
                                    var excludeIDs = existingLinks.Where(cml => cml.SourceTableName == "CapitalWork").Select(cml => cml.SourceTableID).ToList();
                                    _capitalWorkFilter = BuildJobFilter(assetIDs, councilIDs, jobSearchResult, (ContainerItemType)SelectedItemType._id, excludeIDs);
                                }

                                // Tasks are picked from a task list driven by the capital work
                                // filter. Jobs and capital works are picked from the job list with
                                // their matching filter.
                                if (SelectedItemType?._id == (int)ContainerItemType.CapitalWorkTask)
                                {
                                    var capitalWorkTaskSearchResult = await _navigationService.Navigate<CapitalWorkTaskActivityViewModel, CapitalWorkTaskViewModelArguments, CapitalWorkTaskViewModelResult>(new CapitalWorkTaskViewModelArguments()
                                    {
                                        CapitalWorkFilter = _capitalWorkFilter
                                    });

                                    if (capitalWorkTaskSearchResult != null && !capitalWorkTaskSearchResult.SelectedCapitalWorkTasks.IsNullOrEmpty())
                                    {
                                        await CloseAndSelectItems(capitalWorkTaskSearchResult.SelectedCapitalWorkTasks);
                                    }
                                }
                                else
                                {
                                    var jobResult = await _navigationService.Navigate<JobActivityViewModel, JobViewModelArguments, JobViewModelResult>(new JobViewModelArguments()
                                    {
                                        MultiSelect = true,
                                        MultiSelectConfirmText = "Confirm",
                                        MultiSelectHeaderTitle = SelectedItemType?._id == (int)ContainerItemType.Job ? "Jobs" : "Capital Works",
                                        AllowFilter = false,
                                        AllowAdd = false,
                                        Filter = SelectedItemType?._id == (int)ContainerItemType.Job ? _jobFilter : _capitalWorkFilter,
                                        DisableMapTab = true,
                                    });

                                    // Only a non-empty selection closes this screen.
                                    if (jobResult != null && !jobResult.SelectedJobs.IsNullOrEmpty())
                                    {
                                        await CloseAndSelectItems(jobResult.SelectedJobs);
                                    }
                                }
                            }
                        }
                        break;
                        default:
                            // Searching inspections and groups
                            var itemSelectSuccess = false;
                            // Inspections already linked, plus the container itself, are passed as
                            // NotInspectionIDs, so neither appears in the list.
                            var inspectionIds = existingLinks.Where(cml => cml.SourceTableName == "Inspection").Select(cml => cml.SourceTableID).ToList();
                            inspectionIds.Add(_containerInspectionID.Value);

                            // The fixed Inspection kind gets the full search screen, filled from
                            // the last filter. Module types get a simple ID-or-name prompt
                            // instead.
                            if (SelectedItemType?._id == (int)ContainerItemType.Inspection)
                            {
                                var inspectionSearchResult = await _navigationService.Navigate<InspectionSearchViewModel, InspectionSearchViewModelArgument, InspectionSearchViewModelResult>(new InspectionSearchViewModelArgument()
                                {
                                    InspectionID = _inspectionFilter?.InspectionID,
                                    AssetTypeId = _inspectionFilter?.AssetTypeID,
                                    AssetId = _inspectionFilter?.AssetID,
                                    SystemUserId = _inspectionFilter?.CreatedOrModifiedUserId,
                                    CompanyId = _inspectionFilter?.AssignedCompanyId,
                                    DateCreatedFrom = _inspectionFilter?.CreatedDateFrom.AsUnixTime(),
                                    DateCreatedTo = _inspectionFilter?.CreatedDateTo.AsUnixTime(),
                                    ArchivedAssetData = _inspectionFilter?.ArchivedAssetData ?? false,
                                    Scheduled = _inspectionFilter?.Scheduled,
                                    Running = _inspectionFilter?.Running,
                                    Paused = _inspectionFilter?.Paused,
                                    Completed = _inspectionFilter?.Completed,
                                    OnlyAllowedContractID = _contractID,
                                });

                                if (inspectionSearchResult != null)
                                {
                                    // The searched ID fills both InspectionID and
                                    // InspectionGroupID with OrClauseForInspectionAndGroup set, so
                                    // an inspection or a group with that ID can match. Form and
                                    // Container categories are left out, as are routes and
                                    // preferred assets.
                                    _inspectionFilter = new InspectionFilter()
                                    {
                                        InspectionID = inspectionSearchResult.InspectionID,
                                        InspectionGroupID = inspectionSearchResult.InspectionID,
                                        OrClauseForInspectionAndGroup = true,
                                        RegionID = inspectionSearchResult.RegionId,
                                        ContractID = inspectionSearchResult.ContractId,
                                        AssetTypeID = inspectionSearchResult.AssetTypeId,
                                        AssetID = inspectionSearchResult.AssetId,
                                        CreatedOrModifiedUserId = inspectionSearchResult.SystemUserId,
                                        AssignedCompanyId = inspectionSearchResult.CompanyId,
                                        CreatedDateFrom = inspectionSearchResult.DateCreatedFrom?.ToLong(),
                                        CreatedDateTo = inspectionSearchResult.DateCreatedTo?.ToLong(),
                                        NotAssetIds = assetIDs,
                                        NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory>() { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container },
                                        ArchivedAssetData = inspectionSearchResult.ArchivedAssetData,
                                        Scheduled = inspectionSearchResult.Scheduled,
                                        Running = inspectionSearchResult.Running,
                                        Paused = inspectionSearchResult.Paused,
                                        Completed = inspectionSearchResult.Completed,
                                        AssignedToMyCompany = !_inspectionAllowedToViewOtherCompanies ? true : default(bool?),
                                        AssignedUserID = _inspectionAllowedToViewOtherUsers ? _inspectionFilter.AssignedUserID : App.UserID,
                                        AssetTypeFilters = _inspectionFilter.AssetTypeFilters,
                                        ExcludeRoutes = true,
                                        NotInspectionIDs = inspectionIds
                                    };
                                    // The status answers are written onto each asset type filter,
                                    // and an unanswered status counts as shown. The list was
                                    // carried over from the previous filter, so these same objects
                                    // change.
                                    foreach (var assetType in _inspectionFilter.AssetTypeFilters)
                                    {
                                        assetType.Scheduled = inspectionSearchResult.Scheduled ?? true;
                                        assetType.Running = inspectionSearchResult.Running ?? true;
                                        assetType.Paused = inspectionSearchResult.Paused ?? true;
                                        assetType.Complete = inspectionSearchResult.Completed ?? true;
                                    }
                                    itemSelectSuccess = true;
                                }
                            }
                            else if (SelectedItemType != null)
                            {
                                var searchResult = await _userDialogService.PromptAsync($"Search for {SelectedItemTypeName} by ID or Name");
                                if (searchResult.Ok)
                                {
                                    _inspectionFilter = new InspectionFilter()
                                    {
                                        InspectionIDOrName = searchResult.Value,
                                        InspectionTypeID = SelectedItemType._id,
                                        InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)SelectedItemType.Category,
                                        AssignedToMyCompany = !_inspectionAllowedToViewOtherCompanies ? true : default(bool?),
                                        AssignedUserID = _inspectionAllowedToViewOtherUsers ? _inspectionFilter.AssignedUserID : App.UserID,
                                        ExcludeRoutes = true,
                                        NotInspectionIDs = inspectionIds
                                    };
                                    itemSelectSuccess = true;
                                }
                            }

                            // Set only when a search or prompt completed. It then opens the
                            // multi-select inspection list on the new filter.
                            if (itemSelectSuccess)
                            {
                                var searchResult = await _navigationService.Navigate<InspectionActivityViewModel, InspectionViewModelArguments, InspectionViewModelResult>(new InspectionViewModelArguments()
                                {
                                    MultiSelect = true,
                                    MultiSelectConfirmText = "Confirm",
                                    MultiSelectHeaderTitle = "Inspections",
                                    AllowFilter = false,
                                    AllowAdd = false,
                                    Filter = _inspectionFilter,
                                    InitialSort = InspectionForListSortOrder.ModifiedDate,
                                    DisableMapTab = true,
                                });

                                if (searchResult != null && !searchResult.SelectedInspections.IsNullOrEmpty())
                                {
                                    await CloseAndSelectItems(searchResult.SelectedInspections);
                                }
                            }
                            break;
                    }
                    break;
                case 1:
                    switch (SelectedItemType?._id)
                    {
                        // A new job is created with this container's ID and, if one was chosen, a
                        // single asset type. The returned ID and unique ID come back as one item.
                        case (int)ContainerItemType.Job:
                            var jobConfigurationResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(new EditJobTabViewModelArguments()
                            {
                                ContractID = _contractID,
                                ContainerInspectionID = _containerInspectionID,
                                AssetTypeIDs = SelectedAssetType != null ? new List<int>() { SelectedAssetType._id } : null
                            });

                            if (jobConfigurationResult != null && jobConfigurationResult.JobID != null)
                            {
                                await CloseAndSelectItems(new List<BasicContainerItemViewModel>() { new BasicContainerItemViewModel() {
                                    ID = jobConfigurationResult.JobID.GetValueOrDefault(),
                                    UniqueID = jobConfigurationResult.JobUniqueID,
                                } });
                            }
                            break;
                        case (int)ContainerItemType.Inspection:
                            // A new inspection of the fixed Inspection kind is created in the
                            // Asset category, with the container's ID and any chosen asset type.
                            var inspectionConfigurationResult = await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(new EditInspectionTabViewModelArguments()
                            {
                                RegionID = _regionID,
                                ContractID = _contractID,
                                ContainerInspectionID = _containerInspectionID,
                                InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Asset,
                                AssetTypeIDs = SelectedAssetType != null ? new List<int>() { SelectedAssetType._id } : null
                            });

                            if (inspectionConfigurationResult != null && inspectionConfigurationResult.InspectionID != null)
                            {
                                await CloseAndSelectItems(new List<BasicContainerItemViewModel>() { new BasicContainerItemViewModel() {
                                    ID = inspectionConfigurationResult.InspectionID.GetValueOrDefault(),
                                    UniqueID = inspectionConfigurationResult.InspectionUniqueID,
                                } });
                            }
                            break;
                        default:
                            // Null and the capital work kinds, which have no create path, stop
                            // here. A positive module type is created in its own category, so its
                            // Category must be set for the cast below.
                            if ((SelectedItemType?._id).GetValueOrDefault() <= 0) { break; }
                            var editInspectionTabViewModelArguments = new EditInspectionTabViewModelArguments
                            {
                                RegionID = _regionID,
                                ContractID = _contractID,
                                ContainerInspectionID = _containerInspectionID,
                                InspectionType = SelectedItemType,
                                InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory)SelectedItemType.Category.Value,
                                AssetTypeIDs = SelectedAssetType != null ? new List<int>() { SelectedAssetType._id } : null,
                            };
                            var inspectionItemResult = await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(editInspectionTabViewModelArguments);
                            if (inspectionItemResult != null && inspectionItemResult.InspectionID != null)
                            {
                                await CloseAndSelectItems(new List<BasicContainerItemViewModel>() { new BasicContainerItemViewModel() {
                                    ID = inspectionItemResult.InspectionID.GetValueOrDefault(),
                                    UniqueID = inspectionItemResult.InspectionUniqueID,
                                } });
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns a job search screen result into a list filter for the given kind. Unanswered
        /// statuses count as checked, and when all four are explicitly unchecked, noneChecked makes
        /// everything show. So Open false with the rest false sets noneChecked and shows all, while
        /// Open null with the rest false shows only open items.
        /// </summary>
        private JobAndCapitalWorkFilter BuildJobFilter(List<int> notAssetIds, List<int> notCouncilIds, JobSearchViewModelResult jobSearchResult, ContainerItemType itemType, List<int> excludeIDs)
        {
            var showOpen = jobSearchResult.Open ?? true;
            var showApproved = jobSearchResult.Approved ?? true;
            var showCompleted = jobSearchResult.Completed ?? true;
            var showNoAction = jobSearchResult.NoActionRequired ?? true;
            var noneChecked = !showOpen && !showApproved && !showCompleted && !showNoAction;

            List<JobTypeSubFilter> jobTypeFilters = null;
            // A chosen single job type filter is copied on its own. Otherwise, unless the search
            // asked for capital works only, copies of every filter built in Initialize are used.
            // Copying keeps the flag changes below out of _jobTypeFilters and out of the search
            // result.
            if (jobSearchResult.SelectedJobTypeFilter != null)
            {
                jobTypeFilters = new List<JobTypeSubFilter>() { jobSearchResult.SelectedJobTypeFilter.Copy() };
            }
            else if (jobSearchResult.ShowOnlyCapitalWorks != true)
            {
                jobTypeFilters = _jobTypeFilters.ConvertAll(jt => jt.Copy());
            }

            // The searched ID goes to JobId for jobs and to CapitalWorkId for both capital kinds,
            // and also to CapitalWorkTaskId for tasks. Capital work Open and In Progress both
            // follow the Open answer. Company and contract pairs come from allowed intercompany
            // entries. The assigned-user restriction keeps the field's previous user ID when
            // others may be viewed, and otherwise uses App.UserID. The saved answers store null as
            // false and fill the next search. Job type filters apply to jobs and tasks only, and
            // excluded IDs go only to the list for the given kind.
            var jobFilters = new JobAndCapitalWorkFilter()
            {
                JobId = itemType == ContainerItemType.Job ? jobSearchResult.JobOrCapitalWorkId : null,
                CapitalWorkId = itemType != ContainerItemType.Job ? jobSearchResult.JobOrCapitalWorkId : null,
                CapitalWorkTaskId = itemType == ContainerItemType.CapitalWorkTask ? jobSearchResult.JobOrCapitalWorkId : null,
                RegionId = jobSearchResult.RegionId,
                ContractId = jobSearchResult.ContractId,
                AssetTypeId = jobSearchResult.AssetTypeId,
                AssetId = jobSearchResult.AssetId,
                ActivityCategoryId = jobSearchResult.ActivityCategoryId,
                ActivityId = jobSearchResult.ActivityId,
                InterventionId = jobSearchResult.InterventionId,
                RelatedSystemUserId = jobSearchResult.SystemUserId,
                JobAssignedToCompanyId = jobSearchResult.CompanyId,
                ShowCapitalWorksOpen = (showOpen || noneChecked) && itemType != ContainerItemType.Job,
                ShowCapitalWorksInProgress = (showOpen || noneChecked) && itemType != ContainerItemType.Job,
                ShowCapitalWorksCompleted = (showCompleted || noneChecked) && itemType != ContainerItemType.Job,
                CreatedDateFrom = jobSearchResult.DateCreatedFrom?.ToLong(),
                CreatedDateTo = jobSearchResult.DateCreatedTo?.ToLong(),
                NotCouncilIds = notCouncilIds,
                NotAssetIds = notAssetIds,
                JobCompanyIdContractIds = _jobAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).
                                          ToList().ConvertAll(branch => new CompanyIdContractId() { CompanyId = branch.CompanyId, ContractId = branch.ContractId }),
                JobAssignedToMyCompanyOnly = !_jobAllowedToViewOtherCompanies ? true : default(bool?),
                JobAssignedToUserId = _jobAllowedToViewOthers ? _jobFilter.JobAssignedToUserId : App.UserID,
                CapitalWorkCompanyIdContractIds = _capitalWorksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).
                                          ToList().ConvertAll(branch => new CompanyIdContractId() { CompanyId = branch.CompanyId, ContractId = branch.ContractId }),
                CapitalWorkTasksCompanyIdContractIds = _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).
                                          ToList().ConvertAll(branch => new CompanyIdContractId() { CompanyId = branch.CompanyId, ContractId = branch.ContractId }),
                CapitalWorkAssignedToMyCompanyOnly = !_capitalWorksAllowedToViewOtherCompanies ? true : default(bool?),
                CapitalWorkAssignedToUserId = _capitalWorksAllowedToViewOthers ? _capitalWorkFilter.CapitalWorkAssignedToUserId : App.UserID,
                SavedOpenSearch = jobSearchResult.Open ?? default,
                SavedApprovedSearch = jobSearchResult.Approved ?? default,
                SavedCompletedSearch = jobSearchResult.Completed ?? default,
                SavedNoActionSearch = jobSearchResult.NoActionRequired ?? default,
                SavedJobTypeFilter = jobSearchResult.SelectedJobTypeFilter,
                SavedShowOnlyCapitalWorksSearch = itemType != ContainerItemType.Job,
                ArchivedAssetData = jobSearchResult.ArchivedAssetData,
                JobTypeFilters = itemType != ContainerItemType.CapitalWork ? jobTypeFilters : null,
                NotJobIDs = itemType == ContainerItemType.Job ? excludeIDs : null,
                NotCapitalWorkIDs = itemType == ContainerItemType.CapitalWork ? excludeIDs : null,
                NotCapitalWorkTaskIDs = itemType == ContainerItemType.CapitalWorkTask ? excludeIDs : null,
            };

            // The per-type flags taken from settings are replaced by the search answers. Submitted
            // and Future follow Open.
            if (jobFilters.JobTypeFilters != null)
            {
                jobFilters.JobTypeFilters.ForEach(jt =>
                {
                    jt.ShowOpen = showOpen || noneChecked;
                    jt.ShowSubmitted = showOpen || noneChecked;
                    jt.ShowFuture = showOpen || noneChecked;
                    jt.ShowApproved = showApproved || noneChecked;
                    jt.ShowCompleted = showCompleted || noneChecked;
                    jt.ShowNoAction = showNoAction || noneChecked;
                });
            }

            return jobFilters;
        }

        public string SelectedAssetTypeName
        {
            get
            {
                return SelectedAssetType?.Name;
            }
        }

        public ICommand AssetTypeSelectedCommand
        {
            get
            {
                return new MvxCommand<AssetType>(AssetTypeSelected);
            }
        }

        public void AssetTypeSelected(AssetType assetType)
        {
            SelectedAssetType = assetType;
        }

        public List<AssetType> AssetTypes
        {
            get
            {
                return _assetTypes;
            }
            set
            {
                SetProperty(ref _assetTypes, value);
                // AssetTypeArray is derived from this list, so its change is raised too.
                RaisePropertyChanged(() => AssetTypeArray);
            }
        }

        public AssetType[] AssetTypeArray
        {
            get
            {
                // Returns null rather than throwing when the list has been set to null.
                return _assetTypes?.ToArray();
            }
        }

        public int NewExistingItemInt
        {
            get
            {
                return _newExistingItemInt;
            }
            set
            {
                // The toggle, the button text and the add button's visibility all read this value,
                // so each one is raised.
                SetProperty(ref _newExistingItemInt, value);
                RaisePropertyChanged(() => ShowAssetTypes);
                RaisePropertyChanged(() => ShowAddButton);
                RaisePropertyChanged(() => AddItemButtonText);
                RaisePropertyChanged(() => ExistingSelected);
                RaisePropertyChanged(() => NewSelected);
            }
        }

        public bool ExistingSelected
        {
            get
            {
                return NewExistingItemInt == 0;
            }
        }

        public ICommand ExistingSelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    NewExistingItemInt = 0;
                });
            }
        }

        public bool NewSelected
        {
            get
            {
                return NewExistingItemInt == 1;
            }
        }

        public ICommand NewSelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    NewExistingItemInt = 1;
                });
            }
        }

        public bool ShowAssetTypes
        {
            get
            {
                // Asset types are offered only when creating a job or an inspection of the fixed
                // Inspection kind.
                return SelectedItemType != null && _newExistingItemInt == 1 && new List<int?>() { (int)ContainerItemType.Job, (int)ContainerItemType.Inspection }.Contains(SelectedItemType?._id);
            }
        }

        public bool ShowAddButton
        {
            get
            {
                // Hidden until a type is chosen, and always shown for Existing. For New it needs
                // an asset type, except for positive module types, which are created without one.
                // The capital work kinds are forced to Existing, so they always show it.
                return SelectedItemType != null && (_newExistingItemInt == 0 || SelectedAssetType != null || SelectedItemType?._id > 0);
            }
        }

        public Func<Task> PopulateAssetTypeFunction
        {
            get
            {
                return async () =>
                {
                    // Loads without forcing, so a list that already has entries is kept.
                    await PopulateAssetType(reload: false);
                };
            }
        }

        public async Task PopulateAssetType(bool reload)
        {
            // Loads only when a reload is asked for or the list is empty, and only for the Job and
            // Inspection kinds; other kinds keep the current list. A single returned type is
            // selected at once, and a previous selection missing from the new list is cleared.
            if (reload || AssetTypes.Count == 0)
            {
                if (SelectedItemType?._id == (int)ContainerItemType.Inspection)
                {
                    AssetTypes = await _assetTypeService.AssetTypesForCreatingAssetInspections(_contractID, true, null, null);
                }
                else if (SelectedItemType?._id == (int)ContainerItemType.Job)
                {
                    AssetTypes = await _assetTypeService.AssetTypesForCreatingJobs(_contractID, null ,null);
                }
                if (AssetTypes.Count == 1)
                {
                    AssetTypeSelected(AssetTypes[0]);
                }
                if (SelectedAssetType != null && !AssetTypes.Any(inspectionType => inspectionType._id == SelectedAssetType._id))
                {
                    SelectedAssetType = null;
                }
            }
        }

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

        public string ItemTypeTitle
        {
            get
            {
                // With no container type the screen is in child mode and asks which custom module
                // type to add into.
                if (_containerInspectionType == null)
                {
                    return "Which custom module type would you like to add to?";
                }
                else
                {
                    return "What do you want to add?";
                }
            }
        }

        public string ItemTypePlaceholder
        {
            get
            {
                if (_containerInspectionType == null)
                {
                    return "Please select a custom module type";
                }
                else
                {
                    return "Job, Inspection, etc.";
                }
            }
        }
    }
}
