/*
 * Loads an existing job into the edit screen. It looks the job up by numeric id and falls back to
 * its UniqueID, then fills each card of the view model one awaited step at a time under a loading
 * dialog, locking or hiding fields as it goes. The order matters: SelectedAsset and
 * SelectedContract are read only after the contract and asset cards are loaded, and the completed
 * flag computed early decides several later locks. Changed is cleared at the very end. Any
 * exception is logged as critical and shown as the standard error alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.FirebasePushNotification;
using Plugin.SecureStorage;
using NormeTix.Data;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.Services.LogService;
using static NormeTix.Services.PhotoService;
using static NormeTix.DatabaseValue;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        public async Task LoadJob(int jobId, string uniqueID)
        {
            await Task.Delay(200);

            await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(LoadJob)} {jobId}/{uniqueID}", LogKeyList);

            // The loading dialog is disposed when the using block ends, including on the early
            // returns below and after the catch.
            using (_userDialogService.LoadingWithCatch("Loading...", maskType: MaskType.Black))
            {
                try
                {
                    // The numeric id is tried first; the UniqueID search runs only when that finds
                    // nothing and a uniqueID was passed.
                    Job = await _jobRepository.FindAsync(jobId);

                    if (Job == null && uniqueID != null)
                    {
                        Job = await _jobRepository.FindAsync(j => j.UniqueID == uniqueID);
                    }

                    // If neither lookup finds a job, the alert is shown and nothing else on the
                    // screen is loaded.
                    if (Job == null)
                    {
                        ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                        return;
                    }

                    NewJob = false;
                    // Only active jobs whose ParentJobID equals this job's _id are kept as
                    // children.
                    _childSimilarJobs = await _jobRepository.WhereAsync(
                        job => job.ParentJobID == Job._id && job.Status == (int)DatabaseValue.Status.Active);

                    // Completed values 1 and 2 both count as completed. For example, Completed = 2
                    // gives jobCompleted = true, which later locks activity fields, hides
                    // quantities, flags and comments, and locks the save buttons. Any other value
                    // leaves the job editable.
                    var jobCompleted = new[] { 1, 2 }.Contains(Job.Completed);

                    await LoadContractCardFromJob();

                    RegionLocked = true;
                    ContractLocked = true;

                    // A false result stops the load here, so the asset locks and every later card
                    // stay unset.
                    if (!await LoadAssetCardFromJob())
                        return;

                    UseCurrentLocationDisplayed = false;
                    CouncilLocked = true;
                    ParentAssetTypeLocked = true;
                    ParentAssetLocked = true;
                    AssetLocked = true;
                    // Make safe is offered only when the job's MadeSafe is null or false and
                    // CanBeMadeSafe holds.
                    MadeSafeDisplayed = Job.MadeSafe != true && CanBeMadeSafe;
                    // MadeSafeDate is stored as Unix time and is shown in local time using the
                    // company's date format.
                    if (Job.MadeSafeDate != null)
                    {
                        MadeSafeDescription = @"This job was made safe on " +
                                              Job.MadeSafeDate.Value.AsUnixTime().ToLocalTime()
                                                  .ToString(CompanySettings.DateFormat);
                    }


                    AssetHierarchyViewModel.Disabled = true;


                    await RaisePropertyChanged(() => ShowHierarchy);

                    // Both checks must pass. The second check replaces the first result, and it
                    // runs only when the first granted access and the asset's company differs from
                    // App.CompanyID. With no selected asset the company id is null, which also
                    // differs, so the check runs with company 0.
                    var locationPermissionsTest =
                        await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey,
                            "Device - Edit Marker Location");

                    CanEditLocationDetails = locationPermissionsTest;

                    if (SelectedAsset?.AssetCompanyID != App.CompanyID && CanEditLocationDetails)
                    {
                        locationPermissionsTest = await _permissionsService.IsUsersCompanyAllowedByCompany(SelectedAsset?.AssetCompanyID ?? 0, (int?)SelectedContract?._id, JobLocationKey,
                            "Device - Edit Marker Location", true);

                        CanEditLocationDetails = locationPermissionsTest;
                    }
                    // Carriageway, points and distance fields are locked whenever location editing
                    // is not allowed.
                    CarriagewayLocked = !CanEditLocationDetails;
                    PointsLocked = !CanEditLocationDetails;
                    DistancePastLocked = !CanEditLocationDetails;

                    // The classification is searched only when the response has a RoadClass, and
                    // only among active rows whose CompanyID matches AssetType.CompanyID. The
                    // hazard response is searched only when HazardResponseID is set.
                    DeterminedResponse = Job.ResponseID.HasValue
                        ? (await _responseRepository.WhereAsync(r =>
                            r._id == Job.ResponseID))?.FirstOrDefault()
                        : null;
                    DeterminedClassification = DeterminedResponse?.RoadClass == null
                        ? null
                        : (await _classificationService.Repository.WhereAsync(classification =>
                            classification.RoadClass == _determinedResponse.RoadClass &&
                            classification.Status == (int)DatabaseValue.Status.Active &&
                            (int?)classification.CompanyID == AssetType.CompanyID))?.FirstOrDefault();
                    DeterminedHazardResponse = DeterminedResponse?.HazardResponseID == null
                        ? null
                        : (await _hazardResponseRepository.WhereAsync(hazardResponse =>
                            hazardResponse.Status == (int)DatabaseValue.Status.Active &&
                            hazardResponse._id == DeterminedResponse.HazardResponseID))?.FirstOrDefault();

                    await PopulatePriorities();
                    await LoadOverview();

                    await SetJobType(Job.InterventionID);


                    // The ETS section stays hidden unless the job has an ETSID. RecordedDate uses
                    // a 12-hour clock with AM/PM, and the ?. leaves it null when the conversion
                    // gives null.
                    ETSVisible = false;
                    if (Job.ETSID != null)
                    {
                        ETSVisible = true;
                        ETSID = Job.ETSID;
                        LocationComment = Job.ETSLocationComment;
                        ConcernDescription = Job.ETSConcernDescription;
                        EnquiryType = Job.ETSEnquiryType;
                        BARepresentative = Job.ETSBARepresentative;
                        ActionOfficer = Job.ETSActionOfficer;
                        RecordedDate = Job.ETSRecordedDate.AsUnixTime()?.ToString("dd/MM/yyyy hh:mm tt");
                    }

                    await LoadLinkedAssetsCard();
                    await LoadActivityCardFromJob();

                    // When either the contract or the intervention is missing,
                    // _madeSafeRequiresChild keeps whatever value it already had.
                    if (SelectedContract != null && SelectedIntervention != null)
                        _madeSafeRequiresChild = await DoesMadeSafeRequireAChildJob();

                    MadeSafe = Job.MadeSafe ?? false;
                    // These use OR, so a lock already set by the card loaders is never cleared
                    // here; completion can only add locks.
                    ActivityCategoryLocked = ActivityCategoryLocked || jobCompleted;
                    ActivityLocked = ActivityLocked || jobCompleted;
                    ShowingCurrentIntervention = ShowingCurrentIntervention && !jobCompleted;
                    ShowingCurrentQuantity = !jobCompleted;
                    LinkedAssetsLocked = LinkedAssetsLocked || jobCompleted;
                    await LoadLinksCardFromJob();
                    ShowingSimilarJobs = !jobCompleted;
                    await LoadPhotoCardFromJob();
                    await LoadFlags();
                    ShowingFlags = !jobCompleted;


                    await LoadStatusCardFromJob();


                    // Comments from this job and from its LinkedJobID are merged, filtered to
                    // active rows and ordered oldest first by ActualModified.
                    var orderedComments = (await _jobCommentRepository.WhereAsync(comment =>
                            (comment.JobID == Job._id || comment.JobID == Job.LinkedJobID) &&
                            comment.Status == (int)DatabaseValue.Status.Active))
                        ?.OrderBy(comment => comment.ActualModified).ToList();

                    // Each header is the author's name followed by the time elapsed since
                    // ActualModified, given in a single unit. EditAction routes every row to
                    // EditComment.
                    CommentHistory?.AddRange(orderedComments.Select(comment => new EditJobViewHistoricalItemViewModel
                    {
                        Id = comment._id,
                        UniqueId = comment.UniqueID,
                        Header = $"{comment.CreatedFirstName} {comment.CreatedLastName} - {TimeUtility.GetTimeSpanStringSingleUnit(TimeUtility.UnixTime - comment.ActualModified, false)}",
                        Value = comment.Comment,
                        EditAction = EditComment
                    }));

                    await RaisePropertyChanged(() => CommentHistoryHasItems);

                    ShowingCurrentComments = !jobCompleted;


                    await LoadHistoryFromJobLog();

                    // PriorityLoading is true only while SelectedPriority is assigned from the
                    // job's stored value.
                    PriorityLoading = true;
                    SelectedPriority = (Priority)Job.Priority;


                    // Only the first load records _originalPriority, so a later reload keeps the
                    // first loaded priority as the baseline.
                    if (_originalPriority == null)
                    {
                        _originalPriority = SelectedPriority;
                    }

                    PriorityLoading = false;

                    ShowingCurrentPriority = !jobCompleted;
                    ShowingAddPhoto = ShowingAddPhoto && !jobCompleted;

                    await RaisePropertyChanged(() => NoActionDisplayed);
                    SaveButtonsLocked = jobCompleted;


                    ScheduledFrom = TimeUtility.DateFromUnixTime(Job.PlannedStart);
                    ScheduledTo = TimeUtility.DateFromUnixTime(Job.PlannedCompletion);
                    ScheduledUserID = Job.ScheduledUserID;

                    // A job counts as scheduled when either the planned start or the planned
                    // completion converts to a date.
                    SchedulingJob = ScheduledFrom != null || ScheduledTo != null;

                    await LoadTasksAndActionsForJob(false, false);

                    var alertNotes = GetCombinedAlertNotes();

                    // Alert notes appear only when they are not blank, and the dialog is awaited
                    // before Changed is reset.
                    if (!string.IsNullOrWhiteSpace(alertNotes))
                        await _userDialogService.AlertAsync(alertNotes);
                    // Cleared only after every field above has been assigned, so change flags
                    // raised by those assignments are cleared as well.
                    Changed = false;

                    await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(LoadJob)} {jobId}/{uniqueID} finished", LogKeyList);
                }
                catch (Exception e)
                {
                    // If the failure came before a job was found, Job is null here and the
                    // message leaves the id out.
                    await _logService?.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Error loading job {Job?._id}", e);
                    // A failure shows the same standard alert as the job-not-found case.
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                }
            }
        }
    }
}
