/*
 * Loads one capital work record and presents it for viewing and field editing: an overview list,
 * type and description, asset details, chainage range and length, task summary counts, map items
 * for the work and its tasks, field-log task groups, and photos. MvvmCross calls Prepare with the
 * arguments and then Initialize. Initialize reads the photo permission, loads the work from the
 * passed object or by ID, and sets up the map only if loading placed any items on it.
 * LoadCapitalWork runs its helpers in a fixed order, because later steps read the Asset, AssetType
 * and task list set by earlier ones. Edits in task groups raise ValueChanged, which runs a partial
 * validation and sets Changed. Save runs the full validation, saves each group, pushes changed
 * values to the asset, and returns the work for upload.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Point = NetTopologySuite.Geometries.Point;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Passes itself as the ITasksHandler when task groups are built in
    /// LoadFieldsAndActionsForCapitalWork, so the Tasks* option properties below are read from this
    /// instance.
    /// </summary>
    public class CapitalWorkDetailViewModel : MvxViewModel<CapitalWorkViewArguments, CapitalWorkViewResult>, ITasksHandler
    {
        /// <summary>
        /// Used as the log source name and, with the next two fields, as the text ShowAlert shows
        /// when the overview or the whole load fails.
        /// </summary>
        private static readonly string LogName = nameof(CapitalWorkDetailViewModel);
        private static readonly string StandardErrorTitle = "An error occurred";
        private static readonly string StandardErrorMessage = "We were unable to load the Capital Work details. Please contact support if this error persists.";
        
        private readonly IAssetService _assetService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly ICapitalWorkService _capitalWorkService;
        private readonly IWritableRepositoryAsync<CapitalWorkAction> _capitalWorkActionRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkActionReferenceItem> _capitalWorkActionReferenceItemRepository;
        private readonly IReadableRepositoryAsync<CapitalWorkFieldLog> _capitalWorkFieldLogRepository;
        private readonly ICapitalWorkTaskService _capitalWorkTaskService;
        private readonly IWritableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        private readonly IWritableRepositoryAsync<Client> _clientRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly IImagePickerService _imagePickerService;
        private readonly IImageService _imageService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPhotoService _photoService;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly ITaskService _taskService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Set by Prepare and read by Initialize, so Initialize depends on Prepare having run
        /// first.
        /// </summary>
        private CapitalWorkViewArguments _parameter;
        /// <summary>
        /// Null until LoadCapitalWork assigns it as its first step. Completed, ViewPhotos,
        /// AddPhoto, the load helpers and Save all read it directly.
        /// </summary>
        private CapitalWorkWithWkb _capitalWork;
        /// <summary>
        /// Fetched in Initialize before the load, so LoadFieldsAndActionsForCapitalWork passes the
        /// permission through to the task groups it builds.
        /// </summary>
        private bool _canEditPhotos;
        
        /// <summary>
        /// Called by a tap on a task map item, with that task's _id. While it is unset, taps do
        /// nothing.
        /// </summary>
        public Func<int, Task> OpenTaskFunction;

        /// <summary>
        /// Raised at the end of Initialize, after InitializeCompleted has been set to true.
        /// </summary>
        public event EventHandler DetailInitializeCompleted;
        /// <summary>
        /// Raised only by a failed Validate, always with Valid = false. A successful validation
        /// raises nothing.
        /// </summary>
        public event EventHandler<ValidatedEventArgs> Validated;

        /// <summary>
        /// A plain List, so LoadOverview raises the property change itself after appending to it.
        /// </summary>
        public List<OverviewItem> OverviewItems { get; } = new List<OverviewItem>();
        public MapViewModel MapViewModel { get; } = new MapViewModel { ShowFollowMeOption = true, RememberFollowMe = false, NavigateEnabled = true };
        
        private string _invalidMessage;
        private bool _invalidDisplayed;
        private bool _initializeCompleted;
        private bool _hasEditableFields;

        private string _title;
        
        private DatabaseValue.Carriageway? _selectedCarriageway;
        private string _capitalWorkTypeName;
        private string _tdiRange;
        private string _descriptionName;
        private string _descriptionDetail;
        private bool _isVisibleLocation;
        private bool _isVisibleAssetDetails;
        private AssetWithContractRoad _asset;
        private bool _isVisibleAssetCodeAndAssetName;
        private bool _isAssetLinear;
        private string _tdiLength;
        /// <summary>
        /// Nullable so it stays null until LoadCapitalWork sets it from the task-view permission.
        /// </summary>
        private bool? _isVisibleTaskSummary;
        private string _notStartedTask;
        private string _overdueTask;
        private string _completedTask;
        private string _inProgressTask;
        /// <summary>
        /// The constructors hook CollectionChanged on this instance so that TasksVisible is
        /// re-raised whenever groups are added or cleared.
        /// </summary>
        private ThreadSafeObservableCollection<TaskGroupViewModel> _taskGroups = new ThreadSafeObservableCollection<TaskGroupViewModel>();
        private bool _tasksAllExpanded = true;
        private MvxObservableCollection<Photo> _photos = new MvxObservableCollection<Photo>();
        /// <summary>
        /// Holds a fraction between 0 and 1, not a percentage. LoadTaskSummary sets it, for example
        /// 3 completed of 4 tasks gives 0.75.
        /// </summary>
        private float _taskCompletePercentage;
        private bool _bothDirections;

        /// <summary>
        /// Set to true by any task group value change and never reset in this class.
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// Set only after AddPhoto has finished saving without an exception.
        /// </summary>
        public bool PhotosChanged { get; set; }
        /// <summary>
        /// This value and the next are copied from the last failed validation. A successful
        /// Validate leaves them unchanged.
        /// </summary>
        public int? InvalidTaskGroupIndex { get; set; }
        public int? InvalidTaskIndex { get; set; }

        /// <summary>
        /// A new command instance is built on every read of the property.
        /// </summary>
        public ICommand ViewPhotosCommand => new MvxAsyncCommand(ViewPhotos);
        public ICommand AddPhotoCommand => new MvxAsyncCommand(AddPhoto);

        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }

        public bool InitializeCompleted
        {
            get => _initializeCompleted;
            set => SetProperty(ref _initializeCompleted, value);
        }

        public bool HasEditableFields
        {
            get => _hasEditableFields;
            set => SetProperty(ref _hasEditableFields, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public DatabaseValue.Carriageway? SelectedCarriageway
        {
            get => _selectedCarriageway;
            set
            {
                // Also raises the derived name and chainage visibility, because both are computed
                // from this value.
                SetProperty(ref _selectedCarriageway, value);
                RaisePropertyChanged(() => SelectedCarriagewayName);
                RaisePropertyChanged(() => IsVisibleChainageDetails);
            }
        }

        public ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups
        {
            get => _taskGroups;
            set => SetProperty(ref _taskGroups, value);
        }

        public bool TasksAllExpanded
        {
            get => _tasksAllExpanded;
            set
            {
                // Each group is updated before the backing field is stored, so groups are pushed
                // to the new state even when the value is unchanged.
                foreach (var taskGroup in TaskGroups) taskGroup.Expanded = value;
                
                SetProperty(ref _tasksAllExpanded, value);
                RaisePropertyChanged(() => ExpandCollapseAllLabel);
            }
        }

        /// <summary>
        /// Shows the action the button will take: "Collapse All" while everything is expanded.
        /// </summary>
        public string ExpandCollapseAllLabel => TasksAllExpanded ? "Collapse All" : "Expand All";

        public ICommand ExpandCollapseAllTaskGroupsCommand => new MvxCommand(() => TasksAllExpanded = !TasksAllExpanded);

        /// <summary>
        /// Not tied to collection events. LoadFieldsAndActionsForCapitalWork raises it after
        /// reloading the groups.
        /// </summary>
        public bool ShowExpandCollapseAll => TaskGroups.Count > 1;

        public bool TasksVisible => TaskGroups.Any();

        /// <summary>
        /// True when a carriageway is set or a length text was produced, so either one shows the
        /// chainage section.
        /// </summary>
        public bool IsVisibleChainageDetails => SelectedCarriageway != null || !string.IsNullOrWhiteSpace(TDILength);

        /// <summary>
        /// Maps Forward and Reverse to their terminology abbreviations. A null carriageway or any
        /// other value gives an empty string.
        /// </summary>
        public string SelectedCarriagewayName => SelectedCarriageway == DatabaseValue.Carriageway.Forward ? _termService.GetTerminology(TerminologyKey.ForwardAbbreviation) : SelectedCarriageway == DatabaseValue.Carriageway.Reverse ? _termService.GetTerminology(TerminologyKey.ReverseAbbreviation) : string.Empty;

        public string CapitalWorkTypeName
        {
            get => _capitalWorkTypeName;
            set => SetProperty(ref _capitalWorkTypeName, value);
        }

        public string TDIRange
        {
            get => _tdiRange;
            set => SetProperty(ref _tdiRange, value);
        }

        public string DescriptionName
        {
            get => _descriptionName;
            set => SetProperty(ref _descriptionName, value);
        }

        public string DescriptionDetail
        {
            get => _descriptionDetail;
            set
            {
                SetProperty(ref _descriptionDetail, value);
                RaisePropertyChanged(() => DescriptionDetail);
            }
        }

        /// <summary>
        /// Computed, and re-raised only from the IsVisibleLocation setter. It is true when the work
        /// has an asset or the map has items.
        /// </summary>
        public bool IsVisibleAsset => _capitalWork?.AssetID != null || IsVisibleLocation;

        public bool IsVisibleLocation
        {
            get => _isVisibleLocation;
            set
            {
                SetProperty(ref _isVisibleLocation, value);
                RaisePropertyChanged(() => IsVisibleAsset);
            }
        }

        public bool IsVisibleAssetDetails
        {
            get => _isVisibleAssetDetails;
            set => SetProperty(ref _isVisibleAssetDetails, value);
        }

        public AssetWithContractRoad Asset
        {
            get => _asset;
            set
            {
                SetProperty(ref _asset, value);
                RaisePropertyChanged(() => AssetCodeAndAssetName);
            }
        }

        /// <summary>
        /// Null when no Asset is loaded. LoadCapitalWork uses it to decide
        /// IsVisibleAssetCodeAndAssetName.
        /// </summary>
        public string AssetCodeAndAssetName => Asset?.ToString()?.Trim();

        /// <summary>
        /// Raises no change notification. LoadCapitalWork sets it, and its _id (0 when null) is
        /// passed into task grouping.
        /// </summary>
        public AssetType AssetType { get; set; }

        public bool IsVisibleAssetCodeAndAssetName
        {
            get => _isVisibleAssetCodeAndAssetName;
            set => SetProperty(ref _isVisibleAssetCodeAndAssetName, value);
        }

        public bool IsAssetLinear
        {
            get => _isAssetLinear;
            set => SetProperty(ref _isAssetLinear, value);
        }

        public string TDILength
        {
            get => _tdiLength;
            set
            {
                SetProperty(ref _tdiLength, value);
                RaisePropertyChanged(() => IsVisibleChainageDetails);
            }
        }

        /// <summary>
        /// Null until load. After that it holds the result of the "Capital Work Task" / "Device -
        /// View" permission check.
        /// </summary>
        public bool? IsVisibleTaskSummary
        {
            get => _isVisibleTaskSummary;
            set => SetProperty(ref _isVisibleTaskSummary, value);
        }

        public string NotStartedTask
        {
            get => _notStartedTask;
            set => SetProperty(ref _notStartedTask, value);
        }

        public string OverdueTask
        {
            get => _overdueTask;
            set => SetProperty(ref _overdueTask, value);
        }

        public string CompletedTask
        {
            get => _completedTask;
            set => SetProperty(ref _completedTask, value);
        }

        public string InProgressTask
        {
            get => _inProgressTask;
            set => SetProperty(ref _inProgressTask, value);
        }

        public MvxObservableCollection<Photo> Photos
        {
            get => _photos;
            set 
            {
                SetProperty(ref _photos, value);
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            }
        }

        /// <summary>
        /// Pluralises on the count: 1 gives "View 1 Photo", while 0 or 3 give "View 0 Photos" and
        /// "View 3 Photos".
        /// </summary>
        public string ViewPhotoLabelText
        {
            get
            {
                var plural = _photos.Count == 1 ? string.Empty : "s";
                return $"View {_photos.Count} Photo{plural}";
            }
        }

        /// <summary>
        /// Formats with n0, which rounds to whole numbers with group separators, so 12500 shows as
        /// "Area 12,500m²" under a culture that groups with commas. Gives an empty string when no
        /// work is loaded or Area is null.
        /// </summary>
        public string AreaDescription => _capitalWork?.Area == null ? "" : $"Area {_capitalWork.Area:n0}m²";

        public bool HasPhotos => _photos.Count > 0;

        public float TaskCompleteProgress
        {
            get => _taskCompletePercentage;
            set => SetProperty(ref _taskCompletePercentage, value);
        }

        public bool BothDirections
        {
            get => _bothDirections;
            set => SetProperty(ref _bothDirections, value);
        }
        /// <summary>
        /// Reads _capitalWork without a null check, so it is only usable after a load.
        /// SetActualFinish turns it true.
        /// </summary>
        public bool Completed => _capitalWork.ActualFinish.HasValue;

        public Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; set; }
        /// <summary>
        /// Fixed answers for the task handler: clear and photo buttons are shown, while the job
        /// button and notify-expert are off.
        /// </summary>
        public bool TasksShowClearButton => true;
        public bool TasksShowPhotoButton => true;
        public bool TasksShowJobButton => false;
        public bool TasksEnableNotifyExpert => false;

        /// <summary>
        /// Resolves every dependency from the MvvmCross IoC container. Its tail wiring of Photos
        /// and TaskGroups is repeated in the injecting constructor, so a change to one belongs in
        /// both.
        /// </summary>
        public CapitalWorkDetailViewModel()
        {
            // For creating and resolving via mvx
            _assetService = Mvx.IoCProvider.Resolve<IAssetService>();
            _assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
            _assetWithContractRoadService = Mvx.IoCProvider.Resolve<IAssetWithContractRoadService>();
            _capitalWorkService = Mvx.IoCProvider.Resolve<ICapitalWorkService>();
            _capitalWorkActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkAction>>();
            _capitalWorkActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkActionReferenceItem>>();
            _capitalWorkFieldLogRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkFieldLog>>();
            _capitalWorkTaskService = Mvx.IoCProvider.Resolve<ICapitalWorkTaskService>();
            _capitalWorkTypeRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkType>>();
            _clientRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Client>>();
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            _fileService = Mvx.IoCProvider.Resolve<IFileService>();
            _imagePickerService = Mvx.IoCProvider.Resolve<IImagePickerService>();
            _imageService = Mvx.IoCProvider.Resolve<IImageService>();
            _locationTrackingService = Mvx.IoCProvider.Resolve<ILocationTrackingService>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();
            _mediaService = Mvx.IoCProvider.Resolve<IMediaService>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            _photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            _systemUserRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SystemUser>>();
            _taskService = Mvx.IoCProvider.Resolve<ITaskService>();
            _termService = Mvx.IoCProvider.Resolve<ITerminologyService>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();

            // A fresh collection is assigned before the handler is attached, so adds and clears on
            // this instance update the label and HasPhotos.
            Photos = new MvxObservableCollection<Photo>();
            Photos.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            };
            TaskGroups.CollectionChanged += (sender, e) => RaisePropertyChanged(() => TasksVisible);
        }

        /// <summary>
        /// Takes every dependency as a parameter, then does the same collection wiring as the
        /// parameterless constructor.
        /// </summary>
        public CapitalWorkDetailViewModel(
            IAssetService assetService,
            IReadableRepositoryAsync<AssetType> assetTypeRepository,
            IAssetWithContractRoadService assetWithContractRoadService,
            ICapitalWorkService capitalWorkService,
            IWritableRepositoryAsync<CapitalWorkAction> capitalWorkActionRepository,
            IWritableRepositoryAsync<CapitalWorkActionReferenceItem> capitalWorkActionReferenceItemRepository,
            IReadableRepositoryAsync<CapitalWorkFieldLog> capitalWorkFieldLogRepository,
            ICapitalWorkTaskService capitalWorkTaskService,
            IWritableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository,
            IWritableRepositoryAsync<Client> clientRepository,
            IDbSettingService dbSettingService,
            IFileService fileService,
            IImagePickerService imagePickerService,
            IImageService imageService,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMediaService mediaService,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPhotoService photoService,
            IWritableRepositoryAsync<SystemUser> systemUserRepository,
            ITaskService taskService,
            ITerminologyService termService,
            IUserDialogs userDialogService)
        {
            _assetService = assetService;
            _assetTypeRepository = assetTypeRepository;
            _assetWithContractRoadService = assetWithContractRoadService;
            _capitalWorkService = capitalWorkService;
            _capitalWorkTaskService = capitalWorkTaskService;
            _capitalWorkActionRepository = capitalWorkActionRepository;
            _capitalWorkActionReferenceItemRepository = capitalWorkActionReferenceItemRepository;
            _capitalWorkFieldLogRepository = capitalWorkFieldLogRepository;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _clientRepository = clientRepository;
            _dbSettingService = dbSettingService;
            _fileService = fileService;
            _imageService = imageService;
            _imagePickerService = imagePickerService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _mediaService = mediaService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _photoService = photoService;
            _systemUserRepository = systemUserRepository;
            _taskService = taskService;
            _termService = termService;
            _userDialogService = userDialogService;
            
            Photos = new MvxObservableCollection<Photo>();
            Photos.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            };
            TaskGroups.CollectionChanged += (sender, e) => RaisePropertyChanged(() => TasksVisible);
        }

        public override void Prepare(CapitalWorkViewArguments parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Built from CapitalWorkID even when a CapitalWork object was passed. A null ID leaves
            // the title ending after "Edit Capital Work ".
            Title = $"Edit Capital Work {_parameter.CapitalWorkID}";

            // Checked before loading, because the task groups built during the load receive this
            // flag.
            _canEditPhotos = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - Edit Photos");

            // A passed object takes precedence over an ID. When both are null nothing loads and
            // IsVisibleLocation stays false, so the map is skipped.
            if (_parameter.CapitalWork != null)
            {
                await LoadCapitalWork(_parameter.CapitalWork);
            }
            else if (_parameter.CapitalWorkID != null)
            {
                await LoadCapitalWork(_parameter.CapitalWorkID.Value);
            }

            // The work and task map items were already added during the load, so the map is only
            // initialized when there is something to show.
            if (IsVisibleLocation)
            {
                MapViewModel.ContractID = _parameter.CapitalWork?.ContractID;
                await MapViewModel.Initialize();
                // Not awaited, so custom layers load in the background while Initialize finishes.
                MapViewModel.LoadCustomLayers().DoNotAwait();
                await (MapViewModel?.SetLocationInfoVisible());
            }
            
            // Errors inside LoadCapitalWork(CapitalWorkWithWkb) are caught there, so this still
            // runs after an error alert. An exception from the service in the by-ID overload would
            // skip it.
            InitializeCompleted = true;
            DetailInitializeCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Marks the work finished, so Completed becomes true, and locks every task group against
        /// editing. Does nothing before a work is loaded.
        /// </summary>
        public void SetActualFinish(long actualFinish)
        {
            if (_capitalWork == null) return;

            _capitalWork.ActualFinish = actualFinish;
            // Copies the groups into a list first, then sets CanEdit on each one.
            TaskGroups.ToList().ForEach(tg => tg.CanEdit = false);
        }

        /// <summary>
        /// Looks up the creator, the supervisor and the client. Builds the rows in a fixed order:
        /// creator, supervisor, then optional client and reference rows, then planned start and
        /// finish. A missing user shows "Unknown" and a missing date shows "no date set".
        /// </summary>
        private async Task LoadOverview(CapitalWorkWithWkb capitalWork)
        {
            try
            {
                var createdUser = await _systemUserRepository.FindAsync(capitalWork.CreatedUserID);
                var siteSupervisor = await _systemUserRepository.FindAsync(capitalWork.SupervisorUserID);
                var client = await _clientRepository.FindAsync(capitalWork.ClientID);

                // Rows are collected in a local list and appended only after every lookup has
                // finished, so a failed lookup adds no partial rows.
                var temp = new List<OverviewItem>
                {
                    new OverviewItem{ Label = "Job created by", Value = createdUser == null ? "Unknown" : $"{createdUser.Firstname} {createdUser.Lastname}" },
                    new OverviewItem{ Label = "Site Supervisor is", Value = siteSupervisor == null ? "Unknown" : $"{siteSupervisor.Firstname} {siteSupervisor.Lastname}" }
                };

                if (client?.Name != null) temp.Add(new OverviewItem { Label = "Client is", Value = client?.Name });
                if (!string.IsNullOrWhiteSpace(capitalWork.ClientReference)) temp.Add(new OverviewItem { Label = "Ref No.", Value = capitalWork.ClientReference });
                if (!string.IsNullOrWhiteSpace(capitalWork.OtherReference)) temp.Add(new OverviewItem { Label = "Reference is", Value = capitalWork.OtherReference });

                // Dates come from Unix time and are formatted as day without a leading zero,
                // abbreviated month and four-digit year.
                temp.AddRange(new[]
                {
                    new OverviewItem{ Label = "Planned to commence on", Value = TimeUtility.DateFromUnixTime(capitalWork.PlannedStart)?.ToString("d MMM yyyy") ?? "no date set" },
                    new OverviewItem{ Label = "Planned to finish by", Value = TimeUtility.DateFromUnixTime(capitalWork.PlannedFinish)?.ToString("d MMM yyyy") ?? "no date set" }
                });

                OverviewItems.AddRange(temp);

                await RaisePropertyChanged(() => OverviewItems);
            }
            catch (Exception ex)
            {
                // The exception is swallowed here after logging and alerting, so LoadCapitalWork
                // carries on with the rest of the load.
                await _logService.AddLog(LogLevel.Critical, LogName, $"Error loading overview for capital work {capitalWork._id}", ex);
                ShowAlert(StandardErrorTitle, StandardErrorMessage, false);
            }
        }

        /// <summary>
        /// Opens the gallery scoped to this work by table name, _id and UniqueID, passing the edit
        /// permission. The gallery's result is not used.
        /// </summary>
        private async Task ViewPhotos()
        {
            var passParams = new PhotoGalleryArguments
            {
                SourceTable = "CapitalWork",
                SourceIds = new List<int> { _capitalWork._id },
                SourceUniqueIds = new List<string> { _capitalWork.UniqueID },
                CanEditPhotos = _canEditPhotos
            };

            await _navigationService.Navigate<PhotoGalleryViewModel, PhotoGalleryArguments, PhotoGalleryResult>(passParams);
        }

        /// <summary>
        /// A cancelled pick returns silently. A pick that was not cancelled but has no streams is
        /// logged and alerted. Otherwise the photos are saved as Before photos, and each saved
        /// photo is added to Photos, which refreshes the label and HasPhotos.
        /// </summary>
        private async Task AddPhoto()
        {
            try
            {
                var result = await _imagePickerService.GetImage(80);
                if (result.Cancelled) return;
                if (result.ImageStreams.IsNullOrEmpty())
                {
                    await _logService.AddLog(LogLevel.Critical, LogName, "Failed to add image, but not cancelled.");
                    _userDialogService.Alert("We weren't able to add your image.  Please reopen the job and try again.", "Unable to add image");
                    return;
                }

                await _photoService.SavePhotos(result.ImageStreams, "CapitalWork", _capitalWork._id, _capitalWork.UniqueID, result.TakenFromCamera, DatabaseValue.PhotoType.Before, async (photo) =>
                {
                    Photos.Add(photo as Photo);
                });

                // Reached only when SavePhotos completes without throwing, so a failed save leaves
                // the flag unchanged.
                PhotosChanged = true;
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(CapitalWorkDetailViewModel), "Unable to save image.", ex);
                _userDialogService.Alert("We weren't able to save your image.  Please reopen the job and try again.", "Unable to save image");
            }
        }

        /// <summary>
        /// When closeAfter is true, dismissing the alert closes this view model. All shown callers
        /// pass false.
        /// </summary>
        private void ShowAlert(string title, string message, bool closeAfter)
        {
            var alertConfig = new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = closeAfter ? () => _navigationService.Close(this) : null
            };
            _userDialogService.Alert(alertConfig);
        }

        /// <summary>
        /// Chooses the map's navigation target. A Point is used as is, a LineString gives its first
        /// vertex, a MultiLineString gives the first vertex of its first line, and a Polygon gives
        /// its centroid. Any other type, or null, leaves the target unset.
        /// </summary>
        private void SetNavigationLocation(Geometry locationGeometry)
        {
            Coordinate coordinate = null;
            switch (locationGeometry)
            {
                case Point point:
                    coordinate = point.Coordinate;
                    break;
                
                case LineString lineString:
                    coordinate = lineString.Coordinates[0];
                    break;
                
                case MultiLineString multiLineString:
                    coordinate = multiLineString.Geometries[0].Coordinates[0];
                    break;
                
                case Polygon polygon:
                    coordinate = polygon.Centroid.Coordinate;
                    break;
            }
            
            if (coordinate != null)
            {
                // Geometry Y is mapped to latitude and X to longitude.
                MapViewModel.NavigateToCoordinate = new MvxCoordinates { Latitude = coordinate.Y, Longitude = coordinate.X };
            }
        }

        /// <summary>
        /// Exceptions from GetCapitalWork are not caught here. Only the overload it calls has a
        /// try/catch.
        /// </summary>
        private async Task LoadCapitalWork(int capitalWorkId)
        {
            var capitalWork = await _capitalWorkService.GetCapitalWork(capitalWorkId);
            await LoadCapitalWork(capitalWork);
        }

        /// <summary>
        /// The order of steps matters. Asset and AssetType must be set before
        /// LoadFieldsAndActionsForCapitalWork, which reads them. The task list from LoadTaskSummary
        /// feeds LoadTaskLocations. IsVisibleLocation is computed only after both map loads.
        /// </summary>
        private async Task LoadCapitalWork(CapitalWorkWithWkb capitalWork)
        {
            try
            {
                // Assigned first because every helper below reads the field rather than the
                // argument.
                _capitalWork = capitalWork;
                
                await LoadOverview(_capitalWork);

                // AreaDescription is computed from _capitalWork, so it is raised once the field is
                // set.
                await RaisePropertyChanged(() => AreaDescription);

                var capitalWorkType = await _capitalWorkTypeRepository.FindAsync(_capitalWork.CapitalWorkTypeID);
                
                CapitalWorkTypeName = capitalWorkType?.Name;

                DescriptionName = _capitalWork.Name;
                DescriptionDetail = _capitalWork.Description;

                IsVisibleAssetDetails = _capitalWork.AssetID != null;
                if (IsVisibleAssetDetails)
                {
                    // The cast is sound here because IsVisibleAssetDetails was just set from
                    // AssetID != null.
                    Asset = await _assetWithContractRoadService.WithAssetId((int)_capitalWork.AssetID);

                    if (Asset?.AssetTypeID != null)
                    {
                        // Looked up only when the asset has a type ID. Otherwise AssetType keeps
                        // its previous value, which is null on first load.
                        AssetType = await _assetTypeRepository.FindAsync((int)Asset?.AssetTypeID);
                    }
                }

                // Evaluated after Asset is set, because it trims Asset.ToString().
                IsVisibleAssetCodeAndAssetName = !string.IsNullOrWhiteSpace(AssetCodeAndAssetName);
                // Linear means a carriageway plus at least one chainage bound, From or To.
                IsAssetLinear = _capitalWork.Carriageway != null && (_capitalWork.FromTDI != null || _capitalWork.ToTDI != null);

                SelectedCarriageway = (DatabaseValue.Carriageway?)_capitalWork.Carriageway;

                // Chainage
                var info = string.Empty;
                // Builds the range text in steps. From 100 and To 600 give "<Chainage term> 100 to
                // 600", only From 100 gives "<Chainage term> 100", and neither gives an empty
                // string.
                if ((_capitalWork.FromTDI != null) || (_capitalWork.ToTDI != null))
                {
                    info = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage);
                }
                if (_capitalWork.FromTDI != null)
                {
                    info += $" {_capitalWork.FromTDI}";
                }
                if (_capitalWork.ToTDI != null)
                {
                    info += $" to {_capitalWork.ToTDI}";
                }
                TDIRange = info;
               
                // A null BothDirections is treated as false.
                BothDirections = _capitalWork.BothDirections == true;
                // Only set when both bounds exist. Otherwise TDILength keeps its previous value,
                // which is null on first load.
                if (_capitalWork.FromTDI != null && _capitalWork.ToTDI != null)
                {
                    var length = _capitalWork.ToTDI.Value - _capitalWork.FromTDI.Value;
                    // Lengths over 1000 switch to km with two decimals. 100 to 2600 gives 2500,
                    // shown as "2.50 km total length". 100 to 600 gives "500 m total length", and
                    // exactly 1000 stays "1000 m total length".
                    TDILength = length > 1000 ? $"{((double)length / 1000):0.00} km total length" : $"{length} m total length";
                }

                // Tasks
                var hasTaskListViewAccess = await _permissionsService.IsCompanyAndUserAllowed(capitalWorkType?.CompanyID ?? 0, _capitalWork.ContractID, "Capital Work Task", "Device - View", true, false);
                // Controls only the summary's visibility. The summary counts are still computed
                // below whatever the permission says.
                IsVisibleTaskSummary = hasTaskListViewAccess;

                // The returned list is reused for the task map items, so tasks are fetched once
                // per load.
                var tasks = await LoadTaskSummary();

                await LoadCapitalWorkLocation(capitalWorkType);

                await LoadTaskLocations(capitalWork, capitalWorkType, tasks);

                await LoadFieldsAndActionsForCapitalWork();

                // True when either location step added any item to the map.
                IsVisibleLocation = MapViewModel?.Items?.IsNullOrEmpty() == false;

                // Photos
                Photos.Clear();
                // Cleared and refilled with the active photos for this work. The CollectionChanged
                // handler keeps the label and HasPhotos in step.
                Photos.AddRange((await _photoService.Repository.WhereAsync(photo => photo.SourceTableName == "CapitalWork" && photo.SourceTableID == _capitalWork._id && photo.Status == (int)DatabaseValue.Status.Active)).ToList());
            }
            catch (Exception ex)
            {
                // Uses ?. because the failure may happen before or after _capitalWork is assigned.
                await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to load capital work {_capitalWork?._id}", ex);
                ShowAlert(StandardErrorTitle, StandardErrorMessage, false);
            }
        }

        /// <summary>
        /// The counts overlap. Overdue tasks are also counted as not started or in progress.
        /// Example: A has not started and its planned finish is past, B has started but not
        /// finished, and C is finished. That gives not started 1, overdue 1, in progress 1,
        /// completed 1, and progress 1/3.
        /// </summary>
        public async Task<List<CapitalWorkTaskListItem>> LoadTaskSummary()
        {
            var tasks = await _capitalWorkTaskService.GetCapitalWorkTasks(new CapitalWorkTasksFilter { CapitalWorkId = _capitalWork._id });
                
            var notStartedTasks = tasks.Count(x => x.ActualStart == null);
            NotStartedTask = $"{notStartedTasks} {(notStartedTasks == 1 ? "task is" : "tasks are")} not yet started";

            // Overdue means unfinished with a planned finish at or before the current Unix time.
            // Tasks without a planned finish are never overdue.
            var overDueTasks = tasks.Count(x => x.ActualFinish == null && x.PlannedFinish != null && x.PlannedFinish <= TimeUtility.UnixTime);
            OverdueTask = $"{overDueTasks} {(overDueTasks == 1 ? "task is" : "tasks are")} overdue";
                
            var completedTasks = tasks.Count(x => x.ActualFinish != null);
            CompletedTask = $"{completedTasks} {(completedTasks == 1 ? "task has" : "tasks have")} been completed";

            var inProgressTasks = tasks.Count(x => x.ActualStart != null && x.ActualFinish == null);
            InProgressTask = $"{inProgressTasks} {(inProgressTasks == 1 ? "task is" : "tasks are")} in progress";

            // The cast to float avoids integer division, which would give 0 for 1 of 3.
            TaskCompleteProgress = completedTasks / ((float)tasks.Count);

            return tasks;
        }

        /// <summary>
        /// Runs only when the work has a WKB location. The work's own colour wins over its type's
        /// colour, and the chosen colour is copied onto every split location. The item is stored
        /// under the "CapitalWork" key, and its LocationGeometry then picks the navigation target.
        /// </summary>
        private async Task LoadCapitalWorkLocation(Models.CapitalWorkType capitalWorkType)
        {
            if (_capitalWork.LocationWkb != null)
            {
                CapitalWorkMapItemViewModel mapItem = new CapitalWorkMapItemViewModel { Name = _capitalWork.Name };
                
                var geo = new WKBReader().Read(_capitalWork.LocationWkb);
                SetLocationInMapItemFromGeometry(mapItem, geo);

                if (capitalWorkType?.BackgroundColour != null || _capitalWork?.BackgroundColour != null)
                {
                    if (_capitalWork?.BackgroundColour != null)
                        mapItem.Colour = ColorConverters.FromHex(_capitalWork.BackgroundColour);
                    else
                        mapItem.Colour = ColorConverters.FromHex(capitalWorkType.BackgroundColour);

                    // Sets the chosen colour on every location in the item.
                    mapItem.Locations?.AsParallel().ForAll(l => l.Colour = mapItem.Colour);
                }

                // Dates the map item by the work's planned start.
                mapItem.Date = TimeUtility.DateFromUnixTime(_capitalWork.PlannedStart);

                await MapViewModel.SetItemForKey("CapitalWork", mapItem, false, true);

                SetNavigationLocation(mapItem.LocationGeometry);
            }
        }

        /// <summary>
        /// Creates a map item for each task that has WKB geometry. Colour precedence differs from
        /// the work item: the task's own colour first, then the work's, then the type's. Items are
        /// sent under "CapitalWorkTasks" only when at least one task had geometry. The last
        /// argument is true only when the work itself has no location.
        /// </summary>
        private async Task LoadTaskLocations(CapitalWork capitalWork, Models.CapitalWorkType capitalWorkType, List<CapitalWorkTaskListItem> tasks)
        {
            var taskMapItems = new List<CapitalWorkTaskMapItemViewModel>();
            
            var geometryReader = new WKBReader();
                        
            foreach (var task in tasks)
            {
                if (task.LocationWkb != null)
                {
                    // Each foreach iteration has its own task variable, so every item's tap opens
                    // its own task _id.
                    var taskMapItem = new CapitalWorkTaskMapItemViewModel(task, null, false)
                    {
                        TapActionAsync = async () =>
                        {
                            if (OpenTaskFunction != null)
                            {
                                await OpenTaskFunction.Invoke(task._id);
                            }
                        }
                    };
                    
                    var geo = task.LocationWkb == null ? null : geometryReader.Read(task.LocationWkb);

                    SetLocationInMapItemFromGeometry(taskMapItem, geo);

                    if (task.BackgroundColour != null || capitalWorkType?.BackgroundColour != null || capitalWork?.BackgroundColour != null)
                    {
                        if (task.BackgroundColour != null)
                            taskMapItem.Colour = ColorConverters.FromHex(task.BackgroundColour);
                        else if (capitalWork?.BackgroundColour != null)
                            taskMapItem.Colour = ColorConverters.FromHex(capitalWork.BackgroundColour);
                        else if (capitalWorkType.BackgroundColour != null)
                            taskMapItem.Colour = ColorConverters.FromHex(capitalWorkType.BackgroundColour);

                        taskMapItem.Locations?.AsParallel().ForAll(l => l.Colour = taskMapItem.Colour);
                    }
                        
                    taskMapItems.Add(taskMapItem);
                }
            }
            
            if (!taskMapItems.IsNullOrEmpty()) await MapViewModel.SetItemsForKey("CapitalWorkTasks", taskMapItems, false, _capitalWork.LocationWkb == null);
        }

        /// <summary>
        /// Updates the MapItemViewModel to account for geometries like GeometryColection and Point.
        /// This makes sure that each map item has a location for display on the map but also makes
        /// sure that it maintains the 'true' geometry for reference.
        /// </summary>
        /// <param name="mapItem"></param>
        /// <param name="geometry"></param>
        private void SetLocationInMapItemFromGeometry(IMapItemViewModel mapItem, Geometry geometry)
        {
            // Example: a collection of one LineString and one Point gives three locations, the two
            // members plus a start point for the line. A collection missing either type, a single
            // geometry or null goes to the default branch.
            switch (geometry)
            {
                // where a geometry collection has MORE than one geometry, add them individually,
                // then attempt to add another point based on the beginnnign of the first LineString
                // If this is not done, the MapViewModel is unable to show the start of a LineString for direction.
                case GeometryCollection geoCollection 
                    when geoCollection.Geometries.Length >= 2
                    && geoCollection.Geometries.Any(g => g is LineString)
                    && geoCollection.Geometries.Any(g => g is Point):
                    // add all locations in collection individually
                    mapItem.Locations = geoCollection.Geometries.Select(g => new MapLocation { Geometry = g }).ToList();
                    // create a point on the beginning of the first LineString
                    var polyline = geoCollection.Geometries.First(g => g is LineString) as LineString;
                    mapItem.Locations.Add( new MapLocation{ Geometry = new Point(polyline.StartPoint.Coordinate)});
                    break;
                default:
                    // if it doesn't match the features above, use the original geometry which will be used to create the base location
                    mapItem.LocationGeometry = geometry;
                    break;
            }
        }

        /// <summary>
        /// Selects active field logs for this work's contract that have no work type or a matching
        /// one, and the active actions for this work and their active reference items. It finds the
        /// parent asset's type, builds task groups, hooks their change events and replaces
        /// TaskGroups.
        /// </summary>
        public async Task LoadFieldsAndActionsForCapitalWork()
        {
            // Get the field logs that apply to this capital work
            IEnumerable<ITask> tasks = await _capitalWorkFieldLogRepository.WhereAsync(t => (t.CapitalWorkTypeID == null || t.CapitalWorkTypeID == _capitalWork.CapitalWorkTypeID) && t.ContractID == _capitalWork.ContractID && t.Status == (int)DatabaseValue.Status.Active);

            // Get all actions but these are not inflated yet
            var async = await _capitalWorkActionRepository.WhereAsync(a => a.CapitalWorkID == _capitalWork._id && a.Status == (int)DatabaseValue.Status.Active);
            // Materialised once so the IDs and the TaskID lookup below both use the same snapshot.
            var allActions = async.ToList();
            var allActionIDs = allActions.Select(a => a._id).ToList();

            // Get all action references and set actions on them
            var list = await _capitalWorkActionReferenceItemRepository.WhereAsync(ari => allActionIDs.Contains(ari.CapitalWorkActionID) && ari.Status == (int)DatabaseValue.Status.Active);
            var allActionRefs = list.ToList();
            // Each reference item takes the TaskID of its matching action, or 0 when no action
            // matches.
            allActionRefs.ForEach(ari => ari.TaskID = allActions.FirstOrDefault(a => a._id == ari.ActionID)?.TaskID ?? 0);

            // Determine if there is an asset type to filter field logs by
            int? assetTypeId = null;
            // assetTypeId stays null when the asset has no parent or the lookup returns nothing.
            // In that case field logs are not narrowed by a parent type.
            if (Asset?.AssetParentAssetID != null)
            {
                var assetCores = await _assetService.GetAssetCores(new AssetFilter { AssetIds = new List<int> { (int)Asset.AssetParentAssetID } });
                if (!assetCores.IsNullOrEmpty()) assetTypeId = assetCores[0].AssetTypeID;
            }

            // Group by tasks
            var taskGroups = await TaskViewModel.LoadTasksAndActions<CapitalWorkFieldGroupViewModel>(_capitalWork._id, _capitalWork.UniqueID, true, _canEditPhotos, this, tasks, allActions, allActionRefs, true, TaskGroups, AssetType?._id ?? 0, assetTypeId, false, true, new List<AssetTypeGroupedByName>());
            // Handlers are attached before the groups are added, so any edit after display
            // triggers validation.
            taskGroups?.ForEach(tg => tg.ValueChanged += TaskGroupViewModel_ValueChanged);
            // Clearing then adding raises TasksVisible through the CollectionChanged hook set in
            // the constructor.
            TaskGroups.Clear();
            if (taskGroups != null) TaskGroups.AddRange(taskGroups);
            await RaisePropertyChanged(() => ShowExpandCollapseAll);
            // True only when at least one field log is writable (ReadOnly == 0) and at least one
            // action exists.
            HasEditableFields = tasks.Any(t => t is CapitalWorkFieldLog fieldLog && fieldLog.ReadOnly == 0) && !allActions.IsNullOrEmpty();
        }

        /// <summary>
        /// Runs the partial check passing true, then marks the view as changed whether or not
        /// validation passed.
        /// </summary>
        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            Validate(true);
            Changed = true;
        }

        /// <summary>
        /// Live edits pass true and Save passes false; ITaskService decides what each mode checks.
        /// A null result counts as valid. A failure records the group and task indices, shows the
        /// message and raises Validated. Success clears only the message.
        /// </summary>
        private bool Validate(bool onlyCheckValidNumericValues)
        {
            InvalidDisplayed = false;

            var validation = _taskService.ValidateTasks(_taskGroups, onlyCheckValidNumericValues);

            if (validation?.Valid == false)
            {
                InvalidTaskGroupIndex = validation.InvalidGroupIndex;
                InvalidTaskIndex = validation.InvalidTaskIndex;
                InvalidMessage = validation.InvalidMessage;
                InvalidDisplayed = true;

                Validated?.Invoke(this, new ValidatedEventArgs { Valid = false });
                return false;
            }

            InvalidMessage = null;
            return true;
        }

        /// <summary>
        /// Always returns true, and there is no awaited work in the method.
        /// </summary>
        public async Task<bool> ConfirmSaveNewIfNecessary()
        {
            // No new assets to save
            return true;
        }

        /// <summary>
        /// Returns null when full validation fails. Otherwise it saves each task group under the
        /// work's _id and UniqueID, then pushes changed values to a loaded asset. It returns a
        /// one-item list with the work for upload, or null when no work is loaded.
        /// </summary>
        public async Task<List<ITableUploadable>> Save()
        {
            if (!Validate(false))
            {
                return null;
            }
            
            // Saving tasks after asset may not be complete as we don't want to update the assets
            // unless there is a difference
            if (!_taskGroups.IsNullOrEmpty())
            {
                // Update tasks
                foreach (var tg in _taskGroups)
                {
                    // Groups are saved in TaskGroups order, each one awaited before the next.
                    await tg.SaveTasks(_capitalWork._id, _capitalWork.UniqueID);
                }
                // Update asset where changed
                if (Asset != null)
                {
                    // Changed asset fields are collected across all groups and then written to the
                    // asset under the work's contract.
                    var updateAssetRows = await TaskViewModel.GetChangedAssetFields(Asset.AssetID, _taskGroups.ToList());
                    await TaskViewModel.PushTaskValuesToAsset(Asset.AssetID, updateAssetRows, true, _capitalWork.ContractID);
                }
            }

            // Add / update CapitalWork so that it get sent to the sync service
            return _capitalWork != null ? new List<ITableUploadable> { _capitalWork } : null;
        }
    }
}
