using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Linq.Expressions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task InitializeExtraSettings()
        {
            // With no selected contract, settings from all contracts are queried together, and the
            // first match of each name wins.
            var contractId = SelectedContract?._id;

            var settingNames = new List<string>
            {
                nameof(SettingName.DueDateReassignmentMode),
                nameof(SettingName.ShowPriority),
                nameof(SettingName.ProvisionalMustHaveResponse),
                nameof(SettingName.ProgrammedMustHaveResponse),
            };

            // Only settings with Status 0 are considered.
            var mergedSettings = contractId is null
                ? await _contractSettingRepository.WhereAsync(setting => settingNames.Contains(setting.Name)
                                                                                        && setting.Status == 0)
                : await _contractSettingRepository.WhereAsync(setting => setting.ContractID == contractId
                                                                                        && settingNames.Contains(setting.Name)
                                                                                        && setting.Status == 0);

            // Default used when the setting is missing or not an integer.
            _dueDateReassignmentMode = DueDateReassignmentMode.OnFirstAssignment;
            var dueDateReassignmentSettings = mergedSettings?.Where(setting => setting.Name == nameof(SettingName.DueDateReassignmentMode));
            var dueDateReassignmentSetting = dueDateReassignmentSettings?.FirstOrDefault()?.Value;
            // The mode is taken from the first matching setting; any parsed integer is cast
            // without range checks.
            if (dueDateReassignmentSettings?.All(setting => setting != null) == true
                                                    && int.TryParse(dueDateReassignmentSetting, out int result))
            {
                _dueDateReassignmentMode = (DueDateReassignmentMode)result;
            }

            var showPrioritySettings = mergedSettings?.Where(setting => setting.Name == nameof(SettingName.ShowPriority));
            // A missing setting falls back to "true", so priority is shown by default.
            var showPriority = showPrioritySettings?.FirstOrDefault()?.Value ?? "true";
            if (showPrioritySettings?.All(setting => setting != null) == true
                                                    && bool.TryParse(showPriority, out bool result2))
            {
                ShowPriority = result2;
                // When priority is hidden the user cannot pick one, so an unset priority defaults
                // to Low.
                if (!result2 && SelectedPriority is null)
                {
                    SelectedPriority = Priority.Low;
                }
            }

            var provisionalSetting = mergedSettings?.Where(setting => setting.Name == nameof(SettingName.ProvisionalMustHaveResponse)).FirstOrDefault()?.Value ?? "false";
            // A missing or unparsable value leaves the flag false, since TryParse writes false on
            // failure.
            bool.TryParse(provisionalSetting, out _provisionalMustHaveResponse);

            var programmedSetting = mergedSettings?.Where(setting => setting.Name == nameof(SettingName.ProgrammedMustHaveResponse)).FirstOrDefault()?.Value ?? "false";
            bool.TryParse(programmedSetting, out _programmedMustHaveResponse);
        }

        /// <summary>
        /// Gets the <see cref="Job"/> and all populated data needed to manage the job.
        /// </summary>
        /// <param name="jobId">Job identifier.</param>
        /// <param name="uniqueID">Unique identifier.</param>
        private async Task GetJobData(int jobId, string uniqueID)
        {
            try
            {
                if (uniqueID != null)
                {
                    Job = await _jobRepository.FirstOrDefaultAsync(a => a.UniqueID == uniqueID);
                    jobId = Job._id;
                }
                // The same token source is passed to every parallel load and to the later status
                // transition, so cancelling it stops all of them.
                var cancellationTokenSource = GetCancellationTokenSource();
                bool canLoadData = true;

                // A zero id means no job was found or passed; nothing is fetched, and the early
                // return below skips all post-load setup.
                if (jobId > 0)
                {

                    await ApiTaskHandler.ExecWithAsyncTasks(UserDialogs.Instance, Strings.GettingJobTaskLabel, cancellationTokenSource, false, new Func<Task>[]
                    {
                        async () =>
                        {
                            try
                            {
                                var getJobResult = await _apiService.GetJobResult(jobId, cancellationTokenSource);

                                if (!getJobResult.IsOnline)
                                {
                                    //Offline: Load from database
                                    Job = await _jobRepository.FirstOrDefaultAsync(a => a._id == jobId);
                                    CurrentStatus = (DatabaseValue.JobStatus)Job.StatusID;
                                }
                                else if (getJobResult.Success)
                                {

                                    var getJob = getJobResult.Data;
                                    // Response was successful so save or update data locally
                                    if (Job == null)
                                    {
                                        // A job not held locally is inserted rather than replaced,
                                        // since ReplaceAsync needs an existing row.
                                        Job = getJob;
                                        await _jobRepository.InsertOrReplaceAsync(getJob, true);
                                    }
                                    else
                                    {
                                        // The server copy has no local key, so the stored LocalID
                                        // is carried over before replacing; otherwise the local
                                        // row would not be matched by ReplaceAsync.
                                        getJob.LocalID = Job.LocalID;
                                        Job = getJob;
                                        await _jobRepository.ReplaceAsync(Job);
                                    }
                                    Dictionary<SpatialColumnName, string> extractedWkt = null;
                                    if (Job.Geometry != null)
                                    {
                                        extractedWkt = SpatialHelper.ExtractWkt(Job.Geometry);
                                        GeographyWkt = extractedWkt[SpatialColumnName.Geography];
                                        GeometryWkt = extractedWkt[SpatialColumnName.Geometry];
                                        ProjectedGeographyWkt = extractedWkt[SpatialColumnName.ProjectedGeography];
                                        ProjectedGeometryWkt = extractedWkt[SpatialColumnName.ProjectedGeometry];
                                    }
                                    else
                                    {
                                        GeographyWkt = null;
                                        GeometryWkt = null;
                                        ProjectedGeographyWkt = null;
                                        ProjectedGeometryWkt = null;
                                    }
                                    // The server payload may omit the contract, so it is resolved
                                    // from local storage, ignoring deleted contracts.
                                    if (Job.Contract is null)
                                    {
                                        Job.Contract = await _contractRepository.FirstOrDefaultAsync(a => a._id == Job.ContractID && a.DeleteBy == null);
                                    }
                                    GetCurrentUserJobStatusFlags();
                                    SelectedContract = Job.Contract;
                                    Latitude = Job.Location.Y;
                                    Longitude = Job.Location.X;
                                }
                                else
                                {
                                    // An online but unsuccessful response stops the rest of the
                                    // setup through the check after the loads, leaving WorkingJob
                                    // unset.
                                    canLoadData = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                ex.Track();
                                // The loading indicator is hidden first so the alert is not shown
                                // behind it.
                                UserDialogs.Instance.HideLoading();
                                await UserDialogs.Instance.AlertAsync(Strings.NetworkFailureGetJobMessage, Strings.NetworkFailureGetJobTitle, Strings.OKLabel);
                            }
                        },
                        async () => { ReportableAssets = await _assetReportableHelper.SetAssetReportable(Job._id); },
                        async () => Contracts = await _contractRepository.WhereAsync(a => a.Status == (int)ContractStatus.Synchronised && a.DeleteBy == null && (a._id == Job.ContractID || (a.ScheduledStart > DateTime.MinValue && a.ScheduledStart <= DateTime.Now && a.ScheduledFinish == null))),
                        async () => JobStatuses = await _jobStatusRepository.WhereAsync(a => a._id != (int)DatabaseValue.JobStatus.Rejected && a._id != Job.StatusID),
                        async () =>
                        {
                            // A null result is treated as the service being unreachable, so local
                            // responses are used instead.
                            ResponseList = await _apiService.GetResponsesByJobId(jobId);
                            if (ResponseList is null)
                            {
                                ResponseList = await _responseRepository.WhereAsync(a => a.JobID == jobId);
                            }
                        },
                        async () => Classifications = await _classificationRepository.AllAsync(),
                        async () =>
                        {
                            // Same online-first, local-fallback rule as for responses.
                            HazardResponses = await _apiService.GetHazardResponsesByJobId(jobId);
                            if (HazardResponses is null)
                            {
                                HazardResponses = await _hazardResponseRepository.WhereAsync(a => a.JobID == jobId);
                            }
                        },
                        async () => AllowAssetAddition = await _apiService.GetContractSetting(new List<(int contractID, DatabaseValue.SettingName name)> { (Job.ContractID, DatabaseValue.SettingName.AllowAssetAddition) }),
                        async () => CommentsJSON = new List<JobComment>(JsonConvert.DeserializeObject<List<JobComment>>(Job.CommentsJSON)),
                        async () => await InitializeExtraSettings()
                    }, new Func<Task>[] { });
                }


                // Post-load setup runs only when a job id was known and the online load did not
                // report failure.
                if (jobId == 0 || !canLoadData) return;

                // Edits go to a clone so the loaded Job stays as the baseline to compare against.
                WorkingJob = (Job)Job.Clone();
                if (!_ignoreResponces)
                {
                    InitializeExistingResponseValues();
                }
                // True only when a reportable entry with a negative AssetID exists and has its
                // Asset populated.
                IsLockedReportable = !(AssetsReportableToThisJob.FirstOrDefault(r => r.AssetID < 0) is null || AssetsReportableToThisJob.FirstOrDefault(r => r.AssetID < 0)?.Asset is null);
                ViewMode = ComputeViewMode();
                // A pending signature sync for a job already in view mode completes the job from
                // Assigned to Complete on the server.
                if (_syncSignature != null && CurrentUser.SynchroniseSignature && ViewMode == JobViewMode.View)
                {
                    DatabaseValue.StatusTransition transition = GetStatusTransition(Statuses.Assigned, Statuses.Complete);

                    var job = await _apiService.TransitionJobStatus(Job._id, transition, cancellationTokenSource);

                    if (job != null)
                    {
                        // Marks that this user finished the job so the completion check can return
                        // home.
                        _wasCompletedBySelf = true;
                        Job = job;
                        WorkingJob = (Job)Job.Clone();
                        await CheckForCompletionAndReturnHome();
                    }

                    // Cleared whether or not the transition succeeded, so it is attempted only
                    // once.
                    _syncSignature = null;
                }

                DurationRiskAssessment = Job.DurationRiskAssessment;

                FieldCaptureUniqueId = Job.FieldCaptureUniqueID;
                ControlRoomUniqueId = Job.UniqueComment;

                // Set Comments
                await SetComments();
                GetQuickSelectOptions();

                // Construct a human readable address from existing job data (Google Reverse Geocoding)
                LocationAddress = LocationHelper.GetGoogleReverseGeocodedAddress(Latitude, Longitude);
            }
            catch (TokenExpiredException)
            {
                // An expired token closes the screen instead of showing partial data; the flag
                // lets navigation handlers treat this as a back navigation.
                IsNavigatingBack = true;
                await _navigationService.Close(this);
            }                           
        }

    }
}
