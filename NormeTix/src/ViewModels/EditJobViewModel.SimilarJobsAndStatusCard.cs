/*
 * Provides the photo gallery, similar-jobs count and status-card parts of the job editing screen.
 * Viewing photos gathers ids for the job, its child similar jobs and any linked parent jobs, opens
 * the gallery, and on return sorts the edited photos back into the before, during and after lists.
 * Similar jobs are counted through a timer: changing the range restarts the timer, and each time
 * it elapses a count runs and the display text updates. The status card is filled by
 * LoadStatusCardFromJob, which records the job's original approval values and then calls
 * UpdateStatusInfo to set status text, colour, details, approval number and time spent. Each
 * status setter also raises its own Show flag and ShowStatusCard, so the card appears as soon as
 * any part has content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments,EditJobViewResult>,ITasksHandler
    {
        /// <summary>
        /// Only a new job passes its in-memory photos to the gallery, and for it LoadAndSaveToTemp
        /// is true; for any other job Photos stays null.
        /// </summary>
        private async Task ViewPhotosCommandAction()
        {
            _crashReportingService.RecordAction("EditJobViewModel - ViewPhotosCommandAction",
                "EditJobViewModel");
            List<Photo> photos = null;
            if (_newJob)
            {
                photos = new List<Photo>();
                photos.AddRange(_photosBefore.ConvertAll(p => p as Photo));
                photos.AddRange(_photosDuring.ConvertAll(p => p as Photo));
                photos.AddRange(_photosAfter.ConvertAll(p => p as Photo));
            }
            // Index 0 always holds the current job, with id 0 and a null unique id if Job is null.
            // The child jobs are then appended to both lists in the same order, so the two lists
            // stay parallel.
            var jobIds = new List<int> { Job?._id ?? 0 };
            var jobUniqueIds = new List<string> { Job?.UniqueID };
            if (!_childSimilarJobs.IsNullOrEmpty())
            {
                jobIds.AddRange(_childSimilarJobs.ConvertAll(job => job._id));
                jobUniqueIds.AddRange(_childSimilarJobs.ConvertAll(job => job.UniqueID));
            }

            List<int> parentJobIds = null;
            // The parent list holds the linked job first, then every active job whose ParentJobID
            // matches it; it stays null when the job has no link.
            if (Job.LinkedJobID.HasValue)
            {
                parentJobIds = new List<int> { Job.LinkedJobID.Value };
                var otherParentJobs = await _jobRepository.WhereAsync(job => job.ParentJobID == Job.LinkedJobID && job.Status == (int)DatabaseValue.Status.Active);
                if (!otherParentJobs.IsNullOrEmpty())
                {
                    parentJobIds.AddRange(otherParentJobs.ConvertAll(job => job._id));
                }
            }

            var args = new PhotoGalleryArguments
            {
                SourceTable = JobLocationKey,
                SourceIds = jobIds,
                SourceUniqueIds = jobUniqueIds,
                ParentSourceIds = parentJobIds,
                LoadAndSaveToTemp = _newJob,
                Photos = photos,
                CanEditPhotos = _canEditPhotos,
                CanCopyPhotos = CanEditJob
            };
            var result = await this.NavigateTo<PhotoGalleryViewModel, PhotoGalleryArguments, PhotoGalleryResult>(args);
            // A null result or Changed being false leaves the three lists as they were. Returned
            // photos whose ImageType is not Before, During or After are left out of all three
            // lists.
            if (result?.Changed == true)
            {
                _photosBefore.Clear();
                _photosBefore.AddRange(result.Photos.Where(photo => photo.ImageType == (int)DatabaseValue.PhotoType.Before));
                _photosDuring.Clear();
                _photosDuring.AddRange(result.Photos.Where(photo => photo.ImageType == (int)DatabaseValue.PhotoType.During));
                _photosAfter.Clear();
                _photosAfter.AddRange(result.Photos.Where(photo => photo.ImageType == (int)DatabaseValue.PhotoType.After));
                UpdatePhotoCounts();
            }
        }

        public event EventHandler<ValidationEventArgs> Validated;
        public event EventHandler<AssetChangedEventArgs> AssetChanged;
        public event EventHandler Initialised;
        public event EventHandler ShowingConfirmScreen;

        private void SetupSimilarJobs()
        {
            // Each time the timer elapses a count runs, so this handler must be attached only
            // once.
            similarJobCounter.Elapsed += async (sender, e) => await CountSimilarJobs();
        }

        /// <summary>
        /// Stopping and then enabling the timer restarts its wait, so a run of quick range changes
        /// leads to one count after the last change. Setting CountingSimilarJobs switches the
        /// display to "Checking for similar jobs" until a count finishes.
        /// </summary>
        private void CountSimilarJobsAfterPause()
        {
            CountingSimilarJobs = true;
            similarJobCounter.Stop();
            similarJobCounter.Enabled = true;
            similarJobCountPending = true;
        }

        /// <summary>
        /// Disabling the timer makes it fire once per restart. The pending checks after the await
        /// return without clearing CountingSimilarJobs, so when a newer restart is waiting, the
        /// display keeps showing the checking text until that later count ends.
        /// </summary>
        private async Task CountSimilarJobs()
        {
            try
            {
                similarJobCounter.Enabled = false;
                similarJobCountPending = false;

                if(similarJobCountPending)
                    return;

                SimilarJobsCount =
                    await _jobForListService.GetCount(await GetSimilarJobsFilter());

                if (similarJobCountPending)
                    return;

                CountingSimilarJobs = false;
            }
            catch (Exception e)
            {
                // A failure is logged as critical both locally and to the server, with the last
                // host used by the full sync; CountingSimilarJobs is not cleared here.
                var fullSync = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CountSimilarJobs),$"Failed to count Similar Jobs: {e.Message} - {e.StackTrace}", fullSync.LastUsedHost,true);
            }
        }

        /// <summary>
        /// Ignores a null side: Min(3, null) gives Math.Min(3, 3) = 3, Min(3, 5) gives 3, and only
        /// two nulls give null.
        /// </summary>
        private int? Min(int? intA, int? intB)
        {
            if (intA is int || intB is int)
                return Math.Min(intA ?? intB.Value, intB ?? intA.Value);
            return null;
        }
        
        /// <summary>
        /// Same rule as Min: Max(null, 7) gives 7, Max(4, 7) gives 7, and two nulls give null.
        /// </summary>
        private int? Max(int? intA, int? intB)
        {
            if (intA is int || intB is int)
                return Math.Max(intA ?? intB.Value, intB ?? intA.Value);
            return null;
        }
        
        /// <summary>
        /// Each read of the property builds a new command object.
        /// </summary>
        public ICommand ShowSimilarJobsCommand => new MvxAsyncCommand(ShowSimilarJobsCommandAction);
        
        public bool ShowingSimilarJobsList
        {
            get => _showingSimilarJobsList;
            set => SetProperty(ref _showingSimilarJobsList, value);
        }

        public int SimilarJobsRange
        {
            get => _similarJobsRange;
            set
            {
                // The count restarts even when the value is unchanged, because the result of
                // SetProperty is not checked.
                SetProperty(ref _similarJobsRange, value);
                CountSimilarJobsAfterPause();
                RaisePropertyChanged(() => SimilarJobsRangeDisplay);
            }
        }
        
        /// <summary>
        /// A range of 50 shows as "within 50m".
        /// </summary>
        public string SimilarJobsRangeDisplay => $"within {_similarJobsRange}m";

        public bool CountingSimilarJobs
        {
            get => _countingSimilarJobs;
            set
            {
                SetProperty(ref _countingSimilarJobs, value);
                RaisePropertyChanged(() => SimilarJobsCountDisplay);
            }
        }

        public int SimilarJobsCount
        {
            get => _similarJobsCount;
            set
            {
                SetProperty(ref _similarJobsCount, value);
                RaisePropertyChanged(() => SimilarJobsCountDisplay);
            }
        }

        public string SimilarJobsCountDisplay
        {
            get
            {
                // A count of 0 gives "There are no similar jobs in the area", 1 gives "There is 1
                // similar job in the area", and 3 gives "There are 3 similar jobs in the area".
                if (!_countingSimilarJobs)
                {
                    return
                        $"There {(_similarJobsCount == 1 ? "is" : "are")} {(_similarJobsCount == 0 ? "no" : _similarJobsCount.ToString())} similar job{(_similarJobsCount == 1 ? "" : "s")} in the area";

                }
                return "Checking for similar jobs";
            }
        }

        public bool ShowingSimilarJobs
        {
            get => _showingSimilarJobs;
            set => SetProperty(ref _showingSimilarJobs, value);
        }

        public bool UseAllAssetTypes
        {
            get => _useAllAssetTypes;
            set
            {
                SetProperty(ref _useAllAssetTypes, value);
                // ShowAssetTypeOptions depends on this flag, so it is raised along with it.
                RaisePropertyChanged(() => ShowAssetTypeOptions);
            }
        }

        //Status Card
        private async Task LoadStatusCardFromJob()
        {
            // The originals are stored before ApprovalNumber is set. Because the setter compares
            // against Job.ApprovedNumber, which already holds the same value, loading does not
            // mark the job as changed.
            _originalApprovedNumber = Job.ApprovedNumber;
            _originalApprovedDate = Job.ApprovedDate;
            _originalApprovedUserId = Job.ApprovedUserID;
            ApprovalNumber = Job.ApprovedNumber;
            await UpdateStatusInfo();
        }       

        /// <summary>
        /// The date is a Unix time. A null date gives an empty when-part, which leaves a trailing
        /// space, as in "Job completed by A B ".
        /// </summary>
        private string GetDateActionString(long? date, string action, string userName)
        {
            var whenOrWhere = date.HasValue ?$"on {date.Value.AsUnixTime().ToString(Constants.LongDateOnlyFormat)} at {date.Value.AsUnixTime().ToString(CompanySettings.TimeFormat)}" : "";
            return $"Job {action} by {userName} {whenOrWhere}";
        }

        private async Task UpdateStatusInfo()
        {
            // Completed 1 means complete and 2 means no action required; any other value is
            // treated as not complete and is split further by the provisional and approval state.
            switch (Job.Completed)
            {
                case 1: //Complete
                    JobStatus = "Complete";
                    JobStatusColour = Colour.Blue;
                    JobStatusDetails = GetDateActionString(Job.CompletedDate,"completed",$"{Job.CompletedFirstName} {Job.CompletedLastName}");
                    ReadOnlyApprovalNumber = null;
                    // StatusTimeSpent is set only when hours or minutes are positive, and
                    // otherwise keeps its earlier value. With Hours 2 and Mins 30 the text is
                    // "Time spent: 2 {noun} and 30 {noun}"; with only one of them, that part
                    // stands alone.
                    if ((Job.Hours ?? 0) > 0 || (Job.Mins ?? 0) > 0)
                    {
                        string hoursString = null;
                        if ((Job.Hours ?? 0) > 0)
                        {
                            var hrs = StringUtility.WordsForNumber(Job.Hours.Value, "hour");
                            hoursString = $"{Job.Hours} {hrs.Noun}";
                        }
                        string minsString = null;
                        if ((Job.Mins ?? 0) > 0)
                        {
                            var mins = StringUtility.WordsForNumber(Job.Mins.Value, "minute");
                            minsString = $"{Job.Mins} {mins.Noun}" ;
                        }
                        StatusTimeSpent = $"Time spent: {((hoursString != null && minsString != null) ? string.Join(" and ",hoursString, minsString) : hoursString ?? minsString)}";
                    }
                    break;
                case 2: //No Action Required
                    JobStatus = "No Action Required";
                    JobStatusColour = Colour.Blue;
                    JobStatusDetails = GetDateActionString(Job.CompletedDate,"closed",$"{Job.CompletedFirstName} {Job.CompletedLastName}");
                    ReadOnlyApprovalNumber = null;
                    StatusTimeSpent = null;
                    break;
                default: //Not Complete
                {
                    //New Job, self created and was originally in a state for approval
                    if (NewJob && JobType?.ActivityType == (int)ActivityType.Provisional && (Job.ApprovedDate == null))
                    {
                        JobStatus = "Submit for Approval";
                        JobStatusColour = Colour.Orange;
                        if (CanApproveJob)
                        {
                            JobStatusDetails = "This Job will be submitted for approval, it may be approved by entering an Approval Number below";
                        }
                        else
                        {
                            JobStatusDetails = "This Job will be submitted for approval";
                        }

                        ReadOnlyApprovalNumber = null;
                        StatusTimeSpent = null;
                    }
                    //Not Complete, in awaiting approval
                    else if (JobType?.ActivityType == (int)ActivityType.Provisional && Job.ApprovedDate == null)
                    {
                        JobStatus = "Awaiting Approval";
                        JobStatusColour = Colour.ColourBad;
                        JobStatusDetails = GetDateActionString(Job.CreatedDate,"submitted for approval",$"{Job.CreatedFirstName} {Job.CreatedLastName}");
                        ReadOnlyApprovalNumber = null;
                        StatusTimeSpent = null;
                    }
                    //Not Complete, has approval number
                    else if (JobType?.ActivityType == (int)ActivityType.Provisional && Job.ApprovedDate != null)
                    {
                        // StatusTimeSpent is not reset in this branch.
                        JobStatus = "Approved";
                        JobStatusColour = Colour.ColourGood;
                        // The approver's name is looked up locally; a user missing locally
                        // leaves the name blank.
                        var approveSysUser = await _systemUserRepository.WhereAsync(user => user._id == Job.ApprovedUserID);
                        var approveUser = approveSysUser?.FirstOrDefault();
                        JobStatusDetails = GetDateActionString(Job.ApprovedDate,"approved",$"{approveUser?.Firstname} {approveUser?.Lastname}");
                        ReadOnlyApprovalNumber = $"Approval Number {Job.ApprovedNumber}";
                    }
                    //Not Complete, doesnt usually need approval
                    else
                    {
                        // JobStatusColour keeps its earlier value here; only the text parts are
                        // cleared.
                        JobStatus = null;
                        JobStatusDetails = null;
                        ReadOnlyApprovalNumber = null;
                        StatusTimeSpent = null;
                    }

                    break;
                }
            }
            // CanEditApprovalNumber and the flags built on it have no setter to raise them, so
            // they are raised once here after all status values are set.
            await RaisePropertyChanged(() => CanEditApprovalNumber);
            await RaisePropertyChanged(() => ShowReadOnlyApprovalNumber);
            await RaisePropertyChanged(() => ShowStatusCard);
        }

        /// <summary>
        /// The card shows whenever any one of its parts has something to show.
        /// </summary>
        public bool ShowStatusCard => (ShowJobStatus || ShowJobStatusDetails || ShowReadOnlyApprovalNumber || ShowStatusTimeSpent || CanEditApprovalNumber);

        public bool ShowJobStatus => !JobStatus.IsNullOrEmpty();
        public string JobStatus
        {
            get => _jobStatus;
            set
            {
                SetProperty(ref _jobStatus, value);
                RaisePropertyChanged(() => ShowJobStatus);
                RaisePropertyChanged(() => ShowStatusCard);
            }
        }
        public Color JobStatusColour
        {
            get => _jobStatusColour;
            set => SetProperty(ref _jobStatusColour, value);
        }
        public bool ShowJobStatusDetails => !JobStatusDetails.IsNullOrEmpty();
        public string JobStatusDetails
        {
            get => _jobStatusDetails;
            set
            {
                SetProperty(ref _jobStatusDetails, value);
                RaisePropertyChanged(() => ShowJobStatusDetails);
                RaisePropertyChanged(() => ShowStatusCard);
            }
        }

        /// <summary>
        /// When the number can be edited, the read-only line is hidden, so the two never show
        /// together.
        /// </summary>
        public bool ShowReadOnlyApprovalNumber => !ReadOnlyApprovalNumber.IsNullOrEmpty() && !CanEditApprovalNumber;

        public string ReadOnlyApprovalNumber
        {
            get => _readOnlyApprovalNumber;
            set 
            {
                SetProperty(ref _readOnlyApprovalNumber, value);
                RaisePropertyChanged(() => ShowStatusCard);
                RaisePropertyChanged(() => ShowReadOnlyApprovalNumber);
            }
        }
        
        public string ApprovalNumber
        {
            get => _approvalNumber;
            set
            {
                SetProperty(ref _approvalNumber, value);
                // Changed is set only when the value differs from the job's current number, and
                // blank or whitespace input is stored on the job as null.
                if (Job.ApprovedNumber != value)
                {
                    Changed = true;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Job.ApprovedNumber = null;
                    }
                    else
                    {
                        Job.ApprovedNumber = value;
                    }
                }
                RaisePropertyChanged(() => ShowStatusCard);
            }
        }

        /// <summary>
        /// The approval number can be edited only if the user can approve, the job type is
        /// provisional and the job is open. It is also blocked when the intervention is unchanged
        /// and the job already had an approval number: with an original number of "A1" and the same
        /// intervention this gives false, while choosing another intervention gives true if the
        /// other conditions hold.
        /// </summary>
        public bool CanEditApprovalNumber {
            get
            {
                // If already approved, then don't allow if we haven't changed the intervention
                return !(_originalIntervention?._id == SelectedIntervention?._id &&
                         !string.IsNullOrWhiteSpace(_originalApprovedNumber)) &&
                       (CanApproveJob && JobType?.ActivityType == (int)ActivityType.Provisional && Job?.Completed == (int)DatabaseValue.JobCompleteStatus.Open);
            }
        }
        
        /// <summary>
        /// StatusTimeSpent is set only for completed jobs with time recorded, and is cleared in the
        /// other status branches.
        /// </summary>
        public bool ShowStatusTimeSpent => !StatusTimeSpent.IsNullOrEmpty();
        public string StatusTimeSpent
        {
            get => _statusTimeSpent;
            set
            {
                SetProperty(ref _statusTimeSpent, value);
                RaisePropertyChanged(() => ShowStatusTimeSpent);
                RaisePropertyChanged(() => ShowStatusCard);
            }
        }
    }
}
