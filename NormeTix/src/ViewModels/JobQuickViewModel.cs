/*
 * Loads one job by id for a read-only quick view and exposes its details as bindable properties:
 * overview rows, comment history, response and classification text, quantity progress, grouped
 * photos and map layers. Prepare stores the navigation arguments, then Initialize subscribes to
 * sync messages, runs LoadJob, initialises the embedded map and fills in public holidays and job
 * types. LoadJob calls its loaders in a fixed order because later steps read state set by earlier
 * ones, and most loaders show an alert that closes the screen when a required record is missing.
 * Photos are fetched lazily: missing thumbnails in the background, full images on tap, with one
 * shared list tracking downloads in flight. Sync upload messages rewrite the job's ids in place
 * when the server assigns new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewLogic.Enumerations;
using Color = System.Drawing.Color;
using IUserDialogs = Acr.UserDialogs.IUserDialogs;
using Job = NormeTix.Models.Job;
using NormeTix.LocalModels;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using NormeTix.Data;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using System.IO;
using System.IO.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Base;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using static NormeTix.DatabaseValue;
using JobType = NormeTix.Models.JobType;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Receives EditJobViewArguments through Prepare; only JobID and JobUniqueID are read from
    /// them, in Initialize.
    /// </summary>
    public class JobQuickViewModel : MvxViewModel<EditJobViewArguments>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly ILogService _logService;
        private readonly IReadableRepositoryAsync<HazardResponse> _hazardResponseRepository;
        private readonly IReadableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IReadableRepositoryAsync<Response> _responseRepository;
        private readonly IReadableRepositoryAsync<Classification> _classificationRepository;
        private readonly IInterventionService _interventionService;
        private readonly IActivityService _activityService;
        private readonly IContractService _contractService;
        private readonly IRegionService _regionService;
        private readonly ICouncilService _councilService;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IWritableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IPointService _pointService;
        private readonly IReadableRepositoryAsync<JobLog> _jobLogRepository;
        private readonly IReadableRepositoryAsync<Unit> _unitRepository;
        /// <summary>
        /// _pathService and _fileService are both IFileService instances resolved separately;
        /// full-size image paths and PhotoViewModel construction use _pathService, while the
        /// thumbnail existence check in DownloadThumbnails uses _fileService.
        /// </summary>
        private readonly IFileService _pathService;
        private readonly IReadableRepositoryAsync<Photo> _photoRepository;
        private readonly IVersionInformationService _versionInformationService;
        private readonly IImageService _imageService;
        private readonly IReadableRepositoryAsync<JobComment> _jobCommentRepository;
        private readonly IReadableRepositoryAsync<PublicHoliday> _publicHolidayRepository;
        private readonly IReadableRepositoryAsync<PublicHolidayContract> _publicHolidayContractRepository;

        private readonly IMvxMessenger _messenger;
        private readonly IFileSystem _fileSystem;
        private readonly IFileService _fileService;
        private readonly IPhotoService _photoService;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly IPermissionsService _permissionsService;

        /// <summary>
        /// Active jobs whose ParentJobID is this job's id, filled in LoadJob; LoadPhotos adds their
        /// photos to this job's gallery.
        /// </summary>
        private List<Job> _childSimilarJobs;
        /// <summary>
        /// Stays null until PopulateChainageRanges assigns it; LoadAssetLocationsOntoMap copies it
        /// and, for both-direction jobs, mirrors each range onto the opposite carriageway.
        /// </summary>
        private List<ChainageRange> _allowedChainageRanges;
        /// <summary>
        /// Set in Prepare and read in Initialize, so Initialize must not run before Prepare.
        /// </summary>
        private EditJobViewArguments _parameters;
        /// <summary>
        /// Holding the token keeps the sync subscription alive, since MvvmCross messenger
        /// subscriptions are weak by default and end once their token is collected.
        /// </summary>
        private MvxSubscriptionToken _syncMessageListener;
        private string _regionName;
        private string _contractName;
        private string _councilName;
        private string _title;
        private bool _showOverview;
        private JobType _jobType;
        private JobType _hazardJobType;
        private Response _determinedResponse;
        private HazardResponse _determinedHazardResponse;
        private DatabaseValue.Carriageway? _carriageway;
        private Classification _determinedClassification;
        private AssetWithContractRoad _asset;
        private AssetType _assetType;
        private Models.Point _point;
        private int? _distancePast;
        private Intervention _intervention;
        private Activity _activity;
        private Unit _unit;
        /// <summary>
        /// The job log that set the current quantity, found by GetLatestQuantityChange; its
        /// Modified time drives QuantityModified.
        /// </summary>
        private JobLog _latestQuantityLog;
        /// <summary>
        /// Set once in LoadActivityDetails; the completed and remaining quantity fields below are
        /// filled only when it is true.
        /// </summary>
        private bool _showingRemainingQuantity;
        private decimal? _completedQuantity;
        private string _completedQuantityDescription;
        private decimal? _remainingQuantity;
        private List<string> _headers;
        /// <summary>
        /// One observable collection per photo section, kept parallel by index with _headers; both
        /// are rebuilt together in LoadPhotos.
        /// </summary>
        private List<MvxObservableCollection<PhotoViewModel>> _photos;
        private List<PhotoGalleryViewModel.PhotosAndHeader> _photosAndHeaders;
        /// <summary>
        /// Created up front so HasComments and AddRange in LoadJob have a collection before any
        /// comments load.
        /// </summary>
        private MvxObservableCollection<HistoricalItem> _commentHistory = new MvxObservableCollection<HistoricalItem>();
        private MvxObservableCollection<OverviewItem> _overviewItems = new MvxObservableCollection<OverviewItem>();
        /// <summary>
        /// Starts empty so ResponseTimeDescription has a list to pass even before Initialize fills
        /// in the contract's holidays.
        /// </summary>
        private List<PublicHoliday> _publicHolidays = new List<PublicHoliday>();

        /// <summary>
        /// Map layer key for the job's own marker or chainage lines; AddJobMarkerToMap and
        /// AddJobMapItems both write under it, so a point marker and span lines share one layer.
        /// </summary>
        private static readonly string JobLocationKey = "Job";
        /// <summary>
        /// Map layer key for the asset geometry drawn by LoadAssetLocationsOntoMap, which clears
        /// this layer before redrawing it.
        /// </summary>
        private static readonly string MapAssetMarkerKey = "Asset";
        private static readonly string LogName = "JobQuickViewModel";
        private static readonly string StandardErrorTitle = "An error occurred";
        private static readonly string StandardErrorMessage = "We were unable to load some necessary data. Please contact support if this error persists.";

        /// <summary>
        /// Raised by LoadAssetDetails once the asset's contract road record is resolved; it is not
        /// raised when that lookup returns null.
        /// </summary>
        public event EventHandler<AssetChangedEventArgs> AssetChanged;

        /// <summary>
        /// Resolves each dependency from the MvvmCross IoC container, in the same order as the full
        /// constructor's parameters, so the view model can be built with no arguments; IFileService
        /// is resolved twice, once for each of two parameters.
        /// </summary>
        public JobQuickViewModel()
            : this(Mvx.IoCProvider.Resolve<IMvxNavigationService>(), Mvx.IoCProvider.Resolve<IUserDialogs>(),
                Mvx.IoCProvider.Resolve<ILogService>(), Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<HazardResponse>>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>(), Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SystemUser>>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Response>>(), Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Classification>>(),
                Mvx.IoCProvider.Resolve<IInterventionService>(), Mvx.IoCProvider.Resolve<IActivityService>(),
                Mvx.IoCProvider.Resolve<IContractService>(), Mvx.IoCProvider.Resolve<IRegionService>(),
                Mvx.IoCProvider.Resolve<ICouncilService>(), Mvx.IoCProvider.Resolve<IAssetWithContractRoadService>(),
                Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<AssetType>>(), Mvx.IoCProvider.Resolve<IPointService>(),
                Mvx.IoCProvider.Resolve<IDbSettingService>(), Mvx.IoCProvider.Resolve<ILocationTrackingService>(),
                Mvx.IoCProvider.Resolve<IMapService>(), Mvx.IoCProvider.Resolve<IMvxMessenger>(),
                Mvx.IoCProvider.Resolve<ISettingsService>(), Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobLog>>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Unit>>(), Mvx.IoCProvider.Resolve<IFileService>(), Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Photo>>(),
                Mvx.IoCProvider.Resolve<IVersionInformationService>(), Mvx.IoCProvider.Resolve<IImageService>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobComment>>(), Mvx.IoCProvider.Resolve<IAssetTypeService>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<PublicHoliday>>(), Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<PublicHolidayContract>>(),
                Mvx.IoCProvider.Resolve<ICrashReportingService>(),
                Mvx.IoCProvider.Resolve<IFileSystem>(), Mvx.IoCProvider.Resolve<IFileService>(), Mvx.IoCProvider.Resolve<IPhotoService>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobType>>(), Mvx.IoCProvider.Resolve<IPermissionsService>(),
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetConditionalStyling>>())
        {
        }

        /// <summary>
        /// Several arguments, including dbSettingService, locationTrackingService, mapService,
        /// settingService, assetTypeService, crashReportingService and
        /// assetConditionalStylingRepository, are not stored here and are only passed on to the
        /// embedded MapViewModel.
        /// </summary>
        public JobQuickViewModel(IMvxNavigationService navigationService, IUserDialogs userDialogService, ILogService logService,
            IReadableRepositoryAsync<HazardResponse> hazardResponseRepository,
            IReadableRepositoryAsync<Job> jobRepository,
            IWritableRepositoryAsync<SystemUser> systemUserRepository, IReadableRepositoryAsync<Response> responseRepository,
            IReadableRepositoryAsync<Classification> classificationRepository, IInterventionService interventionService,
            IActivityService activityService, IContractService contractService, IRegionService regionService,
            ICouncilService councilService, IAssetWithContractRoadService assetWithContractRoadService,
            IWritableRepositoryAsync<AssetType> assetTypeRepository, IPointService pointService, IDbSettingService dbSettingService,
            ILocationTrackingService locationTrackingService, IMapService mapService, IMvxMessenger messenger, ISettingsService settingService,
            IReadableRepositoryAsync<JobLog> jobLogRepository, IReadableRepositoryAsync<Unit> unitRepository, IFileService pathService,
            IReadableRepositoryAsync<Photo> photoRepository, IVersionInformationService versionInformationService,
            IImageService imageService, IReadableRepositoryAsync<JobComment> jobCommentRepository, IAssetTypeService assetTypeService,
            IReadableRepositoryAsync<PublicHoliday> publicHolidayRepository, IReadableRepositoryAsync<PublicHolidayContract> publicHolidayContractRepository,
            ICrashReportingService crashReportingService,
            IFileSystem fileSystem, IFileService fileService, IPhotoService photoService, IReadableRepositoryAsync<JobType> jobTypeRepository,
            IPermissionsService permissionsService, IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository)
        {
            _navigationService = navigationService;
            _userDialogService = userDialogService;
            _logService = logService;
            _jobRepository = jobRepository;
            _systemUserRepository = systemUserRepository;
            _responseRepository = responseRepository;

            _classificationRepository = classificationRepository;
            _interventionService = interventionService;
            _activityService = activityService;
            _contractService = contractService;
            _regionService = regionService;
            _councilService = councilService;
            _assetWithContractRoadService = assetWithContractRoadService;
            _assetTypeRepository = assetTypeRepository;
            _pointService = pointService;
            _jobLogRepository = jobLogRepository;
            _unitRepository = unitRepository;
            _pathService = pathService;
            _photoRepository = photoRepository;
            _versionInformationService = versionInformationService;
            _imageService = imageService;
            _jobCommentRepository = jobCommentRepository;
            _hazardResponseRepository = hazardResponseRepository;
            _publicHolidayRepository = publicHolidayRepository;
            _publicHolidayContractRepository = publicHolidayContractRepository;
            _messenger = messenger;
            _fileSystem = fileSystem;
            _fileService = fileService;
            _photoService = photoService;
            _jobTypeRepository = jobTypeRepository;
            _permissionsService = permissionsService;

            // The embedded map is built directly with null for the services it is not given; its
            // options hide the asset toggle and offer follow-me, which starts off and is not
            // remembered between sessions.
            MapViewModel = new MapViewModel(null, null, null,
                Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAssetType>>(), crashReportingService,
                null, null, null, dbSettingService, null, null,
                Mvx.IoCProvider.Resolve<IHardwareService>(), locationTrackingService, logService, mapService,
                messenger, navigationService, settingService, userDialogService, assetTypeService, permissionsService,
                assetConditionalStylingRepository, contractService, false)
            {
                ShowAssetsOption = false,
                ShowFollowMeOption = true,
                FollowMeActive = false,
                RememberFollowMe = false
            };
            MapViewModel.MapName = "QuickJobMap";
        }

        /// <summary>
        /// The expression body builds a new command on every read; the tuple's first item is the
        /// section and the second the index within Photos.
        /// </summary>
        public ICommand OpenPhotosCommand => new MvxAsyncCommand<Tuple<int, int>>(value => OpenPhotosCommandAction(value.Item1, value.Item2));
        /// <summary>
        /// Shared by DownloadOrOpenPhoto, DownloadImage and DownloadComplete: a photo is added when
        /// its full-size download starts and removed when that download reports success or failure.
        /// </summary>
        private readonly List<PhotoViewModel> _currentlyDownloadingPhotos = new List<PhotoViewModel>();
        /// <summary>
        /// Items currently under JobLocationKey; AddJobMapItems appends to it, while
        /// AddJobMarkerToMap clears it first so a point job keeps a single marker.
        /// </summary>
        private List<EditJobMapItemViewModel> _jobLocations = new List<EditJobMapItemViewModel>();

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the arguments are only stored here and all
        /// loading waits for Initialize.
        /// </summary>
        public override void Prepare(EditJobViewArguments parameter)
        {
            base.Prepare();
            _parameters = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            Title = "Job";
            // Subscribing before the load means an upload that changes this job's id while loading
            // is still applied to Job.
            _syncMessageListener = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            // Clears any earlier overview; LoadOverview switches it back on once it starts
            // building rows.
            ShowOverview = false;
            OverviewItems.Clear();
            // A missing JobID becomes 0, leaving the unique id as the fallback inside LoadJob when
            // the numeric lookup finds nothing.
            await LoadJob(_parameters.JobID.GetValueOrDefault(), _parameters.JobUniqueID);
            // The map is initialised after LoadJob has already set its layers, and it runs even
            // when the job failed to load.
            await MapViewModel.Initialize();
            if (Job == null)
                return;

            // Runs after LoadJob because it needs the job's contract; a failed load leaves Job
            // null and the rest is skipped.
            IEnumerable<PublicHolidayContract> publicHolidayContracts = await _publicHolidayContractRepository.WhereAsync(phc => phc.ContractID == Job.ContractID);
            // Collects the holiday ids linked to the job's contract so only those holidays are
            // loaded next.
            List<int> publicHolidayIDs = publicHolidayContracts.ToList().ConvertAll(phc => phc.PublicHolidayID);
            List<PublicHoliday> publicHolidays = await _publicHolidayRepository.WhereAsync(ph => publicHolidayIDs.Contains(ph._id));

            // These holidays feed ResponseUtility in ResponseTimeDescription so the response time
            // can account for them.
            PublicHolidays = publicHolidays;

            // Repeats the lookup done in SetJobType, using the intervention loaded by
            // LoadActivityDetails.
            JobType = await _jobTypeRepository.FindAsync(Intervention?.JobTypeID);
            HazardJobType = await _jobTypeRepository.FindAsync(JobType?.HazardJobTypeID);

            // Thumbnail downloads run in the background so the screen does not wait on them.
            if (!Photos.IsNullOrEmpty())
            {
                List<PhotoViewModel> photos = Photos.SelectMany(photoList => photoList).ToList();
                // Not awaited, so Initialize finishes while thumbnails are still downloading; the
                // list is a flattened copy, so removing entries from it leaves the Photos groups
                // intact.
                DownloadThumbnails(photos).DoNotAwait();
            }

            // CommentHistory was filled with AddRange in LoadJob, which bypasses the
            // CommentHistory setter, so HasComments has to be raised here by hand.
            await RaisePropertyChanged(() => HasComments);
        }

        private async Task OpenPhotosCommandAction(int section, int index)
        {
            // Guards stale taps from the view; out-of-range positions are logged and ignored.
            if (Photos == null || section > Photos.Count - 1 || index > Photos[section].Count - 1)
            {
                _logService.AddLog(LogLevel.Critical, "PhotoGalleryViewModel",
                        $"Photo list is null, or index is out of bounds. section: {section}; index: {index}")
                    .DoNotAwait();
                return;
            }

            // Section and index come from the view's grouped list, matching the order LoadPhotos
            // built: Before, During, After, skipping empty groups.
            PhotoViewModel photo = Photos[section][index];
            await DownloadOrOpenPhoto(photo);
        }

        /// <summary>
        /// Opens the full-size image when it is already on disk; otherwise starts a download, and
        /// DownloadComplete opens the photo once it finishes.
        /// </summary>
        private async Task DownloadOrOpenPhoto(PhotoViewModel photoViewModel)
        {
            bool opened = await OpenSingleImage(photoViewModel);
            // A photo already being fetched is not requested twice.
            if (!opened && !_currentlyDownloadingPhotos.Contains(photoViewModel))
            {
                await DownloadImage(photoViewModel);
            }
        }

        /// <summary>
        /// Returns true only when the full-size file exists and navigation to the single-photo view
        /// was started, and false when the file must still be downloaded.
        /// </summary>
        private async Task<bool> OpenSingleImage(PhotoViewModel photoViewModel)
        {
            PhotoSingleViewModelArguments arguments = new PhotoSingleViewModelArguments
            {
                FileName = photoViewModel.ImageFilename,
                LoadFromTemp = photoViewModel.LoadFromTemp
            };

            // LoadFromTemp picks between the temporary and the normal full-size image folder, so
            // the existence check looks where the viewer will load from.
            string path = _pathService.GetImagePath(photoViewModel.LoadFromTemp ? ImageType.FullSizeTemp : ImageType.FullSize, arguments.FileName);
            // This check uses System.IO.File directly, whereas DownloadThumbnails checks through
            // the injected IFileSystem.
            if (File.Exists(path))
            {
                await _navigationService.Navigate<PhotoSingleViewModel, PhotoSingleViewModelArguments>(arguments);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs unawaited from Initialize over a flattened copy of all photo groups; each remaining
        /// photo is marked as downloading and then as downloaded when its callback fires.
        /// </summary>
        private async Task DownloadThumbnails(List<PhotoViewModel> photos)
        {
            // Photos whose thumbnails are already on disk are skipped, so only missing ones are
            // requested.
            List<int> photoIDsToRemove = photos.Where(photo =>
            {
                string pathToCheck = _fileService.GetImagePath(ImageType.Thumbnails, photo.ImageFilename);
                bool exists = _fileSystem.File.Exists(pathToCheck);
                return exists;
            }).Select(photo => photo.PhotoId).ToList();

            // Photos are matched by PhotoId, so every entry sharing an id with an on-disk
            // thumbnail is dropped from the request.
            photos.RemoveAll(photo => photoIDsToRemove.Contains(photo.PhotoId));

            // Marking before the request lets the view show progress for the whole batch while it
            // runs.
            photos.ForEach(photo => photo.SetThumbnailDownloading());

            List<int> photoIds = photos.ConvertAll(photo => photo.PhotoId);
            // Failures also clear the downloading state so the spinner does not stay.
            await _photoService.DownloadThumbnails(photoIds,
                photoID =>
                {
                    // success
                    photos.Find(p => p.PhotoId == photoID).SetThumbnailDownloaded();
                },
                photoID =>
                {
                    // failure
                    photos.Find(p => p.PhotoId == photoID).SetThumbnailDownloaded();
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the photo to the in-flight list before requesting it, so a second tap while
        /// downloading does not request it again; progress updates are written straight to the
        /// photo's DownloadProgress.
        /// </summary>
        private async Task DownloadImage(PhotoViewModel photoViewModel)
        {
            new Downloader();
            IPhotoService photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            _currentlyDownloadingPhotos.Add(photoViewModel);
            await photoService.DownloadPhoto(photoViewModel.PhotoId, photoViewModel.ImageFilename,
                (progress) => { photoViewModel.DownloadProgress = progress; }, DownloadComplete);
        }

        /// <summary>
        /// Callback for a full-size download; it finds the photo by id across all sections, taking
        /// the first match, and clears its progress whether the download succeeded or not.
        /// </summary>
        private void DownloadComplete(IPhotoDownloadComplete complete)
        {
            // Find the photo in the photo array
            PhotoViewModel photoViewModel = null;
            // Searches section by section and stops at the first section holding the id, so
            // duplicates in later sections are not touched.
            for (int sectionIndex = 0; sectionIndex < Photos.Count; sectionIndex++)
            {
                photoViewModel = Photos[sectionIndex].FirstOrDefault(photo => photo.PhotoId == complete.PhotoId);
                if (photoViewModel != null)
                    break;
            }

            if (!complete.Success)
            {
                if (photoViewModel != null)
                    photoViewModel.DownloadProgress = null;
                // When the photo was not found, the null passed here matches nothing and the
                // in-flight list is left unchanged.
                _currentlyDownloadingPhotos.Remove(photoViewModel);

                // The service's own message is shown when it gives one; otherwise a generic
                // connection message is used.
                string message = complete.Message
                    ?? "We were unable to download your image. Please check your Internet connection and try again.";
                _userDialogService.Alert(message, "Unable to download");
                return;
            }

            // Only a successful download refreshes the list.
            RaisePropertyChanged(() => Photos);

            if (photoViewModel != null)
            {
                _currentlyDownloadingPhotos.Remove(photoViewModel);
                photoViewModel.DownloadProgress = null;
                // The photo opens only when no other download is still in flight, so several
                // finishing together do not each open a viewer.
                if (_currentlyDownloadingPhotos.Count == 0)
                {
                    OpenSingleImage(photoViewModel).DoNotAwait();
                }
            }
        }

        /// <summary>
        /// Loads active photos attached to this job and to its active child jobs, then splits them
        /// into Before, During and After sections with a header for each non-empty section.
        /// </summary>
        private async Task LoadPhotos()
        {
            var idList = new List<int>() { Job._id };

            if (!_childSimilarJobs.IsNullOrEmpty())
            {
                idList.AddRange(_childSimilarJobs.ConvertAll(job => job._id));

            }

            // Photos of this job and its active child jobs are grouped by image type.
            ILookup<int, Photo> hold = (await _photoRepository.WhereAsync(photo => photo.SourceTableName == "Job" && idList.Contains(photo.SourceTableID) && photo.Status == (int)Status.Active)).ToLookup(photo => photo.ImageType);
            var photoGroups = new List<MvxObservableCollection<PhotoViewModel>>();
            var headers = new List<string>();
            // LoadFromTemp is false, so these photos are opened and checked from the normal
            // full-size folder, not the temporary one.
            var photosBefore = hold[(int)PhotoType.Before].Select(photo => new PhotoViewModel(photo, _pathService, null, null, false, true) { LoadFromTemp = false }).ToList();
            var photosDuring = hold[(int)PhotoType.During].Select(photo => new PhotoViewModel(photo, _pathService, null, null, false, true) { LoadFromTemp = false }).ToList();
            var photosAfter = hold[(int)PhotoType.After].Select(photo => new PhotoViewModel(photo, _pathService, null, null, false, true) { LoadFromTemp = false }).ToList();
            // Empty groups are left out so headers stay aligned with their photo groups by
            // position.
            if (photosBefore != null && photosBefore.Count > 0)
            {
                photoGroups.Add(new MvxObservableCollection<PhotoViewModel>(photosBefore));
                headers.Add("Before");
            }

            if (photosDuring != null && photosDuring.Count > 0)
            {
                photoGroups.Add(new MvxObservableCollection<PhotoViewModel>(photosDuring));
                headers.Add("During");
            }

            if (photosAfter != null && photosAfter.Count > 0)
            {
                photoGroups.Add(new MvxObservableCollection<PhotoViewModel>(photosAfter));
                headers.Add("After");
            }

            // Each of these setters rebuilds PhotosAndHeaders, so the first rebuild briefly pairs
            // the new photos with the previous headers until the Headers setter runs.
            Photos = photoGroups;
            Headers = headers;
        }

        public MvxObservableCollection<Geometry> AssetLocations { get; } = new MvxObservableCollection<Geometry>();
        /// <summary>
        /// A plain auto-property that raises no change notification, so bindings that read Job
        /// directly see only the value present when they first bind.
        /// </summary>
        public Job Job { get; set; }

        private async Task LoadJob(int jobID, string uniqueId)
        {
            // The loading dialog stays up for the whole using block, covering every loader, map
            // layer, photo and comment step below.
            using (_userDialogService.LoadingWithCatch("Loading...", null, null, true))
            {
                try
                {
                    // Falls back to the unique id when the numeric id finds nothing, such as a job
                    // not yet given its server id.
                    Job = await _jobRepository.FindAsync(jobID);
                    if (Job is null && !string.IsNullOrEmpty(uniqueId))
                    {
                        Job = await _jobRepository.FindAsync(j => j.UniqueID == uniqueId);
                    }

                    // Job is not null-checked, so a job found by neither key throws here and shows
                    // the error alert, closing the screen.
                    _childSimilarJobs = await _jobRepository.WhereAsync(job => job.ParentJobID == Job._id && job.Status == (int)Status.Active);

                    // The response is matched by id alone, without a status filter; a job without
                    // ResponseID clears DeterminedResponse.
                    DeterminedResponse = Job.ResponseID.HasValue ? (await _responseRepository.WhereAsync(r => r._id == Job.ResponseID))?.FirstOrDefault() : null;
                    // The classification takes the first active one sharing the response's road
                    // class; it reads the backing field, which the DeterminedResponse setter has
                    // just filled.
                    DeterminedClassification = DeterminedResponse?.RoadClass != null
                        ? (await _classificationRepository.WhereAsync(classification => classification.RoadClass == _determinedResponse.RoadClass && classification.Status == (int)Status.Active)).FirstOrDefault()
                        : null;
                    // The hazard response must be active and match the response's
                    // HazardResponseID; a response without one leaves this null.
                    DeterminedHazardResponse = DeterminedResponse?.HazardResponseID != null
                        ? (await _hazardResponseRepository.WhereAsync(hazardResponse => hazardResponse.Status == (int)Status.Active && hazardResponse._id == DeterminedResponse.HazardResponseID))
                            .FirstOrDefault()
                        : null;

                    // Order matters: the job type and activity feed the marker, the asset feeds
                    // chainage ranges, and those ranges feed the asset map layer.
                    await LoadOverview();
                    await SetJobType(Job.InterventionID);
                    await LoadContractDetails(Job.ContractID);
                    await LoadActivityDetails(Job.InterventionID);
                    // Carriageway and chainage are passed from the job so LoadAssetDetails can
                    // resolve the contract road at the job's start chainage and measure distance
                    // past the point.
                    await LoadAssetDetails(Job.FilterCouncilID, Job.AssetID, (DatabaseValue.Carriageway?)Job.Carriageway, Job.PointID, Job.ChainageFrom);
                    await PopulateChainageRanges();
                    await LoadAssetLocationsOntoMap();

                    // GPS values are stored as decimals and cast to double for the map geometry.
                    double? latitude = (double?)Job.GPSLat;
                    double? longitude = (double?)Job.GPSLong;
                    // A job without an end chainage is a point and gets a marker; otherwise its
                    // span is drawn as lines.
                    if (Job.ChainageTo == null)
                        await AddJobMarkerToMap(latitude, longitude);
                    else
                        await LoadJobLinesOnMap();

                    // Looked up after the asset steps, using the job's current quantity as the
                    // value to match against its logs.
                    LatestQuantityLog = await GetLatestQuantityChange(Job._id, Job.Quantity);

                    await LoadPhotos();

                    // Built once here and appended to every comment header that belongs to the
                    // linked job.
                    string parentJobDetails = await GetParentJobDetails();

                    // Comments from the linked job are merged in and ordered oldest first; a null
                    // result from WhereAsync would throw on Select.
                    List<JobComment> comments = (await _jobCommentRepository.WhereAsync(comment => (comment.JobID == Job._id || comment.JobID == Job.LinkedJobID) && comment.Status == (int)Status.Active))
                        ?.OrderBy(comment => comment.ActualModified)
                        .ToList();

                    // Each header is the author's name, a single-unit age from the comment's
                    // modified time to now, and, for comments of the linked job, the parent
                    // details suffix.
                    CommentHistory?.AddRange(comments.Select(comment => new HistoricalItem
                    {
                        Header = $"{comment.CreatedFirstName} {comment.CreatedLastName} - {TimeUtility.GetTimeSpanStringSingleUnit(TimeUtility.UnixTime - comment.ActualModified)}" +
                            (comment.JobID == Job.LinkedJobID ? parentJobDetails : string.Empty),
                        Value = comment.Comment
                    }));
                }
                catch (Exception e)
                {
                    // Errors from any step land here, so a failure partway leaves later sections
                    // empty behind the alert.
                    await _logService.AddLog(LogLevel.Critical, LogName, $"Error loading job {Job?._id}", e);
                    // Passing true means dismissing the alert closes this screen.
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                }
            }
        }

        /// <summary>
        /// Builds a suffix such as " - from job 42 - CODE" for comments copied from the linked job,
        /// e.g. LinkedJobID 42 found with _id 42 gives "job 42" while a non-positive id keeps
        /// "parent job"; it stays empty when the linked job, its intervention, its ActivityID or
        /// its asset type cannot be found.
        /// </summary>
        private async Task<string> GetParentJobDetails()
        {
            // Get the 'parent' job before this, if it exists.
            string parentString = string.Empty;
            if (Job.LinkedJobID != null)
            {
                var parentJob = await _jobRepository.FindAsync(Job.LinkedJobID.Value);
                string yourName = "parent job";
                if (parentJob?._id > 0)
                {
                    yourName = $"job {parentJob._id}";
                }

                if (parentJob?.InterventionID != null)
                {
                    Intervention parentIntervention = await _interventionService.Repository.FindAsync(parentJob.InterventionID);
                    if (parentIntervention?.ActivityID != null)
                    {
                        Activity parentActivity = await _activityService.Repository.FindAsync(parentIntervention.ActivityID);
                        string parentInterventionCode = parentActivity?.Code + " " + parentIntervention?.Code;
                        // When the intervention code already begins with the activity code, only
                        // the intervention code is shown to avoid repeating the prefix.
                        if (parentIntervention?.Code != null && parentActivity?.Code != null && parentIntervention.Code.StartsWith(parentActivity.Code))
                        {
                            parentInterventionCode = parentIntervention.Code;
                        }

                        // These repositories are resolved from the container on every call rather
                        // than held as fields.
                        IReadableRepositoryAsync<Asset> assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
                        IReadableRepositoryAsync<AssetType> assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
                        IReadableRepositoryAsync<Classification> classificationRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Classification>>();

                        Asset parentAsset = await assetRepository.FindAsync(parentJob.AssetID);
                        AssetType parentAssetType = await assetTypeRepository.FindAsync(parentAsset?.AssetTypeID);

                        if (parentAssetType != null)
                        {
                            // Classifications are narrowed to the parent asset type's company, so
                            // two companies sharing a road class do not mix.
                            var classifications = await classificationRepository
                                .WhereAsync(c => c.Status == (int)Status.Active && c.RoadClass == parentJob.RoadCategory && c.CompanyID == parentAssetType.CompanyID);
                            // Falls back to road class 0 when no active classification matches for
                            // the parent asset's company.
                            int parentRoadClassValue = classifications?.FirstOrDefault()?.RoadClass ?? 0;

                            // Responses with no priority match any job priority; those with one
                            // must equal the parent job's priority.
                            List<Response> parentResponses = await _responseRepository.WhereAsync(r => r.Status == (int)Status.Active
                                    && r.InterventionID == parentIntervention._id
                                    && r.RoadClass == parentRoadClassValue
                                    && (r.Priority == null || r.Priority == parentJob.Priority));
                            // A response with a priority is preferred over a priority-less one;
                            // otherwise the first match is used.
                            Response parentResponse = parentResponses?.FirstOrDefault(r => r.Priority.HasValue)
                                ?? (parentResponses != null && parentResponses.Any() ? parentResponses[0] : null);

                            // The parent's hazard code wins over its activity and intervention
                            // codes.
                            parentString += " - from " + yourName + " - " + (parentResponse?.HazardCode ?? parentInterventionCode);
                        }
                    }
                }
            }

            return parentString;
        }

        /// <summary>
        /// Resolves the terminology service on every read, so the label follows the current
        /// terminology with no cached copy.
        /// </summary>
        public string ContractHeaderName => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Contract);
        /// <summary>
        /// Replacing the collection raises HasComments; adding to the existing collection does not,
        /// which is why Initialize raises it itself.
        /// </summary>
        public MvxObservableCollection<HistoricalItem> CommentHistory
        {
            get => _commentHistory;
            set
            {
                SetProperty(ref _commentHistory, value);
                RaisePropertyChanged(() => HasComments);
            }
        }
        public string RegionName
        {
            get => _regionName;
            set => SetProperty(ref _regionName, value);
        }

        public string ContractName
        {
            get => _contractName;
            set => SetProperty(ref _contractName, value);
        }

        public string CouncilName
        {
            get => _councilName;
            set => SetProperty(ref _councilName, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool ShowOverview
        {
            get => _showOverview;
            set => SetProperty(ref _showOverview, value);
        }

        /// <summary>
        /// Also raises DisplayedJobType and JobTypeName, which read this value unless the response
        /// is a hazard response.
        /// </summary>
        public JobType JobType
        {
            get => _jobType;
            set
            {
                SetProperty(ref _jobType, value);
                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);
            }
        }

        /// <summary>
        /// Only shown through DisplayedJobType when DeterminedResponse carries a HazardResponseID.
        /// </summary>
        public JobType HazardJobType
        {
            get => _hazardJobType;
            set
            {
                SetProperty(ref _hazardJobType, value);
                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);
            }
        }

        /// <summary>
        /// Hazard responses show the hazard job type instead of the normal one.
        /// </summary>
        public JobType DisplayedJobType => DeterminedResponse?.HazardResponseID == null ? JobType : HazardJobType;

        public string JobTypeName => DisplayedJobType?.Name;

        public MvxObservableCollection<OverviewItem> OverviewItems
        {
            get => _overviewItems;
            set => SetProperty(ref _overviewItems, value);
        }

        public Response DeterminedResponse
        {
            get => _determinedResponse;
            set
            {
                SetProperty(ref _determinedResponse, value);
                RaisePropertyChanged(() => ResponseTimeDescription);
                RaisePropertyChanged(() => ActivityAndInterventionCode);
                RaisePropertyChanged(() => ActivityCodeAndName);
                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);

                // Setting this writes the response id back into the job, so it must be set only
                // after Job is loaded.
                Job.ResponseID = value?._id;
            }
        }

        public HazardResponse DeterminedHazardResponse
        {
            get => _determinedHazardResponse;
            set
            {
                SetProperty(ref _determinedHazardResponse, value);
                RaisePropertyChanged(() => HazardCodeDescription);
            }
        }

        /// <summary>
        /// Set only for Linear asset types with a start chainage in LoadAssetDetails; otherwise it
        /// stays null, and LoadJobLinesOnMap then draws no lines.
        /// </summary>
        public DatabaseValue.Carriageway? Carriageway
        {
            get => _carriageway;
            set
            {
                SetProperty(ref _carriageway, value);
                RaisePropertyChanged(() => CarriagewayShortString);
            }
        }

        /// <summary>
        /// A null or unrecognised carriageway gives an empty string; the abbreviations come from
        /// the terminology service on every read.
        /// </summary>
        public string CarriagewayShortString =>
             Carriageway switch
             {
                 DatabaseValue.Carriageway.Forward => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ForwardAbbreviation),
                 DatabaseValue.Carriageway.Reverse => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ReverseAbbreviation),
                 _ => string.Empty
             };

        /// <summary>
        /// Reads e.g. "Hazard Code X" when the terminology for Hazard is "Hazard" and the hazard
        /// code is X; empty when there is no hazard response or code.
        /// </summary>
        public string HazardCodeDescription => _determinedHazardResponse?.HazardCode != null ? $"{Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Hazard)} Code {_determinedHazardResponse.HazardCode}" : "";

        /// <summary>
        /// Computed on each read from DeterminedResponse, Job.AssignedDate and PublicHolidays, but
        /// only the DeterminedResponse setter raises its change notification.
        /// </summary>
        public string ResponseTimeDescription
        {
            get
            {
                // Both ResponseUnit and ResponseValue must be set; either one missing gives an
                // empty string without calling ResponseUtility.
                if (_determinedResponse?.ResponseUnit != null && _determinedResponse.ResponseValue != null)
                {
                    ResponseUtility.ResponseDurationOrDate responseTimeAndOrDate =
                        ResponseUtility.ResponseTimeFromDate(_determinedResponse, Job.AssignedDate, PublicHolidays, false);

                    // Blank unless a duration came back; a result holding only a date shows
                    // nothing.
                    return responseTimeAndOrDate is not { ResponseDuration: not null }
                        ? string.Empty
                        : $"Response time is {TimeUtility.GetTimeSpanStringSingleUnit(responseTimeAndOrDate.ResponseDuration.Value)}";
                }

                return "";
            }
        }

        public Classification DeterminedClassification
        {
            get => _determinedClassification;
            set
            {
                SetProperty(ref _determinedClassification, value);
                RaisePropertyChanged(() => SelectedClassificationName);
            }
        }

        /// <summary>
        /// Prefixes the classification name with "Classified as", or gives an empty string when no
        /// classification matched.
        /// </summary>
        public string SelectedClassificationName
        {
            get
            {
                if (_determinedClassification != null)
                    return $"Classified as {_determinedClassification.Name}";
                return "";
            }
        }

        /// <summary>
        /// True only for Linear asset types; raised by hand in LoadAssetDetails because the
        /// AssetType setter does not raise it.
        /// </summary>
        public bool PointDisplayed => _assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;

        /// <summary>
        /// Also raises AssetName, which uses the contract road record's own ToString.
        /// </summary>
        public AssetWithContractRoad Asset
        {
            get => _asset;
            set
            {
                SetProperty(ref _asset, value);
                RaisePropertyChanged(() => AssetName);
            }
        }

        public AssetType AssetType
        {
            get => _assetType;
            set => SetProperty(ref _assetType, value);
        }

        /// <summary>
        /// Also raises PointName and DistancePastPoint, since both are built from the point.
        /// </summary>
        public Models.Point Point
        {
            get => _point;
            set
            {
                SetProperty(ref _point, value);
                RaisePropertyChanged(() => PointName);
                RaisePropertyChanged(() => DistancePastPoint);
            }
        }

        public string PointName => _point?.Name;

        /// <summary>
        /// Shares PointDisplayed's rule and is likewise raised by hand only in the Linear branch of
        /// LoadAssetDetails.
        /// </summary>
        public bool DistancePastDisplayed => _assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;

        public string AssetName => _asset?.ToString();

        public int? DistancePast
        {
            get => _distancePast;
            set
            {
                SetProperty(ref _distancePast, value);
                RaisePropertyChanged(() => DistancePastPoint);
            }
        }

        /// <summary>
        /// Joins the distance, the unit term, the short term and the point name, e.g. 250 with unit
        /// U and short term S at point P gives "250U S P"; empty when no distance was computed.
        /// </summary>
        public string DistancePastPoint
        {
            get
            {
                string unit = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.DistancePastUnit);
                string abbreviation = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.DistancePastShort);

                return _distancePast.HasValue ? $"{_distancePast}{unit} {abbreviation} {PointName}" : "";
            }
        }

        /// <summary>
        /// Also raises the code and name properties built from it, since they combine activity and
        /// intervention.
        /// </summary>
        public Intervention Intervention
        {
            get => _intervention;
            set
            {
                SetProperty(ref _intervention, value);
                RaisePropertyChanged(() => ActivityAndInterventionCode);
                RaisePropertyChanged(() => ActivityCodeAndName);
                RaisePropertyChanged(() => InterventionName);
            }
        }

        public Activity Activity
        {
            get => _activity;
            set
            {
                SetProperty(ref _activity, value);
                RaisePropertyChanged(() => ActivityAndInterventionCode);
                RaisePropertyChanged(() => ActivityCodeAndName);
            }
        }

        /// <summary>
        /// Also raises QuantityAndUnit, which appends the unit name to the job's quantity.
        /// </summary>
        public Unit Unit
        {
            get => _unit;
            set
            {
                SetProperty(ref _unit, value);
                RaisePropertyChanged(() => QuantityAndUnit);
            }
        }

        /// <summary>
        /// Also raises QuantityModified, which formats this log's time.
        /// </summary>
        public JobLog LatestQuantityLog
        {
            get => _latestQuantityLog;
            set
            {
                SetProperty(ref _latestQuantityLog, value);
                RaisePropertyChanged(() => QuantityModified);
            }
        }

        /// <summary>
        /// With activity "AB" and intervention "AB12" this gives "AB12"; with intervention "12" it
        /// gives "AB 12"; a missing intervention code leaves the activity code followed by a space.
        /// </summary>
        public string ActivityAndInterventionCode
        {
            get
            {
                var interventionActivityCode = Activity?.Code + " " + Intervention?.Code;
                if (Intervention?.Code != null)
                {
                    if (Activity?.Code != null && Intervention.Code.StartsWith(Activity.Code))
                    {
                        interventionActivityCode = Intervention.Code;
                    }
                }

                // A response's hazard code replaces the activity and intervention codes entirely.
                return DeterminedResponse?.HazardCode ?? interventionActivityCode;
            }
        }

        /// <summary>
        /// Appends the activity name, so a hazard code from the response is followed by the
        /// activity name.
        /// </summary>
        public string ActivityCodeAndName => ActivityAndInterventionCode + " " + Activity?.Name;

        public string InterventionName => Intervention?.Name ?? "";

        /// <summary>
        /// Trim drops the separating space when either side is missing, e.g. quantity 5 with no
        /// unit gives "5".
        /// </summary>
        public string QuantityAndUnit => $"{Job?.Quantity} {Unit?.Name}".Trim();

        /// <summary>
        /// Converts the log's Unix time to a date, shown as day, abbreviated month, four-digit year
        /// and 24-hour time; null when no matching log was found.
        /// </summary>
        public string QuantityModified => LatestQuantityLog?.Modified.AsUnixTime()?.ToString("d MMM yyyy HH:mm");

        public MapViewModel MapViewModel { get; }

        /// <summary>
        /// Private setter; only LoadPhotos assigns it, and each assignment rebuilds
        /// PhotosAndHeaders.
        /// </summary>
        public List<string> Headers
        {
            get => _headers;
            private set
            {
                SetProperty(ref _headers, value);
                UpdatePhotosAndHeaders();
            }
        }

        /// <summary>
        /// Also raises HasPhotos and rebuilds PhotosAndHeaders; only LoadPhotos assigns it.
        /// </summary>
        public List<MvxObservableCollection<PhotoViewModel>> Photos
        {
            get => _photos;
            private set
            {
                SetProperty(ref _photos, value);
                RaisePropertyChanged(() => HasPhotos);
                UpdatePhotosAndHeaders();
            }
        }

        public List<PhotoGalleryViewModel.PhotosAndHeader> PhotosAndHeaders
        {
            get => _photosAndHeaders;
            set => SetProperty(ref _photosAndHeaders, value);
        }

        public List<PublicHoliday> PublicHolidays
        {
            get => _publicHolidays;
            set => SetProperty(ref _publicHolidays, value);
        }

        /// <summary>
        /// True when any group has a photo; since LoadPhotos adds only non-empty groups, this
        /// matches Photos having any group at all.
        /// </summary>
        public bool HasPhotos
        {
            get
            {
                var hasPhotos = false;
                if (_photos == null)
                    return hasPhotos;
                foreach (MvxObservableCollection<PhotoViewModel> photoList in _photos)
                    hasPhotos |= photoList.Count > 0;
                return hasPhotos;
            }
        }

        /// <summary>
        /// Writes the backing field directly and raises the change once at the end, so bindings see
        /// one complete list rather than each item being added.
        /// </summary>
        private void UpdatePhotosAndHeaders()
        {
            _photosAndHeaders = new List<PhotoGalleryViewModel.PhotosAndHeader>();
            // Headers pair with photo groups by index; a missing header leaves that group
            // untitled.
            for (int photoIndex = 0; photoIndex < (Photos?.Count ?? 0); photoIndex++)
            {
                PhotoGalleryViewModel.PhotosAndHeader item = new PhotoGalleryViewModel.PhotosAndHeader();
                if ((_headers?.Count ?? 0) > photoIndex)
                    item.Header = _headers[photoIndex];
                item.Photos = Photos[photoIndex];
                // Each item's click goes through DownloadOrOpenPhoto, so taps from the gallery
                // follow the same open-or-download path as OpenPhotosCommand.
                item.PhotoClicked += async (sender, e) =>
                {
                    await DownloadOrOpenPhoto(e.Photo);
                };
                _photosAndHeaders.Add(item);
            }

            RaisePropertyChanged(() => PhotosAndHeaders);
        }

        /// <summary>
        /// Reads Count straight off CommentHistory with no null check.
        /// </summary>
        public bool HasComments => CommentHistory.Count > 0;

        /// <summary>
        /// Messages of any type other than RecordUploaded are ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            // We need to check if, after a sync, any of the things we just imported are us,
            // and then update any references to us by their new IDs.
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        /// <summary>
        /// A null payload also returns here, since both sides of the comparison are then null and
        /// compare equal.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // An upload that kept its id needs no change.
            if (e?.OriginalId == e?.NewId)
                return;

            // Photo need updating as well, but this should be handled by their own ViewModels
            if (e?.Item.TableName == "Job")
            {
                // Only the first matching reference is updated, since one job id can fill just one
                // of these roles here.
                if (Job?._id == e.OriginalId)
                {
                    Job._id = e.NewId;
                    return;
                }

                if (Job?.LinkedJobID == e.OriginalId)
                {
                    Job.LinkedJobID = e.NewId;
                    return;
                }

                if (Job?.ParentJobID == e.OriginalId)
                {
                    Job.ParentJobID = e.NewId;
                }
            }
        }

        /// <summary>
        /// Draws the job's chainage span on its carriageway and, for both-direction jobs, the
        /// matching span on the opposite side, all under JobLocationKey.
        /// </summary>
        private async Task LoadJobLinesOnMap()
        {
            // Only spans with both ends and a carriageway are drawn; point jobs go through
            // AddJobMarkerToMap instead.
            if (Carriageway == null || Job.ChainageFrom == null || Job.ChainageTo == null)
                return;

            int? chainageFrom = Job.ChainageFrom ?? (Carriageway == DatabaseValue.Carriageway.Forward ? Asset.ChainageFromForward : Asset.ChainageToReverse);
            int? chainageTo = Job.ChainageTo ?? (Carriageway == DatabaseValue.Carriageway.Forward ? Asset.ChainageToForward : Asset.ChainageFromReverse);
            if (chainageFrom == null || chainageTo == null)
                return;

            // Both spans are drawn with z-index 50; an Asset with no AssetID falls back to asset
            // id 0.
            List<EditJobMapItemViewModel> mapItems = await GetMapItemsForRanges(Asset?.AssetID ?? 0,
                        new List<ChainageRange> { new ChainageRange { Carriageway = Carriageway, MinChainage = chainageFrom, MaxChainage = chainageTo } }, 50);

            // A both-direction job stores the opposite side as a JobAsset row, which is drawn
            // alongside the main span.
            if (Job.BothDirections.GetValueOrDefault())
            {
                // Takes the first JobAsset row for this job and asset on a different carriageway
                // from the job's.
                JobAsset jobAsset = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobAsset>>()
                    .FindAsync(ja => ja.JobID == Job._id && ja.AssetID == Asset.AssetID && ja.Carriageway != Job.Carriageway);
                if (jobAsset != null)
                {
                    List<EditJobMapItemViewModel> jobAssetMapItems = await GetMapItemsForRanges(Asset?.AssetID ?? 0, new List<ChainageRange>
                    {
                        new ChainageRange
                        {
                            Carriageway = (DatabaseValue.Carriageway?)jobAsset.Carriageway,
                            MinChainage = jobAsset.ChainageFrom,
                            MaxChainage = jobAsset.ChainageTo
                        }
                    }, 50);
                    mapItems.AddRange(jobAssetMapItems);
                }
            }

            // Every line segment carries the job's ids so the map treats them as one job.
            mapItems.ForEach(mapItem =>
            {
                // MapId and MapUniqueId are applied to every segment, including those of the
                // opposite carriageway.
                mapItem.MapId = Job._id;
                mapItem.MapUniqueId = Job.UniqueID;
            });

            await AddJobMapItems(mapItems);
        }

        /// <summary>
        /// The flags passed here differ from AddJobMarkerToMap's in one position; both calls
        /// replace what is held under JobLocationKey with the full _jobLocations list.
        /// </summary>
        private async Task AddJobMapItems(List<EditJobMapItemViewModel> mapItems)
        {
            // Appends rather than replaces, so all ranges for this job stay on the map under one
            // key.
            _jobLocations.AddRange(mapItems);

            await MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, false, true, null, null, true, null);
        }

        /// <summary>
        /// Loads all of the asset's locations once and cuts a substring for each range; a missing
        /// minimum or maximum chainage is passed as 0, and every item is neither tappable nor
        /// draggable.
        /// </summary>
        private async Task<List<EditJobMapItemViewModel>> GetMapItemsForRanges(int assetID, List<ChainageRange> ranges, int zIndex = 0)
        {
            var assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
            List<AssetLocationWithWkb> assetLocations = await assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = assetID }, true);
            var mapItems = new List<EditJobMapItemViewModel>();
            foreach (ChainageRange range in ranges)
            {
                // Only the geometries on the range's carriageway are cut, so forward and reverse
                // lines do not mix.
                IEnumerable<AssetLocationWithWkb> locations = assetLocations.Where(assetLocation => assetLocation.Carriageway == (int?)range.Carriageway);
                foreach (Geometry geometry in await assetLocationService.GetSubstringsForChainage(locations.ToList(), range.MinChainage.GetValueOrDefault(), range.MaxChainage.GetValueOrDefault()))
                {
                    EditJobMapItemViewModel mapItem = new EditJobMapItemViewModel
                    {
                        TappableOnMap = false,
                        LocationGeometry = geometry,
                        Draggable = false,
                        Carriageway = range.Carriageway,
                        ZIndex = zIndex
                    };
                    mapItems.Add(mapItem);
                }
            }

            return mapItems;
        }

        /// <summary>
        /// A null current quantity matches logs whose quantity is also null, since lifted equality
        /// treats two nulls as equal.
        /// </summary>
        private async Task<JobLog> GetLatestQuantityChange(int jobID, decimal? currentQuantity)
        {
            // Logs are walked newest first; the loop keeps the oldest log in the unbroken run
            // whose quantity matches the current one, which is the change that set today's value.
            // E.g. quantities newest-first 10, 10, 8 with current 10 give the second log.
            var logs = (await _jobLogRepository.WhereAsync(log => log.JobID == jobID))?.OrderByDescending(log => log.Modified).ToList();
            JobLog latestQuantityChange = null;
            // If the newest log already differs from the current quantity, this returns null and
            // no modified date is shown; a null result from WhereAsync would throw here.
            foreach (JobLog job in logs)
            {
                if (job.Quantity != currentQuantity)
                    break;
                latestQuantityChange = job;
            }

            return latestQuantityChange;
        }

        /// <summary>
        /// Draws the asset's geometry under MapAssetMarkerKey, trimmed to the chainage ranges the
        /// user's councils allow where those do not cover the whole asset; clearing the layer first
        /// means a missing asset leaves no asset drawn.
        /// </summary>
        private async Task LoadAssetLocationsOntoMap()
        {
            // The cancel token is never triggered in this method, so every check below passes.
            TaskCancel taskCancel = new TaskCancel();
            MapViewModel.RemoveItems(MapAssetMarkerKey);

            if (Asset is null)
            {
                return;
            }

            if (taskCancel.Cancelled)
                return;

            IAssetLocationService assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
            IReadableRepositoryAsync<RoadCarriageway> roadCarriagewayRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>();

            if (taskCancel.Cancelled)
                return;

            // An empty result means the road has no active dual-carriageway record, which is one
            // of the cases that mirrors ranges onto the opposite side.
            var relatedCarriageways = await roadCarriagewayRepository.WhereAsync(rc => rc.RoadID == Asset.RoadID && rc.Status == (int)Status.Active && rc.DualCarriageway == true);

            // The job's carriageway filters the asset locations unless the mirroring branch below
            // clears it.
            DatabaseValue.Carriageway? carriagewayToFilterFor = Carriageway;

            var allowedChainageRanges = new List<ChainageRange>();

            if (_allowedChainageRanges != null)
                allowedChainageRanges.AddRange(_allowedChainageRanges);

            if (taskCancel.Cancelled)
                return;

            var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
            // For both-direction jobs, or single-carriageway roads with known ranges, every
            // allowed range is mirrored onto the opposite carriageway and the carriageway filter
            // is dropped so both sides load.
            if (Job.BothDirections.GetValueOrDefault() || (!relatedCarriageways.Any() && _allowedChainageRanges != null))
            {
                carriagewayToFilterFor = null;

                // _allowedChainageRanges can only be null here when BothDirections is set, which
                // would throw; PopulateChainageRanges always assigns it before this runs.
                foreach (ChainageRange range in _allowedChainageRanges)
                {
                    if (taskCancel.Cancelled)
                        return;

                    DatabaseValue.Carriageway carriageway = range.Carriageway.GetValueOrDefault();
                    var oppositeCarriageway = carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                    // Each end of the range is converted separately on the asset's road, so the
                    // two results can arrive in either order.
                    var lowerToUpper = await pointAndChainageService.GetOppositeCarriagewayChainage(Asset.RoadID.GetValueOrDefault(), carriageway, range.MinChainage.Value);

                    if (taskCancel.Cancelled)
                        return;

                    var upperToLower = await pointAndChainageService.GetOppositeCarriagewayChainage(Asset.RoadID.GetValueOrDefault(), carriageway, range.MaxChainage.Value);
                    if (lowerToUpper != null && upperToLower != null)
                    {
                        // Mirrored chainages can come out reversed because the opposite
                        // carriageway runs the other way; swapping keeps Min no greater than Max,
                        // e.g. 300 and 120 become 120..300.
                        if (lowerToUpper > upperToLower)
                        {
                            (lowerToUpper, upperToLower) = (upperToLower, lowerToUpper);
                        }

                        allowedChainageRanges.Add(new ChainageRange { Carriageway = oppositeCarriageway, MinChainage = lowerToUpper, MaxChainage = upperToLower });
                    }
                }
            }

            if (taskCancel.Cancelled)
                return;

            // A null carriageway filter loads locations on both carriageways, which the mirrored
            // ranges need.
            List<AssetLocationWithWkb> allAssetLocations = await assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = Asset.AssetID, Carriageway = carriagewayToFilterFor }, true);

            if (taskCancel.Cancelled)
                return;

            var assetLocationGeometries = new List<Geometry>();

            if (!allowedChainageRanges.IsNullOrEmpty())
            {
                // Each stored asset location is turned into a range on its own carriageway so it
                // can be intersected with the allowed ranges.
                List<ChainageRange> assetLocationsChainageRanges = allAssetLocations.Select(assetLocation => new ChainageRange
                {
                    Carriageway = (DatabaseValue.Carriageway)assetLocation.Carriageway.Value,
                    MinChainage = assetLocation.ChainageFrom,
                    MaxChainage = assetLocation.ChainageTo
                }).ToList();
                var intersectingChainageRanges = assetLocationsChainageRanges.GetIntersectingChainageRanges(allowedChainageRanges);

                if (taskCancel.Cancelled)
                    return;

                // Substrings are only cut when the allowed ranges do not already cover the whole
                // asset; otherwise the full geometries are drawn below.
                if (!intersectingChainageRanges.AllContained(assetLocationsChainageRanges))
                {
                    foreach (ChainageRange range in intersectingChainageRanges)
                    {
                        if (taskCancel.Cancelled)
                            return;

                        if (range.MinChainage.HasValue && range.MaxChainage.HasValue)
                        {
                            // Locations are matched to the intersecting range's carriageway so
                            // substrings are cut only from the correct side.
                            IEnumerable<AssetLocationWithWkb> locations = allAssetLocations.Where(assetLocation => assetLocation.Carriageway == (int)range.Carriageway);
                            var substrings = await assetLocationService.GetSubstringsForChainage(locations.ToList(), range.MinChainage.Value, range.MaxChainage.Value);
                            assetLocationGeometries.AddRange(substrings);
                        }
                    }
                }
            }

            // Falls back to the full asset geometry when no ranges apply or no substring was
            // produced, so the asset still appears on the map.
            if (!assetLocationGeometries.Any())
            {
                // Each location's stored WKB bytes are parsed into a geometry with a new reader.
                assetLocationGeometries.AddRange(allAssetLocations.Select(assetLocation => new WKBReader().Read(assetLocation.LocationWkb)));
            }

            if (taskCancel.Cancelled)
                return;

            // Assets are not tappable; the background colour is parsed from the asset type's hex
            // string and left null when the type has none.
            List<AssetMapItemViewModel> assetMapItems = assetLocationGeometries.ConvertAll(geometry =>
                        new AssetMapItemViewModel
                        {
                            TappableOnMap = false,
                            LocationGeometry = geometry,
                            AssetTypeBackgroundColour = AssetType?.BackgroundColour != null ? ColorConverters.FromHex(AssetType.BackgroundColour) : (Color?)null
                        });

            if (taskCancel.Cancelled)
                return;

            // Assets only get focus when the job is a point; for a chainage span the job lines
            // take the focus instead.
            await MapViewModel.SetItemsForKey(MapAssetMarkerKey, assetMapItems, false, Job.ChainageTo == null, null, null, false, null);
        }

        /// <summary>
        /// Builds the allowed chainage ranges as the overlap between the asset's chainage on the
        /// job's carriageway and the user's council roads on the same road; it must run after
        /// LoadAssetDetails has set Asset.
        /// </summary>
        private async Task PopulateChainageRanges()
        {
            // Reset on every call, so ranges from an earlier load do not carry over.
            _allowedChainageRanges = new List<ChainageRange>();
            var contractRanges = new List<ChainageRange>();
            var councilRanges = new List<ChainageRange>();

            // Asset is dereferenced without a null check, so a missing asset throws and the whole
            // load is caught by LoadJob.
            ChainageRange contractRange = ChainageRange.CreateFromChainage((DatabaseValue.Carriageway?)Job.Carriageway, Asset.ChainageFromForward,
                    Asset.ChainageToForward, Asset.ChainageFromReverse, Asset.ChainageToReverse);
            contractRanges.Add(contractRange);

            var systemUserCouncilRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SystemUserCouncil>>();
            var companyContractRepository = Mvx.IoCProvider.Resolve<ICompanyContractService>();
            var systemUserContractRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SystemUserContract>>();
            IReadableRepositoryAsync<CouncilRoad> councilRoadRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CouncilRoad>>();
            // Council ids for the current user are gathered from users, councils, company
            // contracts and user contracts, then used to keep only that user's council roads.
            var councilIds = (await UserValues.CouncilIds(_systemUserRepository, _councilService, systemUserCouncilRepository, companyContractRepository.Repository, systemUserContractRepository, true)).ToList();
            // Only active council roads on the asset's road are considered.
            var councilRoadsRelatingToCouncils = await councilRoadRepository.WhereAsync(cr => councilIds.Contains(cr.CouncilID) && Asset.RoadID == cr.RoadID && cr.Status == (int)Status.Active);

            // Forward council roads are sorted by start so overlapping or touching roads merge
            // into one range; a road starting past the current range's end opens a new range.
            IOrderedEnumerable<CouncilRoad> orderedRoadsFromForwardChainage = councilRoadsRelatingToCouncils.Where(cr => cr.ChainageFromForward.HasValue).OrderBy(cr => cr.ChainageFromForward);
            IOrderedEnumerable<CouncilRoad> orderedRoadsFromReverseChainage =
                councilRoadsRelatingToCouncils.Where(cr => cr.ChainageToReverse.HasValue).OrderBy(cr => cr.ChainageToReverse);

            ChainageRange mutatingCouncilRange = null;
            foreach (CouncilRoad councilRoad in orderedRoadsFromForwardChainage)
            {
                // E.g. roads 0..100, 80..250 and 400..500 merge into 0..250 and 400..500.
                if (mutatingCouncilRange == null || councilRoad.ChainageFromForward > mutatingCouncilRange.MaxChainage)
                {
                    // Each new merged range starts from the council road's chainages on the job's
                    // carriageway; later overlapping roads only extend its maximum.
                    mutatingCouncilRange = ChainageRange.CreateFromChainage((DatabaseValue.Carriageway?)Job.Carriageway, councilRoad.ChainageFromForward, councilRoad.ChainageToForward,
                            councilRoad.ChainageFromReverse, councilRoad.ChainageToReverse);
                    councilRanges.Add(mutatingCouncilRange);
                    continue;
                }

                // A road that starts inside the current range but ends earlier leaves the range
                // unchanged, e.g. 0..250 stays 0..250 after 80..120.
                if (councilRoad.ChainageToForward > mutatingCouncilRange.MaxChainage)
                {
                    mutatingCouncilRange.MaxChainage = councilRoad.ChainageToForward;
                }
            }

            mutatingCouncilRange = null;
            // The reverse pass mirrors the forward one using ChainageToReverse as the start and
            // ChainageFromReverse as the end.
            foreach (CouncilRoad councilRoad in orderedRoadsFromReverseChainage)
            {
                // E.g. roads whose reverse chainage runs 0..100 and 50..300 merge into one range
                // ending at 300, while one starting at 400 opens a new range.
                if (mutatingCouncilRange == null || councilRoad.ChainageToReverse > mutatingCouncilRange.MaxChainage)
                {
                    mutatingCouncilRange = ChainageRange.CreateFromChainage((DatabaseValue.Carriageway?)Job.Carriageway, councilRoad.ChainageFromForward, councilRoad.ChainageToForward,
                            councilRoad.ChainageFromReverse, councilRoad.ChainageToReverse);
                    councilRanges.Add(mutatingCouncilRange);
                    continue;
                }

                if (councilRoad.ChainageFromReverse > mutatingCouncilRange.MaxChainage)
                {
                    mutatingCouncilRange.MaxChainage = councilRoad.ChainageFromReverse;
                }
            }

            // Only the part of the asset's contract range that lies within the user's council
            // roads is kept.
            _allowedChainageRanges.AddRange(contractRanges.GetIntersectingChainageRanges(councilRanges));
        }

        /// <summary>
        /// Fills council, asset type, contract road, carriageway, point and distance past point; a
        /// missing asset or contract road alerts and closes the screen.
        /// </summary>
        private async Task LoadAssetDetails(int? filterCouncilId, int? assetId, DatabaseValue.Carriageway? carriageway, int? pointId, int? chainageFrom)
        {
            if (filterCouncilId != null)
            {
                // The council is optional: a missing one is logged and CouncilName is cleared,
                // without an alert.
                Council council = (await _councilService.WhereAsync(c => c._id == filterCouncilId))?.FirstOrDefault();
                if (council == null)
                    await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to select council {filterCouncilId} for job {Job?._id}");
                CouncilName = council?.Name;
            }

            Asset asset = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>().FindAsync(assetId);
            if (asset == null)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to find asset {assetId} for job {Job?._id}");
                ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                return;
            }
            // AssetType is set before the branch below, which decides whether the asset is
            // resolved by chainage.
            AssetType = await _assetTypeRepository.FindAsync(asset.AssetTypeID);

            // Only spatial type 1 assets with a start chainage resolve the contract road by
            // chainage; others are looked up by id alone.
            if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && Job.ChainageFrom != null)
            {
                // The contract road record is looked up at the job's start chainage on its
                // carriageway; a null carriageway becomes the enum's default value.
                Asset = await _assetWithContractRoadService.WithAssetIdAndChainage(assetId.GetValueOrDefault(), Job.ContractID,
                    (DatabaseValue.Carriageway)Job.Carriageway.GetValueOrDefault(), Job.ChainageFrom.GetValueOrDefault(), false);
                Carriageway = carriageway;

                // The point may be missing, in which case PointName is null and no distance is
                // computed.
                Point = (await _pointService.WhereAsync(p => p._id == pointId))?.FirstOrDefault();

                await RaisePropertyChanged(() => PointDisplayed);

                if (Point != null && chainageFrom != null)
                {
                    // Distance is measured from the point's chainage on the job's own carriageway;
                    // anything not Forward uses the reverse chainage. E.g. chainage 1250 with
                    // point Forward 1000 gives 250.
                    DistancePast = carriageway.GetValueOrDefault() != DatabaseValue.Carriageway.Forward ? chainageFrom.Value - Point.Reverse.GetValueOrDefault() : chainageFrom.Value - Point.Forward.GetValueOrDefault();
                }

                await RaisePropertyChanged(() => DistancePastDisplayed);
            }
            else
            {
                // Non-Linear assets, and Linear ones without a start chainage, leave Carriageway
                // and Point unset, so no lines or distance are shown.
                Asset = await _assetWithContractRoadService.WithAssetId(assetId.GetValueOrDefault(), null, false);
            }

            if (Asset == null)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to select asset {assetId} for job {Job?._id}");
                ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
            }
            else
            {
                AssetChanged?.Invoke(this, new AssetChangedEventArgs { SelectedAsset = Asset });
            }
        }

        /// <summary>
        /// Errors are caught here and the alert does not close the screen, so LoadJob carries on to
        /// the later steps.
        /// </summary>
        private async Task SetJobType(int interventionId)
        {
            try
            {
                // Looks up the intervention again by id instead of reading Intervention, which
                // LoadActivityDetails has not set yet at this point.
                Intervention intervention = (await _interventionService.WhereAsync(i => i._id == interventionId))?.FirstOrDefault();
                JobType = await _jobTypeRepository.FindAsync(intervention?.JobTypeID);
                HazardJobType = await _jobTypeRepository.FindAsync(JobType?.HazardJobTypeID);
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, $"Error loading activity type for job {Job._id}, intervention id {interventionId}", e);
                ShowAlert(StandardErrorTitle, StandardErrorMessage, false);
            }
        }

        /// <summary>
        /// A missing contract closes the screen; a missing region is logged only and leaves
        /// RegionName null.
        /// </summary>
        private async Task LoadContractDetails(int contractId)
        {
            Contract selectedContract = (await _contractService.WhereAsync(c => c._id == contractId))?.FirstOrDefault();
            if (selectedContract == null)
            {
                await _logService.AddLog(LogLevel.Critical, LogName,
                    $"Unable to select contract {contractId} for job {Job?._id ?? 0}");
                ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                return;
            }

            ContractName = selectedContract.Name;

            Region selectedRegion = (await _regionService.WhereAsync(r => r._id == selectedContract.RegionID))?.FirstOrDefault();
            if (selectedRegion == null)
            {
                await _logService.AddLog(LogLevel.Critical, LogName,
                    $"Unable to select region {selectedContract?.RegionID} for job {Job?._id ?? 0}");
                // Don't know what action to take here, so just log and continue
            }

            RegionName = selectedRegion?.Name;
        }

        /// <summary>
        /// Loads intervention, activity and unit, then decides whether to show completed and
        /// remaining quantities; a missing intervention id skips the lookups but still runs the
        /// timesheet check.
        /// </summary>
        private async Task LoadActivityDetails(int? interventionId)
        {
            int? activityID = null, unitID = null;

            if (interventionId.HasValue)
            {
                // Get intervention for jobID
                Intervention = (await _interventionService.WhereAsync(i => i._id == interventionId))?.FirstOrDefault();
                if (Intervention == null)
                {
                    await _logService.AddLog(LogLevel.Critical, LogName,
                        $"Unable to find intervention {interventionId} for job {Job._id}");
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                    return;
                }
                activityID = Intervention.ActivityID;
                // The job's own unit overrides the intervention's default unit.
                unitID = Job.UnitID == null ? Intervention.UnitID : Job.UnitID;
            }

            if (activityID != null)
            {
                // Get activity for Intervention.ActivityID and display
                Activity = (await _activityService.WhereAsync(a => a._id == activityID))?.FirstOrDefault();
                if (Activity == null)
                {
                    await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to find activity {activityID} for job {Job._id}");
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                    return;
                }
            }

            if (unitID != null)
            {
                Unit = (await _unitRepository.WhereAsync(a => a._id == unitID))?.FirstOrDefault();
                if (Unit == null)
                {
                    await _logService.AddLog(LogLevel.Critical, LogName, $"Unable to find unit {unitID} for job {Job._id}");
                    // Returning here also skips the timesheet quantities below.
                    return; // Not critical since units can be removed.
                }
            }

            // The user's company must grant the device timesheet permission for remaining quantity
            // to be shown.
            var enableTimesheets = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Create Timesheets", false, null, null);
            ITimesheetItemService timesheetItemService = Mvx.IoCProvider.Resolve<ITimesheetItemService>();
            // The same filter is reused for GetQuantitySum below, so the completed total counts
            // only this job's quantity timesheet items.
            var filter = new TimesheetItemFilter
            {
                SourceTableName = "Job",
                SourceTableID = Job._id,
                TimesheetTypeType = DatabaseValue.TimesheetTypeType.Quantity
            };
            var timesheetItems = await timesheetItemService.GetList(filter);
            ITimesheetTypeWithCompanyService timesheetTypeWithCompanyService = Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>();
            var timesheetTypesWithCompany = await timesheetTypeWithCompanyService
                .GetList(new TimesheetTypeWithCompanyFilter
                {
                    ContractId = Job.ContractID,
                    Display = new List<DatabaseValue.TimesheetTypeDisplay>
                    {
                    DatabaseValue.TimesheetTypeDisplay.JobComplete,
                    DatabaseValue.TimesheetTypeDisplay.JobNoConfirmation,
                    DatabaseValue.TimesheetTypeDisplay.JobNotComplete
                    },
                    Types = new List<DatabaseValue.TimesheetTypeType>
                    {
                    DatabaseValue.TimesheetTypeType.Quantity
                    }
                });

            // Remaining quantity is only shown when the job has a quantity, there are quantity
            // timesheets or types for the contract, and the user may create timesheets.
            ShowingRemainingQuantity = (Job.Quantity != null && (!timesheetItems.IsNullOrEmpty() || !timesheetTypesWithCompany.IsNullOrEmpty())) && enableTimesheets;

            if (ShowingRemainingQuantity)
            {
                // CompletedQuantity is set before RemainingQuantity so the progress values it
                // raises already use the new completed amount.
                decimal quantitySum = await timesheetItemService.GetQuantitySum(filter);
                CompletedQuantity = quantitySum;
                CompletedQuantityDescription = $"{CompletedQuantity} completed";
                // E.g. job quantity 10 and timesheet sum 3.5 gives 6.5 remaining.
                RemainingQuantity = Job.Quantity.GetValueOrDefault() - CompletedQuantity;
            }
        }
        /// <summary>
        /// Places a single point marker at the job's GPS position; the layer is cleared first, so a
        /// job without coordinates ends up with no job marker.
        /// </summary>
        private async Task AddJobMarkerToMap(double? latitude, double? longitude)
        {
            MapViewModel.RemoveItems(JobLocationKey);

            if (latitude != null && longitude != null)
            {
                EditJobMapItemViewModel jobMapItem = new EditJobMapItemViewModel
                {
                    LocationGeometry = new NetTopologySuite.Geometries.Point(longitude.Value, latitude.Value),
                    Draggable = false,
                    MarkerType = MapMarkerType.Point
                };
                // A job with a resolved job type is shown with the completion marker style;
                // otherwise the plain job style.
                jobMapItem.ActivityType = JobType == null ? JobActivityType.Job : JobActivityType.Completion;
                jobMapItem.JobType = JobType;
                // The intervention's marker text and colours are preferred, falling back to the
                // activity's for each value separately.
                jobMapItem.ActivityMarkerText = Intervention?.MarkerText ?? Activity?.MarkerText;
                jobMapItem.ActivityMarkerBackColour = Intervention?.MarkerBackColour ?? Activity?.MarkerBackColour;
                jobMapItem.ActivityMarkerForeColour = Intervention?.MarkerForeColour ?? Activity?.MarkerForeColour;

                // A point job has a single marker, so earlier locations are replaced.
                _jobLocations.Clear();
                _jobLocations.Add(jobMapItem);

                await MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, false, true, null, null, false, null);
            }
        }

        /// <summary>
        /// When closeAfter is true, dismissing the alert closes this view model through the
        /// navigation service; otherwise the alert simply dismisses.
        /// </summary>
        private void ShowAlert(string title, string message, bool closeAfter)
        {
            AlertConfig config = new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = closeAfter ? () => _navigationService.Close(this) : null
            };
            _userDialogService.Alert(config);
        }

        /// <summary>
        /// Builds the overview rows in order: Job ID when positive, creator, creation time, due
        /// time when set, assigned user and status; errors are caught here and the alert leaves the
        /// screen open.
        /// </summary>
        private async Task LoadOverview()
        {
            try
            {
                ShowOverview = true;

                var assignedUser = (await _systemUserRepository.WhereAsync(u => u._id == Job.AssignedUserID))?.FirstOrDefault();

                // Any state other than incomplete counts as complete; an incomplete job with an
                // approved date shows as approved.
                string jobStatus = Job.Completed != (int)JobStatus.Incomplete
                    ? "Complete"
                    : (Job.ApprovedDate.HasValue ? "Approved" : "Incomplete");
                // Created and due dates are stored as Unix times and converted before formatting
                // with the long date format and the company time format.
                DateTime createdDate = Job.CreatedDate.AsUnixTime();
                DateTime? dueDate = Job.DueDate.AsUnixTime();

                List<OverviewItem> items = new List<OverviewItem>
                {
                    new()
                    {
                        Label = "Job created by",
                        Value = Job.CreatedFirstName + " " + Job.CreatedLastName
                    },
                    new()
                    {
                        Label = "Created on",
                        Value = createdDate.ToString(Constants.LongDateOnlyFormat) + " at " + createdDate.ToString(CompanySettings.TimeFormat)
                    }
                };

                if (dueDate.HasValue)
                    items.Add(new OverviewItem { Label = "Due by", Value = dueDate.Value.ToString(Constants.LongDateOnlyFormat) + " at " + dueDate.Value.ToString(CompanySettings.TimeFormat) });

                items.AddRange(new[]
                {
                    new OverviewItem
                    {
                        // The space is added only when a first name is present, e.g. no first name
                        // gives just the last name and no assigned user gives an empty value.
                        Label = "Assigned to",
                        Value =
                            assignedUser?.Firstname +
                            ((assignedUser?.Firstname ?? "") != "" ? " " : "") +
                            assignedUser?.Lastname
                    },
                    new OverviewItem {Label = "Currently", Value = jobStatus}
                });

                // Non-positive ids are not shown, so the Job ID row appears only for positive ids.
                if (Job._id > 0)
                {
                    items.Insert(0, new OverviewItem { Label = "Job ID", Value = Job._id.ToString() });
                }

                // ReplaceWith swaps the contents of the existing collection, so bindings to
                // OverviewItems keep the same instance.
                OverviewItems.ReplaceWith(items);
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, $"Error loading overview for job {Job._id}", e);
                ShowAlert(StandardErrorTitle, StandardErrorMessage, false);
            }
        }

        public bool ShowingRemainingQuantity
        {
            get => _showingRemainingQuantity;
            set => SetProperty(ref _showingRemainingQuantity, value);
        }
        /// <summary>
        /// Also raises the three progress values, since each one divides the completed amount by
        /// the job quantity.
        /// </summary>
        public decimal? CompletedQuantity
        {
            get => _completedQuantity;
            set
            {
                this.SetProperty(ref this._completedQuantity, value);
                this.RaisePropertyChanged(() => QuantityProgress);
                this.RaisePropertyChanged(() => QuantityProgressPercentage);
                this.RaisePropertyChanged(() => RemainingQuantityPercentage);
            }
        }

        public string CompletedQuantityDescription
        {
            get => _completedQuantityDescription;
            set => SetProperty(ref _completedQuantityDescription, value);
        }

        /// <summary>
        /// Assigns the field directly, so no change is raised for RemainingQuantity itself, only
        /// for RemainingQuantityDescription.
        /// </summary>
        public decimal? RemainingQuantity
        {
            get => _remainingQuantity;
            set
            {
                _remainingQuantity = value;
                RaisePropertyChanged(() => RemainingQuantityDescription);
            }
        }
        /// <summary>
        /// Math.Max clamps the shown figure at zero, so an over-completed job reads "0 remaining"
        /// rather than a negative amount; the value is formatted to at most two decimals, e.g. 12.5
        /// total and 4.25 done gives "8.25 remaining".
        /// </summary>
        public string RemainingQuantityDescription => _remainingQuantity.HasValue ? $"{Math.Max(_remainingQuantity.GetValueOrDefault(), 0):0.##} remaining" : "";

        public decimal QuantityProgress
        {
            get
            {
                decimal completedQuantity = _completedQuantity.GetValueOrDefault();
                // A missing job quantity falls back to 1, so the ratio is the completed amount
                // itself; e.g. 3 completed with no quantity gives 3, not a division by null.
                decimal totalQuantity = Job?.Quantity ?? 1;
                // A job quantity of exactly zero makes this divide by zero and throw; the quantity
                // is only null-checked above.
                return completedQuantity / totalQuantity;
            }
        }

        /// <summary>
        /// Truncates rather than rounds and is not capped, so 7 completed of 5 gives 140 while
        /// 0.999 gives 99.
        /// </summary>
        public int QuantityProgressPercentage => (int)(QuantityProgress * 100);

        /// <summary>
        /// Capped at 100 for display only; e.g. 7 completed of 5 shows "100%" while
        /// QuantityProgressPercentage still reports 140.
        /// </summary>
        public string RemainingQuantityPercentage => Math.Min(QuantityProgress * 100, 100).ToString("##0") + "%";

        /// <summary>
        /// Carries the contract road record that LoadAssetDetails resolved for the job's asset.
        /// </summary>
        public class AssetChangedEventArgs
        {
            public AssetWithContractRoad SelectedAsset { get; set; }
        }

        /// <summary>
        /// One row of comment history: Header holds the author, age and any parent suffix, and
        /// Value the comment text.
        /// </summary>
        public class HistoricalItem
        {
            public string Header { get; set; }
            public string Value { get; set; }
        }
    }
}
