/*
 * Opens a list of jobs similar to the current one and, once the user returns, brings this job view
 * in line with any merge made from that list; it also fills asset details from the device's
 * current position. If a merge left a different job as parent, the parent is loaded and this
 * view's photos that the parent lacks are added to its three photo lists and saved. If this job
 * stayed the parent, its active child jobs are reloaded and the ETS fields are copied from the
 * stored record. Both merge paths end by rebuilding the photo card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.Constants;
using NormeTix.ViewLogic.Enumerations;
using AutoMapper;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
       private async Task ShowSimilarJobsCommandAction()
        {
            _crashReportingService.RecordAction("EditJobViewModel - ShowSimilarJobsCommandAction", "EditJobViewModel");
            
            try
            {
                // The list is built without an add option and tagged with this job's id as the
                // source, so similar jobs are matched against this job. Both sync flags default to
                // true when the setting is absent.
                var filterArgs = new JobViewModelArguments()
                {
                    Filter = await GetSimilarJobsFilter(),
                    AllowAdd = false,
                    SimilarJobs = true,
                    SimilarJobsSourceJobId = Job._id,
                    SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true),
                    SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true),
                };

                // This flag is raised while the similar-jobs list is open and lowered after the
                // list returns.
                ShowingSimilarJobsList = true;

                // The result can be null, which is why each later use of it goes through a
                // null-conditional check.
                var result = await NavigateTo<JobViewModel, JobViewModelArguments, JobViewModelResult>(filterArgs, true);


                if (result?.SimilarJobsMerged == true)
                {
                    using (var dialogs = _userDialogService.LoadingWithCatch("Merging details"))
                    {
                        // A parent id other than this job's means this job was merged under
                        // another job.
                        if (result?.SimilarJobsParentId != Job._id)
                        {
                            Job = null;

                            // The photo lists are snapshotted before LoadJob, so this job's photos
                            // can be compared with what the lists hold once the parent has loaded.
                            var beforePhotos = new List<IPhoto>();
                            beforePhotos.AddRange(_photosBefore);

                            var duringPhotos = new List<IPhoto>();
                            duringPhotos.AddRange(_photosDuring);

                            var afterPhotos = new List<IPhoto>();
                            afterPhotos.AddRange(_photosAfter);


                            await LoadJob((int) result.SimilarJobsParentId, null);

                            var photoIds = new
                            {
                                beforeIds = _photosBefore.ConvertAll(photo => photo._id),
                                duringIds = _photosDuring.ConvertAll(photo => photo._id),
                                afterIds = _photosAfter.ConvertAll(photo => photo._id)
                            };

                            // Only photos whose ids are not already present are appended. For
                            // example, if the parent holds before-ids {5, 7} and the snapshot
                            // holds {7, 9}, only photo 9 is added.
                            _photosBefore.AddRange(beforePhotos.Where(photo => !photoIds.beforeIds.Contains(photo._id)));
                            _photosDuring.AddRange(duringPhotos.Where(photo => !photoIds.duringIds.Contains(photo._id)));
                            _photosAfter.AddRange(afterPhotos.Where(photo => !photoIds.afterIds.Contains(photo._id)));

                            // The combined photo set is persisted under the parent job that is now
                            // loaded.
                            await SaveAllJobPhotos();
                        }
                        else
                        {
                            // refresh similar jobs
                            CountSimilarJobsAfterPause();

                            // Only children still marked Active count as similar jobs of this
                            // parent.
                            _childSimilarJobs = await _jobRepository.WhereAsync(job => job.ParentJobID == Job._id &&
                                                                                       job.Status == (int)DatabaseValue.Status.Active);

                            //sync local job model with any jobs ETS changes from server
                            Job serverState = await _jobRepository.FindByUniqueIdOrId<Job>(Job.UniqueID, Job._id);
                            // Only the ETS fields are taken from the stored record, so other
                            // unsaved edits to Job are kept.
                            if (serverState != null)
                            {
                                Job.ETSActionOfficer = serverState.ETSActionOfficer;
                                Job.ETSBARepresentative = serverState.ETSBARepresentative;
                                Job.ETSConcernDescription = serverState.ETSConcernDescription;
                                Job.ETSEnquiryType = serverState.ETSEnquiryType;
                                Job.ETSID = serverState.ETSID;
                                Job.ETSLocationComment = serverState.ETSLocationComment;
                                Job.ETSRecordedDate = serverState.ETSRecordedDate;
                                Job.ETSRefID = serverState.ETSRefID;
                            }
                        }

                        await LoadPhotoCardFromJob();
                    }


                }

                // The |= keeps the flag true once any visit to the list has merged jobs, even if
                // later visits merge nothing.
                SimilarJobsMerged |= result?.SimilarJobsMerged ?? false;

                ShowingSimilarJobsList = false;
            }
            catch (Exception ex)
            {
                // The server and local log entry records the host that the full sync service last
                // used, alongside the exception text.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CountSimilarJobs", $"Failed to count Similar Jobs: {ex.Message} - {ex.StackTrace}", Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost);
                
                await _userDialogService.AlertAsync(
                    "Something went wrong when showing similar jobs for this job.  Please report this issue if it continues happening",
                    "Unable top open similar jobs");
            }
        }

        private async Task UseCurrentLocationForAssetDetailsAndClassification(bool promptExcessJobAssets = true)
        {
            // An end marker is requested only when a ChainageTo value exists.
            MapMarkerType newEndMarkerType = ChainageTo != null ? MapMarkerType.End : MapMarkerType.None;

            //update asset using gps if possible / stop if gps points to asset
            if (_locationTrackingService.CurrentLocation == null ||
                !await UseLocationToFillAssetDetails(_locationTrackingService.CurrentLocation.Coordinates.Latitude,
                    _locationTrackingService.CurrentLocation.Coordinates.Longitude, false, true,
                    mapMarkerType: newEndMarkerType, promptExcessJobAssets: promptExcessJobAssets))
            {
                // If there is no position, or the lookup returns false, classification, response
                // and due date are reset before GPS is derived from the asset.
                await SetClassificationResponseAndDueDate(null);

                var spatialType = AssetType?.SpatialType;
                // An Inherited spatial type is replaced by the stored _inheritedSpatialType before
                // the type is checked.
                if (spatialType == (int)DatabaseValue.AssetTypeSpatialType.Inherited)
                    spatialType = (int?) _inheritedSpatialType;

                // Only spatial type values 0, 2 or 3 take the job's GPS from the asset details.
                if (spatialType is 0 or 3 or 2)
                {
                    await SetJobGpsFromAssetDetails(0);
                }
            }
            //set new faults from current values in response
            else if (DeterminedClassification == null)
            {
                // The location lookup succeeded but set no classification, so classification,
                // response and due date are reset to null.
                await SetClassificationResponseAndDueDate(null);
            }
        }
    }
}
