/*
 * Builds and saves a job from a contract, an intervention, a GPS position and a list of asset
 * types, and can record voice at the same time so the transcribed text becomes a job comment.
 * CreateJob takes the contract and intervention from the parameters or from database settings. It
 * then finds the asset, chainage and carriageway near the position, derives the point, contract
 * road and classification, and sets the response, due date, approval and assigned user. After
 * inserting the job it publishes a JobSaved message and saves the pending voice comment, job
 * assets, photos and any parameter comment. Keyword matching on comment text can then replace the
 * intervention and save the job again. Four static semaphores let only one write at a time reach
 * each of the job, job asset, comment and photo repositories, across every instance.
 */
using Acr.UserDialogs;

using NormeTix.Data;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;

using MvvmCross;
using MvvmCross.Plugin.Messenger;

using NetTopologySuite.Geometries;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Point = NormeTix.Models.Point;

namespace NormeTix.Services
{
    public class QuickJobService : IQuickJobService
    {
        /// <summary>
        /// Input for CreateJob. Null values fall back as follows: ContractId to the "Default
        /// Contract" setting, InterventionId to the per-contract "Co Pilot InterventionId" setting,
        /// DistanceBuffer to 50, and GpsLat/GpsLong to the tracked device location. SavePhotos uses
        /// only one photo source: PhotoBytes first, then PhotoUniqueId, then PhotoId.
        /// </summary>
        public class CreateJobParameters : ICreateJobParameters
        {
            public int? ContractId { get; set; }
            public List<int> AssetTypeIds { get; set; }
            public int? DefaultAssetId { get; set; }
            public int? InterventionId { get; set; }
            public string Comment { get; set; }
            public decimal? GpsLat { get; set; }
            public decimal? GpsLong { get; set; }
            public int? DistanceBuffer { get; set; }
            public int? PhotoId { get; set; }
            public string PhotoUniqueId { get; set; }
            public List<byte[]> PhotoBytes { get; set; }
            /// <summary>
            /// When true, CreateJob and ErrorCreatingJob show a green or red toast for six seconds.
            /// It is on by default.
            /// </summary>
            public bool ShowResultToast { get; set; } = true;
            public bool CanSpeechToText { get; set; }
            /// <summary>
            /// Called just before the first insert, after every derived field is set, so it can
            /// override any of them.
            /// </summary>
            public Action<Job> PreSave { get; set; }
            /// <summary>
            /// Called once the job has been saved and the voice result has been handled. Depending
            /// on timing, the recording callback calls it (job already saved), or CreateJob calls
            /// it after the save (recording ended first).
            /// </summary>
            public Action<Job> AfterJobSavedAndRecordingFinished { get; set; }
            /// <summary>
            /// Chooses which keyword matcher SetJobInterventionFromComment uses. Values outside the
            /// three handled cases turn keyword matching off.
            /// </summary>
            public DatabaseValue.CoPilotKeywordDetectionMode KeywordDetectionMode { get; set; } = DatabaseValue.CoPilotKeywordDetectionMode.InterventionKeyword;
        }

        /// <summary>
        /// Job is set only on success, and ErrorMessage only on failure.
        /// </summary>
        public class CreateJobResult : ICreateJobResult
        {
            public Job Job { get; set; }
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Static SemaphoreSlim(1, 1) instances are shared by every QuickJobService, so inserts
        /// into each table are serialized across instances. Each WaitAsync is paired with a Release
        /// in a finally block.
        /// </summary>
        private static readonly SemaphoreSlim _jobSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _jobAssetSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _jobCommentSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _photoSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Carries the looked-up job types and the chosen response from
        /// FillResponseDueDateAndApprovalDetails to SetAssignedDetails. When the response has a
        /// HazardResponseID, HazardJobType drives assignment.
        /// </summary>
        public class ResponseDueDateAndApprovalResult
        {
            public JobType HazardJobType { get; set; }
            public JobType JobType { get; set; }
            public Response Response { get; set; }
        }

        private readonly IActivityService _activityService;
        private readonly IAssetService _assetService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IReadableRepositoryAsync<AssetTypeParent> _assetTypeParentRepository;
        private readonly IClassificationService _classificationService;
        private readonly ICompanyOrSystemUserService _companyOrSystemUserService;
        private readonly IContractAdministratorService _contractAdministratorService;
        private readonly IReadableRepositoryAsync<Contract> _contractRepository;
        private readonly IContractRoadService _contractRoadService;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IInterventionService _interventionService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<JobAsset> _jobAssetRepository;
        private readonly IWritableRepositoryAsync<JobComment> _jobCommentRepository;
        private readonly ILocationService _locationService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly IPhotoService _photoService;
        private readonly IPointService _pointService;
        private readonly IReadableRepositoryAsync<Response> _responseRepository;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        /// <summary>
        /// This field is not readonly because CreateJob resolves it from the MvvmCross IoC
        /// container the first time speech is requested. It stays null if nothing is registered.
        /// </summary>
        private ISpeechToTextService _speechToTextService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IReadableRepositoryAsync<PublicHoliday> _publicHolidayRepository;
        private readonly IReadableRepositoryAsync<PublicHolidayContract> _publicHolidayContractRepository;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// LogKey tags debug logs through LogKeyList and is public so other code can filter on it.
        /// </summary>
        public const string LogKey = "QuickJob";
        private const int ToastSeconds = 6;

        private readonly List<string> LogKeyList = new List<string>() { LogKey };

        /// <summary>
        /// Only stores the injected services and repositories. Nothing is validated or resolved
        /// here; the speech service is resolved later, on demand.
        /// </summary>
        public QuickJobService(IActivityService activityService,
                IAssetService assetService,
                IAssetLocationService assetLocationService,
                IReadableRepositoryAsync<AssetType> assetTypeRepository,
                IReadableRepositoryAsync<AssetTypeParent> assetTypeParentRepository,
                IClassificationService classificationService,
                ICompanyOrSystemUserService companyOrSystemUserService,
                IContractAdministratorService contractAdministratorService,
                IReadableRepositoryAsync<Contract> contractRepository,
                IContractRoadService contractRoadService,
                IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
                IDbSettingService dbSettingService,
                IFullSyncService fullSyncService,
                IInterventionService interventionService,
                IWritableRepositoryAsync<Job> jobRepository,
                IWritableRepositoryAsync<JobAsset> jobAssetRepository,
                IWritableRepositoryAsync<JobComment> jobCommentRepository,
                ILocationService locationService,
                ILocationTrackingService locationTrackingService,
                ILogService logService,
                IMvxMessenger messenger,
                IWritableRepositoryAsync<Photo> photoRepository,
                IPhotoService photoService,
                IPointService pointService,
                IReadableRepositoryAsync<Response> responseRepository,
                IReadableRepositoryAsync<Road> roadRepository,
                IReadableRepositoryAsync<SystemUser> systemUserRepository,
                IUserDialogs userDialogService,
                IReadableRepositoryAsync<PublicHoliday> publicHolidayRepository,
                IReadableRepositoryAsync<PublicHolidayContract> publicHolidayContractRepository,
                IReadableRepositoryAsync<JobType> jobTypeRepository,
                IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository)
        {
            _activityService = activityService;
            _assetService = assetService;
            _assetLocationService = assetLocationService;
            _assetTypeRepository = assetTypeRepository;
            _assetTypeParentRepository = assetTypeParentRepository;
            _classificationService = classificationService;
            _companyOrSystemUserService = companyOrSystemUserService;
            _contractAdministratorService = contractAdministratorService;
            _contractRepository = contractRepository;
            _contractRoadService = contractRoadService;
            _contractSettingRepository = contractSettingRepository;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _interventionService = interventionService;
            _jobRepository = jobRepository;
            _jobAssetRepository = jobAssetRepository;
            _jobCommentRepository = jobCommentRepository;
            _locationService = locationService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _messenger = messenger;
            _photoRepository = photoRepository;
            _photoService = photoService;
            _pointService = pointService;
            _responseRepository = responseRepository;
            _roadRepository = roadRepository;
            _systemUserRepository = systemUserRepository;
            _userDialogService = userDialogService;
            _publicHolidayRepository = publicHolidayRepository;
            _publicHolidayContractRepository = publicHolidayContractRepository;
            _jobTypeRepository = jobTypeRepository;
            _contractJobTypeRepository = contractJobTypeRepository;
        }

        /// <summary>
        /// Returns a failed result instead of throwing. Validation failures go through
        /// ErrorCreatingJob, and any exception is caught, logged as critical, and reported as "An
        /// unknown error occurred". Voice recording may still be running when this returns.
        /// </summary>
        public async Task<ICreateJobResult> CreateJob(ICreateJobParameters parameters = null)
        {
            var job = new Job();

            try
            {
                // The recording callbacks capture these locals. pendingComment keeps text that
                // arrived before the job was saved. invokeFinishedActionAfterJobSave records that
                // recording failed before the save. Both are checked after the insert.
                string pendingComment = null;
                bool invokeFinishedActionAfterJobSave = false;

                var contractId = await GetContractId(parameters);
                // Reads the active contract setting ShowInterventionsWithPrioritiesOnly. The
                // comparison is case-insensitive, so "True" counts, and a missing setting or value
                // means false. When true, keyword matching only considers interventions that have
                // a priority for the job's road category.
                var contractSetting = await _contractSettingRepository.FindAsync(cs => cs.ContractID == contractId &&
                        cs.Status == (int)DatabaseValue.Status.Active &&
                        cs.Name == "ShowInterventionsWithPrioritiesOnly", CancellationToken.None);
                var onlyIncludeInterventionsWithPriorities = contractSetting?.Value?.ToLower() == "true";

                // A new recording starts only when none is running. This is also true when the
                // service is still null. A second CreateJob call during an active recording skips
                // voice and does not interrupt the first.
                if (_speechToTextService?.IsRecording != true)
                {
                    // If TryResolve finds nothing, RecordVoice still publishes the start message,
                    // but StartRecording is skipped through the null-conditional. Neither callback
                    // then ever runs.
                    if (_speechToTextService == null && (parameters?.CanSpeechToText ?? false))
                        Mvx.IoCProvider.TryResolve(out _speechToTextService);
                    if (parameters?.CanSpeechToText ?? false)
                    {
                        await _logService.AddLog(LogLevel.Debug, nameof(QuickJobService), $"Starting voice recording", LogKeyList);
                        // RecordVoice returns at once, and the callbacks run when recording ends.
                        // The code treats a nonzero job._id as "already saved". If the job is
                        // saved, the text is added as a comment now; otherwise it is stored for
                        // CreateJob to apply after the insert.
                        RecordVoice(parameters, async text => {
                            if (await RecordingSuccessful(job, text, parameters?.KeywordDetectionMode ?? DatabaseValue.CoPilotKeywordDetectionMode.InterventionKeyword, onlyIncludeInterventionsWithPriorities))
                            {
                                parameters?.AfterJobSavedAndRecordingFinished?.Invoke(job);
                            }
                            else
                            {
                                pendingComment = text;
                            }
                        }, () => {
                            // Failure callback. If the job is already saved, the finished action
                            // fires immediately. Otherwise the flag makes CreateJob fire it right
                            // after saving.
                            if (job._id != 0)
                            {
                                parameters?.AfterJobSavedAndRecordingFinished?.Invoke(job);
                            }
                            else
                            {
                                invokeFinishedActionAfterJobSave = true;
                            }
                            return Task.FromResult(true);
                        });
                    }
                }

                // A missing contract is passed as 0 here. The check below rejects that case
                // anyway, before the intervention is used.
                var intervention = await GetIntervention(contractId.GetValueOrDefault(), parameters);

                // The message shown follows the order of the checks. A missing contract points to
                // settings, then empty asset types, then a missing or inactive intervention. For
                // example, with a contract but no asset types, the user sees "No applicable asset
                // types could be found."
                if (!contractId.HasValue || parameters.AssetTypeIds.IsNullOrEmpty() || intervention == null)
                {
                    return await ErrorCreatingJob(
                        parameters.ShowResultToast,
                        $"Tried to create a quick job, but don't have contract: {contractId}, asset types: {parameters.AssetTypeIds} or intervention {intervention} .",
                        $"Job cannot be created. {(!contractId.HasValue ? "Please select a default contract in your settings." : parameters.AssetTypeIds.IsNullOrEmpty() ? "No applicable asset types could be found." : "Please define an Intervention in your CoPilot settings.")}");
                }

                // These are the defaults for a quick job. Priority starts at 1 and becomes 4 in
                // FillResponseDueDateAndApprovalDetails when the matched response has a hazard
                // response.
                job.CoPilot = true;
                job.ContractID = contractId.Value;
                job.InterventionID = intervention._id;
                job.UnitID = intervention.UnitID;
                job.Quantity = 1;
                job.Priority = 1;

                // Supplied coordinates are used only when both are present. The device position is
                // still stored separately in the DeviceGPS fields and may be null without causing
                // an error. Otherwise both pairs come from the tracked current location.
                if (parameters?.GpsLat != null && parameters?.GpsLong != null)
                {
                    job.GPSLat = parameters.GpsLat;
                    job.GPSLong = parameters.GpsLong;
                    job.DeviceGPSLat = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Latitude;
                    job.DeviceGPSLong = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Longitude;
                }
                else
                {
                    job.GPSLat = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Latitude;
                    job.GPSLong = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Longitude;
                    job.DeviceGPSLat = job.GPSLat;
                    job.DeviceGPSLong = job.GPSLong;
                }

                // Later steps cast GPSLat and GPSLong to double to build coordinates, so a job
                // without both values stops here.
                if (job.GPSLat == null || job.GPSLong == null)
                {
                    return await ErrorCreatingJob(
                        parameters.ShowResultToast,
                        "Tried to create a quick job, but don't have a current location.",
                        $"Job cannot be created. We don't currently have a location for your device.");
                }

                // On success, SetLocationFromGps writes AssetID, AssetUniqueID, ChainageFrom and
                // Carriageway onto the job. It returns null and leaves the job unchanged when no
                // asset of the given types lies within the buffer.
                var asset = await SetLocationFromGps(parameters, parameters.AssetTypeIds, job);

                if (asset == null)
                {
                    // Falls back to the default asset, looking up id 0 when none is given. On this
                    // path only the asset ids are set, and ChainageFrom and Carriageway stay null.
                    asset = await _assetService.FindAssetCore(parameters?.DefaultAssetId ?? 0);
                    if (asset == null)
                    {
                        return await ErrorCreatingJob(
                            parameters.ShowResultToast,
                            $"Tried to create a quick job, but no asset could be determined. Asset types: {parameters?.AssetTypeIds}, Location: {job.GPSLat}, {job.GPSLong}, Default Asset ID: {parameters?.DefaultAssetId}",
                            $"Job cannot be created. We couldn't determine a location for your job.");
                    }

                    job.AssetID = asset._id;
                    job.AssetUniqueID = asset.UniqueID;
                }

                // For an asset type with SpatialType 1, SetPointAndContractRoad is tried. It
                // returns null without chainage, which happens on the default-asset path;
                // GetClassification then tries to derive the point itself.
                var assetType = await _assetTypeRepository.FindAsync(asset.AssetTypeID);
                Point point = null;
                if (assetType.SpatialType == 1)
                {
                    point = await SetPointAndContractRoad(job);
                }

                // CreatedDate, and AssignedDate further down, use the local-time Unix value. The
                // modification stamps use TimeUtility.UnixTime.
                var systemUser = await _systemUserRepository.FindAsync(App.UserID);

                job.CreatedUserID = systemUser._id;
                job.CreatedFirstName = systemUser.Firstname;
                job.CreatedLastName = systemUser.Lastname;
                job.CreatedDate = TimeUtility.UnixTimeLocal;
                job.ActualModified = TimeUtility.UnixTime;
                job.Modified = TimeUtility.UnixTime;
                job.ModifiedUserID = App.UserID;

                // An existing UniqueID is kept. AddJobComment, SaveJobAssets and SavePhotos use it
                // to find the stored job when the _id lookup finds nothing.
                if (job.UniqueID == null)
                    job.UniqueID = Guid.NewGuid().ToString();

                // GetClassification may re-derive the chainage, carriageway and point from the
                // asset and GPS, but only for the lookup. The job's ChainageFrom, Carriageway and
                // PointID are not changed by it.
                var classification = await GetClassification(job, asset, assetType, point);

                if (classification == null)
                {
                    return await ErrorCreatingJob(
                        parameters.ShowResultToast,
                        $"Tried to create a quick job, but no classification could be determined. Asset: {job.AssetID}, Road: {point?.RoadID}, Point: {point?._id}, Carriageway: {job.Carriageway}, Chainage: {job.ChainageFrom}",
                        $"Job cannot be created. We couldn't determine a classification for your current location.");
                }

                job.RoadCategory = classification?.RoadClass;
                job.AssignedDate = TimeUtility.UnixTimeLocal;

                // A classification without a RoadClass gives road class 0, which is then used to
                // pick responses.
                var roadClass = classification?.RoadClass ?? 0;
                // AssignedDate must be set first, because SetResponseAndDueDate computes DueDate
                // from it.
                var responseAndDueDate = await FillResponseDueDateAndApprovalDetails(job, intervention, roadClass);

                // Assignment uses the job type of the final response. If that response has a
                // HazardResponseID, the hazard job type is used instead.
                await SetAssignedDetails(job, responseAndDueDate.Response, responseAndDueDate.JobType, responseAndDueDate.HazardJobType);

                parameters.PreSave?.Invoke(job);


                try
                {
                    // Only the insert is inside the semaphore; building the job above is not
                    // serialized.
                    await _jobSemaphore.WaitAsync();

                    await _jobRepository.InsertOrUpdateAsync(job);
                }
                finally
                {
                    _jobSemaphore.Release();
                }

                var result = new CreateJobResult
                {
                    Job = job,
                    Success = true
                };

                // JobSaved is published before the comments, job assets and photos are written, so
                // subscribers get the job before those related rows exist.
                _messenger.Publish(new QuickJobMessage(this)
                {
                    Message = QuickJobMessage.MessageType.JobSaved,
                    JobSavedDetails = new QuickJobMessage.JobSaved()
                    {
                        Job = job
                    }
                });

                // Applies a voice result that arrived before the save. Pending text is added as a
                // comment from the job's creator and keyword matched, and the finished action
                // fires in either case.
                if (pendingComment != null || invokeFinishedActionAfterJobSave)
                {
                    if (pendingComment != null)
                    {
                        await AddJobComment(job._id, job.UniqueID, pendingComment, job.CreatedFirstName, job.CreatedLastName);
                        await SetJobInterventionFromComment(job, pendingComment, parameters?.KeywordDetectionMode ?? DatabaseValue.CoPilotKeywordDetectionMode.InterventionKeyword, onlyIncludeInterventionsWithPriorities);
                    }
                    parameters?.AfterJobSavedAndRecordingFinished?.Invoke(job);
                }

                // Job assets and photos are written after the insert because they reference
                // job._id and job.UniqueID.
                await SaveJobAssets(job, asset);
                await SavePhotos(parameters, job._id, job.UniqueID);

                // The parameter comment is keyword matched after any pending voice comment. If
                // both match, the intervention chosen here replaces the earlier one.
                if (parameters?.Comment != null)
                {
                    await AddJobComment(job._id, job.UniqueID, parameters?.Comment, systemUser?.Firstname, systemUser?.Lastname);
                    await SetJobInterventionFromComment(job, parameters?.Comment, parameters?.KeywordDetectionMode ?? DatabaseValue.CoPilotKeywordDetectionMode.InterventionKeyword, onlyIncludeInterventionsWithPriorities);
                }

                if (parameters.ShowResultToast)
                {
                    _userDialogService.Toast(new ToastConfig($" A new job has been created")
                    {
                        BackgroundColor = Colour.ColourGood,
                        Duration = TimeSpan.FromSeconds(ToastSeconds),
                        MessageTextColor = Color.White
                    });
                }

                return result;
            }
            catch (Exception e)
            {
                // The job's string form is logged with the exception. The partly built job is not
                // returned to the caller.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to save job, {job}", e, _fullSyncService.LastUsedHost);

                return new CreateJobResult
                {
                    Success = false,
                    ErrorMessage = "An unknown error occurred"
                };
            }
        }

        /// <summary>
        /// Stops any running recording so its callback does not run for a job that will never be
        /// saved. Then it logs a critical entry with the technical message and shows the user
        /// message as a red toast when asked.
        /// </summary>
        private async Task<ICreateJobResult> ErrorCreatingJob(bool showToast, string log, string errorMessage)
        {
            StopRecording();

            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), log, _fullSyncService.LastUsedHost);

            if (showToast)
            {
                _userDialogService.Toast(new ToastConfig(errorMessage)
                {
                    BackgroundColor = Colour.ColourBad,
                    Duration = TimeSpan.FromSeconds(ToastSeconds),
                    MessageTextColor = Color.White
                });
            }

            return new CreateJobResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// The parameter value wins, and the database getter is only awaited when the parameter
        /// getter returns null. For example, ContractId 5 gives 5 without reading settings, while a
        /// null ContractId reads the "Default Contract" setting. A null result is logged as
        /// critical with the table name.
        /// </summary>
        private async Task<int?> GetId(Func<int?> parameterGetter, Func<Task<int?>> databaseGetter, string table)
        {
            var id = parameterGetter?.Invoke() ?? await databaseGetter?.Invoke();

            if (id == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Tried to create a quick job, but no {table} could be found for {parameterGetter?.Invoke()} / {await databaseGetter?.Invoke()}.", _fullSyncService.LastUsedHost);
                return null;
            }
            return id;
        }

        private async Task<int?> GetContractId(ICreateJobParameters parameters)
        {
            return await GetId(
                  parameterGetter: () => { return parameters?.ContractId; },
                  databaseGetter: async () => { return await _dbSettingService.GetIntValue("Default Contract"); },
                  table: "Contract");
        }

        /// <summary>
        /// The per-contract setting is stored as text and parsed with int.TryParse, so a
        /// non-numeric value counts as missing. With no id, id 0 is looked up. An intervention that
        /// is found is returned only when its Status is Active.
        /// </summary>
        private async Task<Intervention> GetIntervention(int contractId, ICreateJobParameters parameters)
        {
            var interventionId = await GetId(
                  parameterGetter: () => { return parameters?.InterventionId; },
                  databaseGetter: async () =>
                  {
                      var interventionIdStr = await _dbSettingService.GetIdValue("Co Pilot InterventionId", contractId);
                      var interventionIdIsNumber = int.TryParse(interventionIdStr, out var interventionIdInt);
                      return interventionIdIsNumber ? interventionIdInt : new int?();
                  },
                  table: "Intervention");

            var intervention = await _interventionService.Repository.FindAsync(interventionId ?? 0);
            return intervention?.Status == (int)DatabaseValue.Status.Active ? intervention : null;
        }

        /// <summary>
        /// Builds a NetTopologySuite point with X as longitude and Y as latitude, and filters asset
        /// cores of one type in the job's contract within the buffer (50 by default). The same
        /// point is passed as the location to sort by. The first result is returned, or null with a
        /// critical log when there are none.
        /// </summary>
        private async Task<AssetCore> GetAssetFromGps(ICreateJobParameters parameters, int assetTypeId, Job job)
        {
            var currentLocation = new NetTopologySuite.Geometries.Point(((double)job.GPSLong), (double)job.GPSLat);
            var assetFilter = new AssetFilter
            {
                AssetTypeIds = new List<int> { assetTypeId },
                ContractIds = new List<int> { job.ContractID },
                SpatialFilter = new SpatialFilter(currentLocation, parameters?.DistanceBuffer ?? 50),
                LocationToFilterAndSortBy = currentLocation
            };

            var assetCores = await _assetService.GetAssetCores(assetFilter, false);

            if (assetCores.Count == 0)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Tried to create a quick job, but no asset could be found. Asset type {assetTypeId}, GPS {job.GPSLat}, {job.GPSLong}, buffer {parameters?.DistanceBuffer ?? 50}.", _fullSyncService.LastUsedHost);
                return null;
            }

            return assetCores[0];
        }

        /// <summary>
        /// Coordinate takes longitude first, as X. All given asset types are searched in the job's
        /// contract within DistanceBuffer, or 50 by default. Carriageway is stored only when a
        /// chainage was found, so an asset without chainage leaves both fields null.
        /// </summary>
        private async Task<IAssetCore> SetLocationFromGps(ICreateJobParameters parameters, List<int> assetTypeIds, Job job)
        {
            var locationFilter = new LocationFilter
            {
                AssetTypeIds = assetTypeIds,
                ContractIds = new List<int> { job.ContractID },
                Location = new Coordinate((double)job.GPSLong, (double)job.GPSLat),
                LocationWithinRange = parameters?.DistanceBuffer ?? 50,
            };

            var locationDetail = await _locationService.GetLocationDetail(locationFilter);

            if (locationDetail?.Asset == null)
            {
                return null;
            }

            job.AssetID = locationDetail.Asset._id;
            job.AssetUniqueID = locationDetail.Asset.UniqueID;
            job.ChainageFrom = locationDetail.Chainage;
            job.Carriageway = locationDetail.Chainage == null ? null : (int?)locationDetail.Carriageway;

            return locationDetail?.Asset;
        }

        /// <summary>
        /// Needs ChainageFrom from SetLocationFromGps and returns null without it. The road is
        /// found by the job's AssetID. Carriageway is cast to the enum here, and a chainage from
        /// SetLocationFromGps always comes with one.
        /// </summary>
        private async Task<Point> SetPointAndContractRoad(Job job)
        {
            Point point = null;

            if (job.ChainageFrom == null)
            {
                return point;
            }

            var road = await _roadRepository.FindAsync(r => r.AssetID == job.AssetID);
            var roadId = road?._id;
            if (roadId != null)
            {
                // Takes the usable point for the road, chainage and carriageway in this contract.
                // PointID and PointUniqueID are set below, and become null when nothing is found.
                point = await _pointService.GetUsablePoint(roadId.Value, job.ChainageFrom.Value, (DatabaseValue.Carriageway)job.Carriageway, true, true, null, true, job.ContractID);

                // MinChainage and MaxChainage are both the job's single chainage, so only contract
                // roads covering that exact spot match. When several match, the first becomes the
                // job's contract road.
                var contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter
                {
                    AssetIDs = new List<int> { job.AssetID.GetValueOrDefault() },
                    ChainageRange = new ChainageRange { Carriageway = (DatabaseValue.Carriageway)job.Carriageway, MinChainage = job.ChainageFrom, MaxChainage = job.ChainageFrom },
                    ContractIDs = new List<int> { job.ContractID }
                });

                if (!contractRoads.IsNullOrEmpty())
                {
                    job.ContractRoadID = contractRoads[0]._id;
                    job.ContractRoadUniqueID = contractRoads[0].UniqueID;
                }
            }

            job.PointID = point?._id;
            job.PointUniqueID = point?.UniqueID;

            return point;
        }

        /// <summary>
        /// Returns the classification for the asset, contract, road, point, carriageway and
        /// chainage. For a SpatialType 1 asset with no point, the asset's location detail at the
        /// GPS position supplies the chainage and carriageway, and then a usable point. These
        /// values live in locals, feed only the classification call, and are not written back to
        /// the job.
        /// </summary>
        private async Task<Classification> GetClassification(Job job, IAssetCore asset, AssetType assetType, Point point)
        {
            var carriageway = job.Carriageway;
            var chainage = job.ChainageFrom;
            var roadId = point?.RoadID;

            if (assetType?.SpatialType == 1 && point == null)
            {
                LocationDetail locationDetail = await _locationService.GetLocationDetail(new LocationFilter
                {
                    Asset = asset,
                    Carriageway = (DatabaseValue.Carriageway?)job.Carriageway,
                    ContractIds = new List<int> { job.ContractID },
                    Location = new Coordinate((double)job.GPSLong, (double)job.GPSLat)
                });

                // The recomputed carriageway and chainage replace the job's values for the lookup,
                // even when they are null.
                carriageway = locationDetail?.Carriageway == null ? null : (int?)locationDetail?.Carriageway;
                chainage = locationDetail?.Chainage;

                if (locationDetail?.Chainage != null)
                {
                    var road = await _roadRepository.FindAsync(r => r.AssetID == asset._id);
                    roadId = road?._id;

                    if (roadId != null)
                    {
                        point = await _pointService.GetUsablePoint(roadId.Value, locationDetail.Chainage.Value, locationDetail.Carriageway, true, false, null, true, job.ContractID, null);
                    }
                }
                locationDetail = null;
            }

            // The single chainage is passed as both the start and the end of the range.
            var classification = await _classificationService.GetClassification(asset, job.ContractID, assetType, roadId, point, (DatabaseValue.Carriageway?)carriageway, chainage, chainage);
            return classification;
        }

        /// <summary>
        /// Loads the intervention's job type and that type's hazard job type. It then picks the
        /// response and due date. A new job (_id 0) whose job type has ActivityType 5 is marked
        /// "PRE APPROVED" by the current user. This also runs after a keyword change, where the
        /// saved job keeps its approval fields.
        /// </summary>
        private async Task<ResponseDueDateAndApprovalResult> FillResponseDueDateAndApprovalDetails(Job job, Intervention intervention, int roadClass)
        {
            var jobType = await _jobTypeRepository.FindAsync(intervention?.JobTypeID);
            var hazardJobType = await _jobTypeRepository.FindAsync(jobType?.HazardJobTypeID);
            var response = await SetResponseAndDueDate(job, roadClass, jobType);

            if (job._id == 0 && jobType.ActivityType == 5)
            {
                job.ApprovedNumber = "PRE APPROVED";
                job.ApprovedDate = TimeUtility.UnixTimeLocal;
                job.ApprovedUserID = App.UserID;
            }

            // A response with a HazardResponseID raises Priority to 4 and repeats the lookup.
            // ResponseID and DueDate then come from the priority-4 response. Priority is never
            // lowered here, so a job already at 4 stays at 4 on later calls.
            if (response != null && response.HazardResponseID != null)
            {
                job.Priority = 4;
                response = await SetResponseAndDueDate(job, roadClass, jobType);
            }

            return new ResponseDueDateAndApprovalResult
            {
                HazardJobType = hazardJobType,
                JobType = jobType,
                Response = response
            };
        }

        /// <summary>
        /// Publishes VoiceRecordingStart with a duration of 10, matching the value passed to
        /// StartRecording. When recording ends, VoiceRecordingStop is published with the success
        /// flag first. Then either the success action runs and is logged at debug level, or a
        /// critical log is written and the failure action runs.
        /// </summary>
        private void RecordVoice(ICreateJobParameters parameters, Func<string, Task> successAction, Func<Task> failureAction)
        {
            _messenger.Publish(new QuickJobMessage(this)
            {
                Message = QuickJobMessage.MessageType.VoiceRecordingStart,
                VoiceRecordingStartDetails = new QuickJobMessage.VoiceRecordingStart()
                {
                    RecordingDuration = 10
                }
            });

            _speechToTextService?.StartRecording(async (success, text, errorMessage) =>
            {
                _messenger.Publish(new QuickJobMessage(this)
                {
                    Message = QuickJobMessage.MessageType.VoiceRecordingStop,
                    VoiceRecordingStopDetails = new QuickJobMessage.VoiceRecordingStop()
                    {
                        Success = success
                    }
                });

                if (success)
                {
                    await successAction(text);
                    await _logService.AddLog(LogLevel.Debug, nameof(QuickJobService), "Speech to text success, " + text, LogKeyList);
                }
                else
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Failed to do speech to text, " + errorMessage, _fullSyncService.LastUsedHost);

                    if (failureAction != null)
                        await failureAction();
                }
            }, 10);
        }

        /// <summary>
        /// Public so callers can end a recording, as ErrorCreatingJob does. It does nothing when no
        /// speech service has been resolved.
        /// </summary>
        public void StopRecording()
        {
            _speechToTextService?.StopRecording();
        }

        /// <summary>
        /// A true result means the text was stored as a comment and keyword matched on the saved
        /// job. False means the job was not saved yet (_id 0), so the caller keeps the text for
        /// CreateJob.
        /// </summary>
        private async Task<bool> RecordingSuccessful(Job job, string text, DatabaseValue.CoPilotKeywordDetectionMode keywordDetectionMode, bool onlyIncludeInterventionsWithPriorities)
        {
            if (job._id != 0)
            {
                await AddJobComment(job._id, job.UniqueID, text, job.CreatedFirstName, job.CreatedLastName);
                await SetJobInterventionFromComment(job, text, keywordDetectionMode, onlyIncludeInterventionsWithPriorities);
                return true;
            }
            else
            {
                await _logService.AddLog(LogLevel.Debug, nameof(QuickJobService), $"RecordingSuccessful not successful, job._id == 0", LogKeyList);
                return false;
            }
        }

        /// <summary>
        /// When the id is null or not found in the repository, the job is looked up by UniqueID.
        /// The comment is dropped with a critical log if neither finds a job. Null names are stored
        /// as empty strings. Each comment gets a new UniqueID and is marked CoPilot.
        /// </summary>
        private async Task AddJobComment(int? jobId, string jobUniqueId, string comment, string userFirstName, string userLastName)
        {
            if (jobId == null || await _jobRepository.CountAsync(j => j._id == jobId) == 0)
            {
                if (!string.IsNullOrEmpty(jobUniqueId))
                {
                    var job = await _jobRepository.FindAsync(j => j.UniqueID == jobUniqueId);
                    jobId = job?._id;
                }
            }

            if (jobId == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to add JobComment as couldn't find job {jobUniqueId}", _fullSyncService.LastUsedHost);
                return;
            }

            var jobComment = new JobComment
            {
                ActualModified = TimeUtility.UnixTime,
                Comment = comment,
                CreatedFirstName = userFirstName ?? "",
                CreatedLastName = userLastName ?? "",
                JobID = jobId.Value,
                JobUniqueID = jobUniqueId,
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                Status = 0,
                UniqueID = Guid.NewGuid().ToString(),
                CoPilot = true
            };

            try
            {
                await _jobCommentSemaphore.WaitAsync();
                await _jobCommentRepository.InsertOrUpdateAsync(jobComment);
            }
            finally
            {
                _jobCommentSemaphore.Release();
            }
        }

        /// <summary>
        /// Turns the comment into word runs and loads the contract for its SpecificationID. The
        /// matcher is chosen by mode, optionally limited to the job's road category. It then sets
        /// the found intervention, recomputes the response, due date and approval, saves the job
        /// and publishes JobUpdated. The assigned user is not recalculated. No match leaves the job
        /// untouched, and exceptions are logged rather than thrown.
        /// </summary>
        private async Task SetJobInterventionFromComment(Job job, string comment, DatabaseValue.CoPilotKeywordDetectionMode detectionMode, bool onlyIncludeInterventionsWithPriorities)
        {
            try
            {
                var words = GetAllWordsAndCombinations(comment);

                var contract = await _contractRepository.FindAsync(job.ContractID);

                if (contract == null)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to find contract for job {job._id}/{job.UniqueID} when about to do keyword search using {comment}.", _fullSyncService.LastUsedHost);
                    return;
                }

                Intervention intervention;
                switch (detectionMode)
                {
                    case DatabaseValue.CoPilotKeywordDetectionMode.ActivityCodeAndInterventionCode:
                        intervention = await GetInterventionUsingActivityAndInterventionCode(job, contract, words, comment, onlyIncludeInterventionsWithPriorities ? job.RoadCategory : null);
                        break;
                    case DatabaseValue.CoPilotKeywordDetectionMode.ActivityCodeAndInterventionKeyword:
                        intervention = await GetInterventionUsingActivityAndInterventionKeywords(job, contract, words, comment, onlyIncludeInterventionsWithPriorities ? job.RoadCategory : null);
                        break;
                    case DatabaseValue.CoPilotKeywordDetectionMode.InterventionKeyword:
                        intervention = await GetInterventionUsingInterventionKeywords(words, contract, onlyIncludeInterventionsWithPriorities ? job.RoadCategory : null);
                        break;
                    default:
                        intervention = null;
                        break;
                }

                if (intervention == null) 
                    return;       

                var jobUniqueId = job.UniqueID;

                // When _id or InspectionID is negative, the in-memory job is replaced by the
                // stored record with the same UniqueID before it is edited. A missing record stops
                // the update.
                if ((job._id < 0 || job.InspectionID < 0))
                {
                    job = await _jobRepository.FindAsync(j => j.UniqueID == job.UniqueID);
                }

                if (job == null)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to set intervention from comment for job {jobUniqueId}, couldn't find the job!", _fullSyncService.LastUsedHost);
                    return;
                }
                
                job.InterventionID = intervention._id;

                // Uses the job's current Priority and its stored RoadCategory, or 0 when that is
                // null.
                await FillResponseDueDateAndApprovalDetails(job, intervention, job.RoadCategory ?? 0);

                await _jobRepository.InsertOrUpdateAsync(job);

                _messenger.Publish(new QuickJobMessage(this)
                {
                    Message = QuickJobMessage.MessageType.JobUpdated,
                    JobUpdatedDetails = new QuickJobMessage.JobUpdated()
                    {
                        Job = job
                    }
                });
            }
            catch (Exception e)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to set intervention from comment for job {job.UniqueID}", e, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Returns every run of consecutive words, grouped by starting word. For example, "pot hole
        /// big" gives "pot", "pot hole", "pot hole big", "hole", "hole big", "big". n words give
        /// n(n+1)/2 entries, so 10 words give 55. Splitting is on single spaces, so double spaces
        /// add empty entries.
        /// </summary>
        private List<string> GetAllWordsAndCombinations(string text)
        {
            var splitWords = text.Split(' ').ToList();
            var words = new List<string>();

            if (text != null)
            {
                for (int i = 0; i < splitWords.Count; i++)
                {
                    var splitWord = splitWords[i];

                    words.Add(splitWord);

                    var stringBuilder = new StringBuilder(splitWord);

                    for (var j = i + 1; j < splitWords.Count; j++)
                    {
                        stringBuilder.Append($" {splitWords[j]}");
                        words.Add(stringBuilder.ToString());
                    }
                }
            }

            return words;
        }

        /// <summary>
        /// Needs exactly one activity whose code appears among the word runs. Only the entries
        /// after that code in the run list are searched for intervention codes, and exactly one
        /// intervention must match. For example, the runs of "A1 B2" are ["A1", "A1 B2", "B2"], so
        /// the candidates after "A1" are ["A1 B2", "B2"].
        /// </summary>
        private async Task<Intervention> GetInterventionUsingActivityAndInterventionCode(Job job, Contract contract, List<string> words, string comment, int? onlyIncludeInterventionsWithPrioritiesForRoadClass)
        {
            var activity = await GetActivityFromKeywords(contract, words, onlyIncludeInterventionsWithPrioritiesForRoadClass);

            if (activity == null)
            {
                return null;
            }

            var interventionWords = GetListOfWordsAfterWord(words, activity.Code);
            if (interventionWords.IsNullOrEmpty())
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to find word {activity.Code} in comment {comment} for job {job._id}/{job.UniqueID}.", _fullSyncService.LastUsedHost);
                return null;
            }

            var interventions = await _interventionService.GetInterventions(new InterventionFilter { ActivityId = activity._id, Codes = interventionWords });

            if (interventions.IsNullOrEmpty() || interventions.Count > 1)
            {
                return null;
            }

            return interventions[0];
        }

        /// <summary>
        /// Activities are searched in the contract's specification by code. Zero matches or more
        /// than one both return null, so an ambiguous comment changes nothing.
        /// </summary>
        private async Task<Activity> GetActivityFromKeywords(Contract contract, List<string> words, int? onlyIncludeInterventionsWithPrioritiesForRoadClass)
        {
            var activities = await _activityService.GetActivities(new ActivityFilter { SpecificationId = contract.SpecificationID, Codes = words, ExcludeWhereNoPriorityForRoadClass = onlyIncludeInterventionsWithPrioritiesForRoadClass });

            if (activities.IsNullOrEmpty() || activities.Count > 1)
            {
                return null;
            }

            return activities[0];
        }

        /// <summary>
        /// List IndexOf uses exact, case-sensitive string equality and finds the first occurrence
        /// only. It returns null when the word is absent, and an empty list when it is the last
        /// entry; callers treat both as no match.
        /// </summary>
        private List<string> GetListOfWordsAfterWord(List<string> words, string afterWord)
        {
            var index = words.IndexOf(afterWord);

            if (index < 0)
            {
                return null;
            }

            return words.GetRange(index + 1, words.Count - index - 1);
        }

        /// <summary>
        /// Like the code-based matcher, but the entries after the activity code are keyword matched
        /// against interventions of that activity alone.
        /// </summary>
        private async Task<Intervention> GetInterventionUsingActivityAndInterventionKeywords(Job job, Contract contract, List<string> words, string comment, int? onlyIncludeInterventionsWithPrioritiesForRoadClass)
        {
            var activity = await GetActivityFromKeywords(contract, words, onlyIncludeInterventionsWithPrioritiesForRoadClass);

            if (activity == null)
            {
                return null;
            }

            var interventionWords = GetListOfWordsAfterWord(words, activity.Code);
            if (interventionWords.IsNullOrEmpty())
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Unable to find word {activity.Code} in comment {comment} for job {job._id}/{job.UniqueID}.", _fullSyncService.LastUsedHost);
                return null;
            }

            return await GetInterventionUsingInterventionKeywords(interventionWords, contract, onlyIncludeInterventionsWithPrioritiesForRoadClass, activity._id);
        }

        /// <summary>
        /// A single candidate is returned directly. With several, each is scored by how many search
        /// entries appear in its keywords, which are split on commas and then spaces. The highest
        /// score wins, a tie keeps the earlier one, and all zeros give the first. For example,
        /// entries ["pot", "pot hole", "hole"] against keywords "pot hole,pothole" score 2.
        /// Multi-word entries can never score, and matching is case-sensitive.
        /// </summary>
        private async Task<Intervention> GetInterventionUsingInterventionKeywords(List<string> words, Contract contract, int? onlyIncludeInterventionsWithPrioritiesForRoadClass, int? activityId = null)
        {
            var interventions = await _interventionService.GetInterventions(new InterventionFilter { Keywords = words, ActivityId = activityId, SpecificationId = contract.SpecificationID, ExcludeWhereNoPriorityForRoadClass = onlyIncludeInterventionsWithPrioritiesForRoadClass });

            if (interventions.IsNullOrEmpty()) return null;

            var intervention = interventions[0];

            if(interventions.Count > 1)
            {
                var interventionIndex = 0;
                var matchingWordsHighest = 0;
                var index = 0;
                foreach (var i in interventions)
                {
                    // Candidates with blank keywords are skipped. Index still advances so later
                    // positions line up with the list.
                    if (string.IsNullOrWhiteSpace(i.Keywords))
                    {
                        index++;
                        continue;
                    }
                    
                    var interventionWords = i.Keywords.Split(',').ToList().SelectMany(a => a.Split(' ')).ToList();
                    var matchingWords = words.Count(word => interventionWords.Contains(word));
                    if (matchingWords > matchingWordsHighest)
                    {
                        interventionIndex = index;
                        matchingWordsHighest = matchingWords;
                    }
                    
                    index++;
                }

                intervention = interventions[interventionIndex];
            }

            return intervention;
        }

        /// <summary>
        /// Assigns the user chosen by contract settings for the hazard job type when the response
        /// has a HazardResponseID, or else for the intervention's job type. The current user is the
        /// fallback when that gives null.
        /// </summary>
        private async Task SetAssignedDetails(Job job, Response response, JobType jobType, JobType hazardJobType)
        {
            var assignJobType = (response?.HazardResponseID != null) ? hazardJobType : jobType;
            job.AssignedUserID = await GetAssignedUserByContractSetting(job.ContractID, assignJobType) ?? App.UserID;
        }

        /// <summary>
        /// Looks up the active contract job type. A missing entry, or a DefaultAssignmentCompany
        /// that is null or -1, assigns the current user. Any other negative value means the current
        /// user's company, and a positive value names the company directly. The first contract
        /// administrator of that company for this contract and job type is returned, or the current
        /// user if there is none. A null job type returns null.
        /// </summary>
        private async Task<int?> GetAssignedUserByContractSetting(int contractId, JobType jobType)
        {
            if (jobType != null)
            {
                var contractJobType = await _contractJobTypeRepository.FindAsync(cs => cs.ContractID == contractId &&
                        cs.JobTypeID == jobType._id &&
                        cs.Status == (int)DatabaseValue.Status.Active);

                if (contractJobType?.DefaultAssignmentCompany == null ||
                    contractJobType.DefaultAssignmentCompany == -1)
                    return App.UserID;

                var companyId = contractJobType.DefaultAssignmentCompany < 0 ? App.CompanyID : contractJobType.DefaultAssignmentCompany;

                var contractAdministratorFilter = new ContractAdministratorFilter { ContractId = contractId, CompanyId = companyId, JobTypeId = jobType._id };
                var contractAdministrators = await _contractAdministratorService.GetContractAdministrators(contractAdministratorFilter);
                var firstContractAdministrator = contractAdministrators.FirstOrDefault();
                return firstContractAdministrator?.SystemUserID ?? App.UserID;
            }
            return null;
        }

        private async Task<Response> SetResponseAndDueDate(Job job, int roadClass, JobType jobType)
        {
            // Candidates are active responses for the job's intervention and road class whose
            // Priority is null or equal to the job's priority. One with an explicit priority is
            // preferred; otherwise the first is used. For example, at priority 1, [A (no
            // priority), B (priority 1)] gives B.
            var priorityResponses = await _responseRepository.WhereAsync(r => r.Status == (int)DatabaseValue.Status.Active
                && r.InterventionID == job.InterventionID
                && r.RoadClass == roadClass
                && (r.Priority == null || r.Priority == job.Priority));
            var response = priorityResponses?.FirstOrDefault(r => r.Priority.HasValue) ?? (priorityResponses != null && priorityResponses.Any() ? priorityResponses[0] : null);

            // Without a response, or for job types with ActivityType 1, there is no due date.
            if (response == null)
            {
                job.DueDate = null;
            }
            else if (jobType.ActivityType == 1)
            {
                job.DueDate = null;
            }
            else
            {
                // Loads the contract's public holidays so the response time calculation can take
                // them into account. The due date is either AssignedDate plus a duration or an
                // absolute date. If neither comes back, DueDate keeps its previous value.
                var publicHolidayIDs = (await _publicHolidayContractRepository.WhereAsync(phc => phc.ContractID == job.ContractID)).ConvertAll(phc => phc.PublicHolidayID);
                var publicHolidays = await _publicHolidayRepository.WhereAsync(phc => publicHolidayIDs.Contains(phc._id));
                var duration = Extras.ResponseUtility.ResponseTimeFromDate(response, job.AssignedDate, publicHolidays, true);
                if (duration?.ResponseDuration != null)
                {
                    job.DueDate = job.AssignedDate + duration.ResponseDuration.Value;
                }
                else if (duration?.ResponseDate != null)
                {
                    job.DueDate = duration.ResponseDate.Value;
                }
            }

            // ResponseID is always overwritten, and becomes null when no response matched.
            job.ResponseID = response?._id;
            return response;
        }

        /// <summary>
        /// Builds the linked job asset for the job's asset, including an other-direction asset when
        /// one is linked, and collects the related family-tree job assets. All of them are written
        /// under the job asset semaphore. JobID is corrected from the stored job's UniqueID when
        /// the job's _id is not found. A null link is logged and nothing is saved.
        /// </summary>
        private async Task SaveJobAssets(Job job, IAssetCore asset)
        {
            CancellationToken cancellationToken = CancellationToken.None;

            var linkedJobAsset = await LinkedAssetViewModel.Create(job, asset, job.BothDirections.GetValueOrDefault(), true, null, null, null, _assetService, _assetLocationService, _assetTypeRepository, _assetTypeParentRepository, cancellationToken);

            if (linkedJobAsset == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Failed to create JobAsset for job {job.UniqueID}. Asset {asset._id}.", _fullSyncService.LastUsedHost);
                return;
            }

            // The family tree is collected before the JobID correction below, and its job assets
            // are saved as returned.
            var relations = await linkedJobAsset.GetFamilyTree(job, cancellationToken);

            if (await _jobRepository.CountAsync(j => j._id == job._id) == 0 &&
                !string.IsNullOrEmpty(job.UniqueID))
            {
                var savedJob = await _jobRepository.FindAsync(j => j.UniqueID == job.UniqueID);
                linkedJobAsset.JobAsset.JobID = savedJob?._id ?? job._id;
            }

            try
            {
                await _jobAssetSemaphore.WaitAsync();

                await _jobAssetRepository.InsertOrUpdateAsync(linkedJobAsset.JobAsset);

                if (linkedJobAsset.OtherDirectionJobAsset != null)
                {
                    await _jobAssetRepository.InsertOrUpdateAsync(linkedJobAsset.OtherDirectionJobAsset);
                }
                else
                {
                    // When no other-direction asset is linked, an active job asset of this job for
                    // the same asset on another carriageway is set to Status 1 so only one direction
                    // stays active.
                    var jobAssetJobId = linkedJobAsset.JobAsset.JobID;
                    var otherDirectionAsset = await _jobAssetRepository.FindAsync(ja => ja.JobID == jobAssetJobId && ja.AssetID == job.AssetID && ja.Carriageway != job.Carriageway && ja.Status == (int)DatabaseValue.Status.Active);
                    if (otherDirectionAsset != null)
                    {
                        otherDirectionAsset.Status = 1;
                        await _jobAssetRepository.InsertOrUpdateAsync(otherDirectionAsset);
                    }
                }

                // Related job assets are saved after the main and other-direction rows, inside the
                // same semaphore hold.
                if (!relations.IsNullOrEmpty())
                {
                    foreach (var relationship in relations)
                    {
                        await _jobAssetRepository.InsertOrUpdateAsync(relationship.JobAsset);
                    }
                }
            }
            finally
            {
                _jobAssetSemaphore.Release();
            }
        }

        /// <summary>
        /// Does nothing but log at debug level when no photo source is given. Raw bytes are saved
        /// as new "Before" photos for the "Job" table. Otherwise an existing photo is pointed at
        /// the job. Exceptions are logged with the photo ids, count and byte lengths, and the job
        /// stays saved.
        /// </summary>
        private async Task SavePhotos(ICreateJobParameters parameters, int jobId, string jobUniqueId)
        {
            try
            {
                if (parameters.PhotoUniqueId == null && parameters.PhotoId == null && parameters.PhotoBytes == null)
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(QuickJobService), $"SavePhotos called with all null parameters", LogKeyList);
                    return;
                }

                if (parameters.PhotoBytes != null)
                {
                    try
                    {
                        await _photoSemaphore.WaitAsync();

                        // The callback runs for each photo and, when the job _id is not found,
                        // resets SourceTableID to the stored job found by UniqueID.
                        await _photoService.SavePhotos(parameters.PhotoBytes, "Job", jobId, jobUniqueId, true, DatabaseValue.PhotoType.Before, async p =>
                        {
                            if (await _jobRepository.CountAsync(j => j._id == jobId) == 0 && !string.IsNullOrEmpty(jobUniqueId))
                            {
                                var job = await _jobRepository.FindAsync(j => j.UniqueID == jobUniqueId);
                                p.SourceTableID = job?._id ?? jobId;
                            }
                        });
                    }
                    finally
                    {
                        _photoSemaphore.Release();
                    }
                }
                else
                {
                    // PhotoUniqueId takes precedence over PhotoId. PhotoId is cast from int?, so
                    // it is read only when PhotoUniqueId is null.
                    var photo = parameters.PhotoUniqueId != null
                        ? await _photoRepository.FindAsync(p => p.UniqueID == parameters.PhotoUniqueId)
                        : await _photoRepository.FindAsync((int)parameters.PhotoId);

                    if (photo == null)
                    {
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Tried to attach a photo to a quick job, but couldn't find photo {parameters.PhotoUniqueId} / {parameters.PhotoId}", _fullSyncService.LastUsedHost);
                        return;
                    }

                    // Only the source table name and id are changed, which moves the existing
                    // photo onto this job.
                    photo.SourceTableName = "Job";
                    photo.SourceTableID = jobId;

                    try
                    {
                        await _photoSemaphore.WaitAsync();
                        await _photoRepository.InsertOrUpdateAsync(photo);
                    }
                    finally
                    {
                        _photoSemaphore.Release();
                    }
                }
            }
            catch (Exception e) 
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(QuickJobService), $"Tried to attach a photo to a quick job with IDs {parameters.PhotoUniqueId} / {parameters.PhotoId} and/or {parameters.PhotoBytes?.Count} pictures of {string.Join(", ", parameters.PhotoBytes?.ConvertAll(photo => photo.Length))}", e, _fullSyncService.LastUsedHost);
            }
        }
    }
}
