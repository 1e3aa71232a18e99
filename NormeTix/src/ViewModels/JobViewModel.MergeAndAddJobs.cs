/*
 * Lets the job list screen add, merge and confirm jobs and keep its map and thumbnails in step.
 * Asset types are grouped by name for the add-job picker. Job creation may first run a loop of
 * surveillance prompts, then opens the job editor and passes its result to HandleAddEditJobResult.
 * Merging picks the earliest-created job as primary, moves ETS fields onto it and links the other
 * jobs to it. Most navigation goes through the NavigateTo helpers, which clear the map before a
 * child screen opens and show it again after that screen returns.
 */
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using Acr.UserDialogs;
using AutoMapper;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NormeTix.Services;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using NormeTix.LocalModels;
using System.IO.Abstractions;
using Xamarin.Essentials;
using ExifLib;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        /// <summary>
        /// Groups the job-creation asset types by name for the picker and, when a linked job is
        /// set, keeps only groups with a type on that job's contract. The add button is disabled
        /// while this runs. It returns the full ungrouped list, not the filtered groups stored in
        /// AssetTypes.
        /// </summary>
        private async Task<List<AssetType>> LoadAssetTypes()
        {
            // The prior enabled state is kept so the button is re-enabled only if it was enabled
            // before loading started.
            var tempEnabled = AddNewJobEnabled;
            AddNewJobEnabled = false;
            var assetTypesForJobs = await _assetTypeService.AssetTypesForCreatingJobs(null);
            var grouped = assetTypesForJobs.GroupBy(assetType => assetType.Name);
            var assetTypes = new List<AssetTypeGroupedByName>();
            foreach (var g in grouped)
            {
                var assetType = new AssetTypeGroupedByName();
                
                var assetTypesOfName = g.ToList();
                // GroupBy never yields an empty group, so index 0 exists; the group's prefix and
                // colours come from its first member only.
                assetType.AssetTypeName = assetTypesOfName[0].Name;
                assetType.AssetTypePrefix = assetTypesOfName[0].Prefix;
                assetType.AssetBackgroundColour = assetTypesOfName[0].BackgroundColour;
                assetType.AssetForegroundColour = assetTypesOfName[0].ForegroundColour;
                assetType.AssetTypes = assetTypesOfName;
                      
                assetTypes.Add(assetType);
            }

            if (LinkedJobID != null)
            {
                // The linked job is matched by unique ID first, and by numeric ID only when no
                // unique-ID match is found.
                var job = await _jobRepository.FindAsync(j => j.UniqueID == LinkedJobUniqueID);

                if (job == null)
                    job = await _jobRepository.FindAsync(j => j._id == LinkedJobID);
                
                var assetTypePerContract = await _assetTypeService.GetList(job.ContractID);
                
                // A flat ID list lets the filter below check contract membership with Contains.
                var assetTypeIDsForContract = assetTypePerContract.ConvertAll(at => at._id);

                assetTypes = assetTypes.Where(at =>
                {
                    // A group is kept if any asset type sharing the name belongs to the
                    // contract. An empty group is dropped.
                    foreach (var allowedAssetType in at.AssetTypes)
                        if (assetTypeIDsForContract.Contains(allowedAssetType._id))
                            return true;

                    return false;
                }).ToList();
            }
            AssetTypes.Clear();
            AssetTypes.AddRange(assetTypes);

            // Example: tempEnabled true with three groups gives true; zero groups after contract
            // filtering gives false whatever the earlier state.
            AddNewJobEnabled = AssetTypes.Count() > 0 && tempEnabled;
            return assetTypesForJobs;
        }

        /// <summary>
        /// Starts a background thumbnail download for one row. It runs only when the row has a
        /// filename, no local file exists and no download for that index is already tracked. The
        /// index is held in _downloadingThumbnailIndexes under _downloadThumbnailIndexLocker. The
        /// completion callback removes it and raises JobsList so the row redraws.
        /// </summary>
        private void DownloadThumbnail(int index)
        {
            JobListItemViewModel viewModel = null;
            try
            {

                // This cheap check runs before the row and file system are touched.
                if (_downloadingThumbnailIndexes.LockingContains(index, _downloadThumbnailIndexLocker))
                    return;

                viewModel = JobsList[index];

                if (string.IsNullOrWhiteSpace(viewModel?.ThumbnailFileName))
                    return;

                var imagePath = _fileService.GetImagePath(ImageType.Thumbnails,viewModel.ThumbnailFileName);
                if (imagePath == null || _fileSystem.File.Exists(imagePath))
                    return;

                // The tracked set is checked again just before the row is marked as downloading
                // and its index is added.
                if (_downloadingThumbnailIndexes.LockingContains(index, _downloadThumbnailIndexLocker))
                    return;

                viewModel.SetThumbnailDownloading();


                _downloadingThumbnailIndexes.LockingAdd(index, _downloadThumbnailIndexLocker);

                // The name is read as "<photoID>.<rest>". Example: "123.jpg" splits into ["123",
                // "jpg"] and requests photo 123. A name with no dot, or a non-numeric first part,
                // starts no download.
                var info = viewModel.ThumbnailFileName.Split('.');
                if (info.Count() > 1)
                {
                    if (int.TryParse(info[0], out var photoID))
                    {
                        var filename = info[1];
                        // The task is not awaited, so this method returns at once. Exceptions
                        // thrown inside the task are not caught by the catch below.
                        Task.Run(async () =>
                        {
                            // The same callback is passed for both callback parameters, so
                            // whichever one the service calls frees the index and refreshes the
                            // list.
                            Action<int> downloaded = _ =>
                            {
                                _downloadingThumbnailIndexes.LockingRemove(index, _downloadThumbnailIndexLocker);
                                RaisePropertyChanged(() => JobsList);
                            };
                            await _photoService.DownloadThumbnails(new List<int> { photoID }, downloaded, downloaded);
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                // viewModel is still null here if the failure came before the row was read, so the
                // message then has no row text.
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(JobViewModel), $"Failed to download {viewModel} thumbnail", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// The command parameter is the row's index in JobsList. A new command is created on every
        /// read of this property.
        /// </summary>
        public ICommand DownloadThumbnailCommand => new MvxCommand<int>(DownloadThumbnail);

        /// <summary>
        /// Returns the selected rows to the calling screen by closing this one, after a yes/no
        /// prompt. Declining leaves the screen open. Example: one row gives "1 selected job" and
        /// three rows give "3 selected jobs".
        /// </summary>
        private async Task ConfirmSelectedJobs()
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(ConfirmSelectedJobs), nameof(JobViewModel));

            var selectedJobs = JobsList.Where(j => j.Selected).ToList();
            var s = selectedJobs.Count == 1 ? "" : "s";
            var confirmed = await _userDialogService.ConfirmAsync($"Are you sure you want to add the {selectedJobs.Count} selected job{s}?");
            if (!confirmed)
                return;

            await _navigationService.Close(this, new JobViewModelResult { SelectedJobs = selectedJobs });
        }

        /// <summary>
        /// Merges the selected jobs, plus the source job when it exists, under the earliest-created
        /// one. After confirmation it moves ETS data to that primary job if needed, sets parent
        /// links on the others and saves them. It then closes with the primary ID and raises
        /// ReturnedFromSimilarJobs.
        /// </summary>
        private async Task MergeSelectedJobs()
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(MergeSelectedJobs), nameof(JobViewModel));

            var selectedJobs = JobsList.Where(j => j.Selected).OrderBy(j => j.CreatedDate).ToList();
            if (selectedJobs.Count == 0)
                return;

            var earliestJob = selectedJobs[0];
            var earliestJobID = earliestJob.ID;
            var earliestJobUniqueID = earliestJob.UniqueID;

            // When no source job is found, the prompt warns that the current job will be
            // discarded, and only the selected jobs take part in the merge.
            var sourceJob = await _jobRepository.FindAsync(SimilarJobsSourceJobId);
            List<int> jobIDsToMerge = selectedJobs.Select(j => j.ID).ToList();
            string additionalSureMessage = string.Empty;
            if (sourceJob == null)
                additionalSureMessage = " and the current job will be discarded";
            else
            {
                jobIDsToMerge.Add(sourceJob._id);

                // The source job's CreatedDate is Unix time, so it is converted before comparing.
                // If the source is older than every selected job, it becomes the primary.
                if (TimeUtility.DateFromUnixTime(sourceJob.CreatedDate) < earliestJob.CreatedDate)
                {
                    earliestJobID = sourceJob._id;
                    earliestJobUniqueID = sourceJob.UniqueID;
                }
            }

            var jobJobSelectionMessage = "You will be taken back to the selected job";
            // Example: one selected job plus a source job gives two IDs, so the merge wording is
            // used. One selected job with no source gives the "taken back" wording. The plural
            // follows the selected count only.
            if (jobIDsToMerge.Count > 1)
            {
                var s = selectedJobs.Count == 1 ? "" : "s";
                jobJobSelectionMessage = $"The selected job{s} will be merged.  You will be taken back to the primary job";
            }
            
            var confirmed = await _userDialogService.ConfirmAsync(jobJobSelectionMessage + additionalSureMessage + ".");
            if (!confirmed)
                return;

            var jobsToMerge = await _jobRepository.WhereAsync(j => jobIDsToMerge.Contains(j._id));
            // primaryJob can be null if the repository did not return it. The ETS step is then
            // skipped, but the other jobs still get parent links.
            var primaryJob = jobsToMerge.Find(j => j._id == earliestJobID);

            // move ETS data to the primary job if not already there
            var updateParent = false;
            // ETS data is moved only when every ETS field on the primary is null, so existing
            // primary data is never overwritten.
            if (primaryJob != null 
                && primaryJob.ETSID == null && primaryJob.ETSRefID == null && primaryJob.ETSRecordedDate == null 
                && primaryJob.ETSLocationComment == null && primaryJob.ETSEnquiryType == null && primaryJob.ETSConcernDescription == null 
                && primaryJob.ETSBARepresentative == null && primaryJob.ETSActionOfficer == null)
            {
                // Of the jobs with a non-blank ETSID, the earliest-created one gives up its ETS
                // fields.
                var jobWithETS = jobsToMerge.Where(j => !string.IsNullOrWhiteSpace(j.ETSID)).OrderBy(j => j.CreatedDate).FirstOrDefault();
                if (jobWithETS != null && primaryJob._id != jobWithETS._id)
                {
                    primaryJob.ETSID = jobWithETS.ETSID;
                    primaryJob.ETSRefID = jobWithETS.ETSRefID;
                    primaryJob.ETSActionOfficer = jobWithETS.ETSActionOfficer;
                    primaryJob.ETSBARepresentative = jobWithETS.ETSBARepresentative;
                    primaryJob.ETSConcernDescription = jobWithETS.ETSConcernDescription;
                    primaryJob.ETSEnquiryType = jobWithETS.ETSEnquiryType;
                    primaryJob.ETSLocationComment = jobWithETS.ETSLocationComment;
                    primaryJob.ETSRecordedDate = jobWithETS.ETSRecordedDate;

                    // Clearing the donor leaves exactly one job in the merge holding this ETS
                    // data.
                    jobWithETS.ETSID = null;
                    jobWithETS.ETSRefID = null;
                    jobWithETS.ETSActionOfficer = null;
                    jobWithETS.ETSBARepresentative = null;
                    jobWithETS.ETSConcernDescription = null;
                    jobWithETS.ETSEnquiryType = null;
                    jobWithETS.ETSLocationComment = null;
                    jobWithETS.ETSRecordedDate = null;

                    updateParent = true;
                }
            }

            // set the parent of all merged jobs
            foreach (var job in jobsToMerge)
            {
                // The primary is saved only when it received ETS data. Every other job, including
                // an ETS donor, is saved with its new parent link.
                if (!updateParent && job._id == earliestJobID)
                    continue;
                
                if (job._id != earliestJobID)
                {
                    job.ParentJobID = earliestJobID;
                    job.ParentJobUniqueID = earliestJobUniqueID;
                }
                await _jobRepository.UpdateAsync(job);
            }
            // The screen closes before the event fires, so handlers run after navigation back.
            await _navigationService.Close(this, new JobViewModelResult{ SimilarJobsMerged = true, SimilarJobsParentId = earliestJobID });

            ReturnedFromSimilarJobs?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the per-job menu, passing this screen's flags and callbacks so that job edits,
        /// capital-work edits and new linked jobs are handled here.
        /// </summary>
        public async Task ShowJobMenu (JobListItemViewModel job)
        {
            await job.ShowJobMenu(
                SimilarJobs, AddNewJobEnabled, AllowReopenCompletedJob, SyncWhenDataUpdated,
                (result, args) =>
                    HandleAddEditJobResult(result, args),
                (result, args) =>
                    HandleEditCapitalWorkResult(result, args),
                (types, id, uniqueID) =>
                    AddNewJobForAssetType(types, id, uniqueID));
        }

        /// <summary>
        /// Clears the map before navigating and shows it again once the child screen returns its
        /// result. Passing clearMap false leaves the map untouched for both steps.
        /// </summary>
        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            if (clearMap)
                MapViewModel.ClearMap(false);
            
            var result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);    

            if (clearMap)
                await MapViewModel.ShowingMap();
            

            return result;
        }
        
        /// <summary>
        /// Same map clearing and restoring as the overload above, for screens that return no
        /// result.
        /// </summary>
        private async Task NavigateTo<TViewModel, TParameter>(TParameter arguments, bool clearMap = true)
            where TViewModel : IMvxViewModel<TParameter>
        {
            if (clearMap)
                MapViewModel.ClearMap(false);
            
            await _navigationService.Navigate<TViewModel, TParameter>(arguments);
            
            if (clearMap)
                await MapViewModel.ShowingMap();
        }

        /// <summary>
        /// Switches between list and map. The keep-awake flag follows the map's visibility,
        /// follow-me and nearby data are refreshed while FollowMeRefreshed is false, and the
        /// camera-loaded command runs only when the map is shown.
        /// </summary>
        private async Task ShowMap(bool show)
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(ShowMap), nameof(JobViewModel));
            ShowingMap = show;

            SetInfoToJobCount();

            MapViewModel.AllowKeepAwake = ShowingMap;

            if (!MapViewModel.FollowMeRefreshed)
            {
                MapViewModel.UpdateFollowMeActive();
                await MapViewModel.RefreshFollowMeAndNearby();
            }

            if (ShowingMap)
                MapViewModel.CameraLoadedCommand?.Execute(null);
        }
        
        /// <summary>
        /// With UseAllAssetTypes, a null group leads to null asset type IDs for the editor. A
        /// single group is used directly; otherwise the picker list is shown and its selection
        /// continues the flow.
        /// </summary>
        private async Task AddNewJob()
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(AddNewJob), nameof(JobViewModel));

            if (UseAllAssetTypes)
                await AddNewJobForAssetType((AssetTypeGroupedByName)null);
            else if (AssetTypes.Count == 1)
                await AddNewJobForAssetType(AssetTypes[0]);
            else
                ShowingAssetList = true;
        }

        /// <summary>
        /// This overload reads assetTypes.AssetTypes without a null check, so it needs a group. The
        /// overload below tolerates null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddNewJobForAssetType(AssetTypeGroupedByName assetTypes, int? jobIdLinkedJob, string jobUniqueIdLinkedJob) => 
            await CreateNewJobForAssetType(assetTypes.AssetTypes, allowHazard: true, jobIdLinkedJob: jobIdLinkedJob, jobUniqueIdLinkedJob: jobUniqueIdLinkedJob);

        private async Task<EditJobTabViewModelResult> AddNewJobForAssetType(AssetTypeGroupedByName assetTypes) => 
            await CreateNewJobForAssetType(assetTypes?.AssetTypes, allowHazard: true);

        /// <summary>
        /// A null or empty ID list becomes null asset types. Otherwise the matching types are
        /// loaded from the repository before calling the main overload.
        /// </summary>
        private async Task<EditJobTabViewModelResult> CreateNewJobForAssetType(List<int> assetTypeIds, bool allowHazard = true,
            int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null,bool creatingLinkedJob = false, bool makingSafe = false)
        {
            var assetTypes = assetTypeIds?.Any() != true
                ? null
                : await _assetTypeService.Repository.WhereAsync(at => assetTypeIds.Contains(at._id));
            
            return await CreateNewJobForAssetType(assetTypes, allowHazard,
            jobIdLinkedJob , jobUniqueIdLinkedJob ,copyFromJobUniqueId,creatingLinkedJob, makingSafe);
        }

        /// <summary>
        /// Runs the optional surveillance prompts, then opens the job editor and returns the
        /// handled editor result. It returns null if the last surveillance prompt was cancelled.
        /// </summary>
        private async Task<EditJobTabViewModelResult> CreateNewJobForAssetType(List<AssetType> assetTypes, bool allowHazard = true,
            int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool creatingLinkedJob = false, bool makingSafe = false)
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(CreateNewJobForAssetType) + " - " + string.Join(", ", assetTypes?.Select(at => at._id) ?? new List<int>()), nameof(JobViewModel));
            
            ShowingAssetList = false;

            bool cancelled;
            
            // The stored integer is cast to the surveillance option. Prompts run here only when it
            // equals BeforeJob.
            var createSurveillanceOnJobSave = (DatabaseValue.SurveillanceOption?)await _dbSettingsService.GetIntValue("Prompt Surveillance On Job Save", 0);
            var createSurveillance = createSurveillanceOnJobSave == DatabaseValue.SurveillanceOption.BeforeJob;
            var surveillanceUniqueIDs = new List<string>();
            
            cancelled = false;
            EditInspectionTabViewModelResult surveillanceResult = null;

            if (createSurveillance)
            {
                surveillanceResult = await _surveillanceInspectionService
                    .PromptToAddSurveillanceToJob(null, null, createSurveillanceOnJobSave, false,
                        args => args.PreCreatedSurveillance = true,
                        async args => await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments,
                                EditInspectionTabViewModelResult>(args),
                        assetTypes);

                // A null prompt result counts as not cancelled.
                cancelled = surveillanceResult?.Cancelled ?? false;
            }

            // Each surveillance that gets a unique ID is collected, and the prompt repeats on that
            // surveillance's contract. The loop ends when a prompt returns null or no unique ID.
            while (surveillanceResult != null && surveillanceResult.InspectionUniqueID != null)
            {
                surveillanceUniqueIDs.Add(surveillanceResult.InspectionUniqueID);

                if (SyncWhenDataUpdated)
                    _fullSyncService.Sync(true, true, null, true);

                surveillanceResult = await _surveillanceInspectionService
                    .PromptToAddSurveillanceToJob(surveillanceResult.ContractID, null, createSurveillanceOnJobSave, true,
                        args => args.PreCreatedSurveillance = true,
                        async args => await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(args),
                        assetTypes);

                // Only the latest prompt decides cancellation, so cancelling the final prompt
                // discards every surveillance collected earlier.
                cancelled = surveillanceResult?.Cancelled ?? false;
            }
            
            if (cancelled)
            {
                foreach (var uniqueID in surveillanceUniqueIDs)
                {
                    var surveillance = await _inspectionService.Repository.FindAsync(i => i.UniqueID == uniqueID);
                    if (surveillance != null)
                    {
                        // Each surveillance already created in the loop is saved again with Status
                        // 1 before the method returns null.
                        surveillance.Status = 1;
                        await _inspectionService.Repository.InsertOrUpdateAsync(surveillance);
                    }
                }

                return null;
            }

            // Linked-job values fall back to this screen's LinkedJob fields when not supplied. The
            // grouped AssetTypes are passed only when no linked job ID was given; example:
            // jobIdLinkedJob 42 sends AssetTypes as null.
            var arguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypes?.Select(at => at._id).ToList(),
                AllowHazard = allowHazard,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob ?? LinkedJobUniqueID,
                JobIDLinkedJob = jobIdLinkedJob != null ? jobIdLinkedJob : LinkedJobID,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                AddToInspectionUniqueID = InspectionUniqueId,
                AddToInspectionID = InspectionId,
                CreatedSurveillanceUniqueIDs = surveillanceUniqueIDs,
                CreatingLinkedJob = creatingLinkedJob,
                MakingSafe = makingSafe,
                AssetTypes = jobIdLinkedJob == null ? AssetTypes.ToList() : null,
            };
            var result =
                await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            
            // The editor result goes through HandleAddEditJobResult, and its return becomes this
            // method's result.
            return await HandleAddEditJobResult(result, arguments);
        }
        
        /// <summary>
        /// Drops the search criteria before reloading, so the reload uses only _filter. The toast
        /// appears after the reload has finished.
        /// </summary>
        private async Task ClearSearchCommandAction()
        {
            _crashReportingService.RecordAction(nameof(JobViewModel) + " - " + nameof(ClearSearchCommandAction), nameof(JobViewModel));

            SearchApplied = false;
            
            _searchFilter = null;

            await LoadJobs(_filter, "Loading jobs...", true);
            
            _userDialogService.StandardToast("Cleared Job Search Criteria");
        }
    }
}
