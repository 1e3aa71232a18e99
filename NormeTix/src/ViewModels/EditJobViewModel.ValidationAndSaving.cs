/*
 * Validates, saves and closes the job being edited, and completes its child jobs along the way.
 * Validate runs the card checks in a fixed order and records the first failure in shared state
 * (InvalidField, InvalidMessage, task indexes) that the view reads. SaveAndClose validates and
 * then hands off to ConfirmSave; PerformSave runs Save followed by a chain of save steps that
 * stops at the first one that returns false, then handles upload and post-save work.
 * PopulateChildJobsForCompletion builds the list of open child jobs offered for completion, and
 * SaveCompleteChildJobs later writes the ones the user ticked. Smaller helpers cover photo-count
 * prompts, comment editing, priority selection, closing and map-aware navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;
using JobType = NormeTix.Models.JobType;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Completes every child job whose Complete flag is set, stamping the current user and
        /// local time on it. For each one it then adds the job-complete default workflow histories
        /// and, when a quantity applies, a timesheet. It returns true after the loop; an exception
        /// thrown inside reaches PerformSave's catch block.
        /// </summary>
        private async Task<bool> SaveCompleteChildJobs(SystemUser currentUser)
        {
            foreach (JobToCompleteViewModel childJobToComplete in ChildJobsToComplete.Where(j => j.Complete))
            {
                // Looks the child job up by its unique id, or by its numeric id, taken from the
                // list entry.
                Job childJob = await _jobRepository.FindByUniqueIdOrId<Job>(childJobToComplete.JobUniqueId, childJobToComplete.JobId);
                // While assignment is being changed, the child job takes the parent's assigned
                // user so both stay with the same person.
                if (ChangeAssignment)
                    childJob.AssignedUserID = Job.AssignedUserID;
                // Completed becomes 2 for the NoAction mode and 1 otherwise. A null selected mode
                // gives null here, which is not NoAction, so it also yields 1.
                childJob.Completed = childJobToComplete.SelectedCompletionMode?.Mode == SaveMode.NoAction ? 2 : 1;
                childJob.CompletedDate = TimeUtility.UnixTimeLocal;
                childJob.CompletedFirstName = currentUser.Firstname;
                childJob.CompletedLastName = currentUser.Lastname;
                childJob.CompletedUserID = App.UserID;
                await _jobRepository.InsertOrUpdateAsync(childJob);

                // Gets the child's active workflow histories for the job table, matched on its
                // unique id when it has one or else on its local id, and ordered by StatusDate.
                // The first result is treated as the latest.
                List<WorkflowItemHistory> workflowItemHistories = await _workflowItemHistoryService.Repository.WhereAsync(wih =>
                        wih.SourceTableName == JobLocationKey &&
                        (childJob.UniqueID != null && wih.SourceTableUniqueID == childJob.UniqueID || wih.SourceTableID == childJob._id) &&
                        wih.Status == (int)DatabaseValue.Status.Active,
                    wih => wih.StatusDate);
                WorkflowItemHistory latestWorkflowItemHistory = workflowItemHistories?.FirstOrDefault();

                List<WorkflowItemHistory> defaultWorkflowItemHistories = new List<WorkflowItemHistory>();
                // Default histories are only built when the child already has an active history,
                // because the workflow id is read from that history's workflow item.
                if (latestWorkflowItemHistory != null)
                {
                    WorkflowItem latestWorkflowItemHistoryWorkflowItem = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<WorkflowItem>>().FindAsync(latestWorkflowItemHistory.WorkflowItemID);
                    defaultWorkflowItemHistories.AddRange(await _workflowItemHistoryService.GetDefaultWorkflowItemHistories(JobLocationKey, childJob._id, childJob.UniqueID, latestWorkflowItemHistoryWorkflowItem.WorkflowID, latestWorkflowItemHistory.WorkflowItemID, null, DatabaseValue.WorkflowDefaultFor.JobComplete, _locationTrackingService.CurrentLocation));
                }

                foreach (WorkflowItemHistory workflowItemHistory in defaultWorkflowItemHistories)
                {
                    await _workflowItemHistoryService.Repository.InsertOrUpdateAsync(workflowItemHistory);
                }

                // Keeps quantity timesheet types shown at job completion that belong to the
                // selected rate's company, or whose child rate id matches the selected rate. Only
                // the first match is used below.
                List<TimesheetTypeWithCompany> quantityTypes = TimesheetTypes.Where(tt =>
                    (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.JobComplete) > 0 &&
                    tt.Type == (int)DatabaseValue.TimesheetTypeType.Quantity &&
                    (tt.CompanyID == childJobToComplete.SelectedCompanyRate?.CompanyID ||
                     (tt.ChildCompanyRateID != null && tt.ChildCompanyRateID == childJobToComplete.SelectedCompanyRate?._id))
                ).ToList();
                // A timesheet is created only when a type matched, a rate is selected and a
                // quantity was entered. Otherwise the child is completed without one.
                if (quantityTypes.IsNotNullOrEmpty())
                {
                    CompanyRate jobCompanyRate = childJobToComplete.SelectedCompanyRate;
                    if (jobCompanyRate != null)
                    {
                        decimal? quantity = childJobToComplete.Quantity;
                        if (quantity != null)
                        {
                            await CreateChildJobTimesheet(childJob, jobCompanyRate._id, quantityTypes[0]._id, quantity.Value);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The &amp;&amp; chaining stops at the first failing card, so the error recorded is the
        /// first one in the order contract, asset, activity, tasks, comments.
        /// </summary>
        private bool Validate()
        {
            // Cleared so the error stays hidden until SaveAndClose sets it again after a failed
            // attempt.
            InvalidDisplayed = false;

            bool valid = ValidateContractCard();
            valid = valid && ValidateAssetCard();
            valid = valid && ValidateActivityCard();
            if (valid)
            {
                // A null result from ValidateTasks counts as valid, because null?.Valid == false
                // evaluates to false.
                TaskValidation taskValidation = _taskService.ValidateTasks(_taskGroups, false);
                if (taskValidation?.Valid == false)
                {
                    InvalidField = Field.Tasks;
                    InvalidTaskGroupIndex = taskValidation.InvalidGroupIndex;
                    InvalidTaskIndex = taskValidation.InvalidTaskIndex;
                    InvalidMessage = taskValidation.InvalidMessage;
                    valid = false;
                }
                else if (InvalidField == Field.Tasks)
                {
                    // Clears only an earlier tasks error, so an error belonging to another field
                    // is left in place.
                    InvalidField = null;
                    InvalidMessage = null;
                }
            }
            valid = valid && ValidateCommentsCard();

            return valid;
        }

        /// <summary>
        /// Defaults the check to a null test on the field. On failure it records the field and
        /// message, clears any tap action and returns false. On success it clears the error only if
        /// that error belongs to this same field. Example: a null SelectedPriority with
        /// Field.Priority returns false and sets InvalidField to Priority.
        /// </summary>
        private bool ValidateField<T>(T field, Field invalidField, string invalidMessage, Func<bool> invalidCheck = null)
        {
            invalidCheck ??= () => field == null;

            if (invalidCheck.Invoke())
            {
                InvalidField = invalidField;
                InvalidMessage = invalidMessage;
                InvalidTapAction = null;
                return false;
            }
            else if (InvalidField == invalidField)
            {
                InvalidField = null;
                InvalidMessage = null;
                InvalidTapAction = null;
            }

            return true;
        }

        /// <summary>
        /// Prompts with the current comment text. On OK it finds the stored comment by unique id,
        /// falling back to the numeric id, and then updates both the record and the displayed item.
        /// When neither lookup finds it, an alert is shown and nothing is changed.
        /// </summary>
        private async Task EditComment(EditJobViewHistoricalItemViewModel item)
        {
            _crashReportingService.RecordAction($"EditJobViewModel - EditComment - {item?.Value}", "EditJobViewModel");

            PromptConfig promptConfig = new PromptConfig
            {
                Message = "Update your comment",
                Text = item.Value
            };

            PromptResult result = await _userDialogService.PromptAsync(promptConfig);

            if (result.Ok)
            {
                JobComment jobComment = null;

                if (!string.IsNullOrWhiteSpace(item.UniqueId))
                {
                    jobComment = await _jobCommentRepository.FindAsync(jc => jc.UniqueID == item.UniqueId);
                }
                if (jobComment == null)
                {
                    jobComment = await _jobCommentRepository.FindAsync(item.Id);
                }
                if (jobComment == null)
                {
                    await _userDialogService.AlertAsync("We were unable to load your comment, please close the job and try again");
                    return;
                }

                // The displayed item is updated before the repository write completes.
                jobComment.Comment = result.Text;
                item.Value = result.Text;
                await _jobCommentRepository.UpdateAsync(jobComment);
            }
        }

        private bool ValidateCommentsCard()
        {
            // Priority is required only while the priority selector is shown.
            return !ShowPriority || ValidateField(SelectedPriority, Field.Priority, "Please select a priority");
        }

        /// <summary>
        /// Maps a picker index into Priorities, so index 0 gives Priorities[0]; a null index clears
        /// the selection.
        /// </summary>
        public async Task PrioritySelected(int? index)
        {
            await PrioritySelected(index != null ? Priorities[index.Value] : (DatabaseValue.Priority?)null);
        }

        public async Task PrioritySelected(DatabaseValue.Priority? priority)
        {
            using (_userDialogService.Loading("Updating..."))
            {
                _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(PrioritySelected)} - {priority}", nameof(EditJobViewModel));

                // Changed stays true once set, and it only becomes true when the new priority
                // differs from the current one.
                Changed = Changed || SelectedPriority != priority;
                SelectedPriority = priority;

                // The reset-due-date setting is applied before the response and due dates are
                // recalculated. Validate then runs again to refresh the shown error, and its
                // result is not used here.
                await CheckAndApplyResetDueDateOnPriorityChangeSetting();
                await SetResponseAndDueDate();
                Validate();
            }
        }

        /// <summary>
        /// Returns active company rates that belong to the user's company or to a company of a
        /// completion quantity timesheet type, or that a type names as its child rate. It returns
        /// an empty list when no such quantity type exists.
        /// </summary>
        private async Task<List<CompanyRate>> GetCompanyRatesForCompletingChildJob()
        {
            List<TimesheetTypeWithCompany> quantityTypes = TimesheetTypes.Where(tt =>
                (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.JobComplete) > 0 &&
                tt.Type == (int)DatabaseValue.TimesheetTypeType.Quantity
            ).ToList();
            if (quantityTypes.Count == 0)
            {
                return new List<CompanyRate>();
            }

            List<int> quantityTypeCompanyIds = quantityTypes.Select(tt => tt.CompanyID).ToList();
            List<int> quantityTypeChildCompanyRateIds = quantityTypes.Where(tt => tt.ChildCompanyRateID.HasValue).Select(tt => tt.ChildCompanyRateID.Value).ToList();

            List<CompanyRate> companyRates = await _companyRateRepository.WhereAsync(cr =>
                cr.Status == (int)DatabaseValue.Status.Active &&
                (
                    (cr.CompanyID == App.CompanyID || quantityTypeCompanyIds.Contains(cr.CompanyID)) ||
                    quantityTypeChildCompanyRateIds.Contains(cr._id)
                )
            );

            // Drops rates picked up only through a child rate id that belong to some other
            // company. Example: a rate of company 7 whose id appears in the child ids, with no
            // type for company 7, is removed.
            companyRates.RemoveAll(cr => cr.CompanyID != App.CompanyID && !quantityTypes.Select(tt => tt.CompanyID).Contains(cr.CompanyID));
            return companyRates;
        }

        private async Task PopulateChildJobsForCompletion()
        {
            // With no child jobs the list is emptied. Otherwise entries are appended to
            // ChildJobsToComplete without clearing it first.
            if (_childJobs.IsNullOrEmpty())
            {
                ChildJobsToComplete.Clear();
                return;
            }

            // Only open child jobs are considered; a missing intervention id becomes 0.
            List<int> childJobInterventionIds = _childJobs.Where(j => j.Completed == (int)DatabaseValue.JobCompleteStatus.Open).Select(j => j.InterventionID.GetValueOrDefault()).ToList();

            // When only interventions with priorities are shown, filters by the determined road
            // class, or 0 if there is none. Otherwise null applies no filter.
            List<InterventionAndActivity> childJobInterventions = await _interventionService.GetInterventionAndActivities(new InterventionFilter
            {
                InterventionIds = childJobInterventionIds,
                ExcludeWhereNoPriorityForRoadClass = !ShowInterventionsWithPrioritiesOnly ? (int?)null : DeterminedClassification?.RoadClass ?? 0
            }, true);

            List<int?> jobTypeIds = childJobInterventions.Select(i => i.JobTypeID).Distinct().ToList();
            List<JobType> jobTypes = await _jobTypeRepository.WhereAsync(jt => jobTypeIds.Contains(jt._id));

            List<WorkflowItemHistoryWithItem> childJobWorkflowItemHistories =
                await _workflowItemHistoryService.GetWorkflowItemHistoryWithItem(JobLocationKey, _childJobs.Select(j => j.JobID.GetValueOrDefault()).ToList());
            // Sorted newest first, so the first history found for a job below is its most recent
            // one.
            childJobWorkflowItemHistories = childJobWorkflowItemHistories.OrderByDescending(wih => wih.WorkflowItemHistoryStatusDate).ToList();

            List<JobToCompleteViewModel> jobsToComplete = new List<JobToCompleteViewModel>();

            foreach (JobListItem childJob in _childJobs.Where(j => j.Completed == (int)DatabaseValue.JobCompleteStatus.Open))
            {
                WorkflowItemHistoryWithItem childWorkflowItemHistory =
                    childJobWorkflowItemHistories.Where(wih => wih.WorkflowItemHistorySourceTableID == childJob.JobID).FirstOrDefault();
                // Skips a child whose latest workflow item has the CompleteDenied behaviour bit
                // set.
                if (childWorkflowItemHistory != null &&
                    (childWorkflowItemHistory.WorkflowItemBehaviour.GetValueOrDefault() & (int)DatabaseValue.WorkflowItemBehaviour.CompleteDenied) != 0)
                {
                    continue;
                }

                InterventionAndActivity intervention = childJobInterventions.FirstOrDefault(i => i.InterventionID == childJob.InterventionID);
                JobType jobType = jobTypes.FirstOrDefault(jt => jt._id == intervention?.JobTypeID);
                // Children of pre-approved activity types are offered only once they have an
                // approved date.
                if (jobType?.ActivityType == (int)ActivityType.PreApproved)
                {
                    if (childJob.ApprovedDate == null)
                    {
                        continue;
                    }
                }

                // A rate is preselected only when exactly one rate exists, and the mode defaults
                // to Complete. The Validation callback re-evaluates whether save can be confirmed
                // whenever the entry changes.
                jobsToComplete.Add(new JobToCompleteViewModel
                {
                    JobId = childJob.JobID.GetValueOrDefault(),
                    JobUniqueId = childJob.UniqueID,
                    InterventionDescription = intervention?.ToString(),
                    QuantityTitle = $"Quantity ({intervention?.UnitName})",
                    SelectedCompanyRate = _childJobCompanyRates.IsNullOrEmpty() || _childJobCompanyRates.Count > 1 ? null : _childJobCompanyRates[0],
                    SelectedCompletionMode = ChildJobCompletionModes?.FirstOrDefault(m => m.Mode == SaveMode.Complete),
                    CompanyRateTitle = ChildJobCompanyRateTitle,
                    CompanyRates = _childJobCompanyRates,
                    CompletionModes = ChildJobCompletionModes,
                    Validation = () => SetConfirmSaveEnabled()
                });
            }

            ChildJobsToComplete.AddRange(jobsToComplete);
        }

        /// <summary>
        /// Builds one phrase per image type from Required minus Actual and joins them as "A, B and
        /// C", or just "A" for a single entry. When photos are mandatory it shows an alert and
        /// returns false. Otherwise it offers a choice and returns true unless the go-back button
        /// is picked.
        /// </summary>
        private async Task<bool> ConfirmRequiredPhotosMissing(List<ImageTypeAndCounts> imageTypesAndCounts, bool photosAreMandatory, string verb)
        {
            List<string> imageCountMessages = new List<string>();
            foreach (ImageTypeAndCounts imageTypeAndCounts in imageTypesAndCounts)
            {
                int missing = imageTypeAndCounts.Required - imageTypeAndCounts.Actual;
                StringUtility.Words words = StringUtility.WordsForNumber(missing, "photo");
                imageCountMessages.Add($"{missing} more {imageTypeAndCounts.ImageType} {words.Noun}");
            }

            string imageCountMessage = $"{string.Join(", ", imageCountMessages.Take(imageCountMessages.Count - 1))}{(imageCountMessages.Count > 1 ? " and " : string.Empty)}{imageCountMessages.LastOrDefault()}";

            string message = $"It is required that you capture {imageCountMessage} prior to {verb} this job.";
            string cancelButtonText = "Go back and add photo";
            string configurationMessageFormat = "Continue to save";

            if (photosAreMandatory)
            {
                await _userDialogService.AlertAsync(message, null, cancelButtonText);
                return false;
            }

            return await _userDialogService.ActionSheetAsync(message, cancelButtonText, null, null, configurationMessageFormat) != cancelButtonText;
        }

		/// <summary>
		/// For an editable job a failed validation sets InvalidDisplayed and raises Validated with
		/// Valid false; a passing one goes on to ConfirmSave. When the job is not editable but its
		/// workflow is editable, visible and loaded, only the workflow defaults are saved before
		/// closing.
		/// </summary>
		public async Task SaveAndClose()
        {
            _crashReportingService.RecordAction("EditJobViewModel - SaveAndClose", "EditJobViewModel");

            if (CanEditJob)
            {
                if (!Validate())
                {
                    InvalidDisplayed = true;
                    Validated?.Invoke(this, new ValidationEventArgs { Valid = false });
                    return;
                }

                await ConfirmSave(DatabaseValue.TimesheetTypeDisplay.JobNoConfirmation);
            }
            else if (WorkflowViewModel.IsEditable() && WorkflowVisible && Job != null)
            {
                await WorkflowViewModel.SaveChangesWithDefaults(Job._id, null);
                await PerformClose();
            }
        }

        /// <summary>
        /// Returns the uploadable records from Save, or null on any failure. The save steps
        /// short-circuit at the first false, and writes made by earlier steps are kept. An
        /// exception is logged with the job id and the last sync host, and a generic alert is
        /// shown.
        /// </summary>
        private async Task<List<ITableUploadable>> PerformSave()
        {
            try
            {
                using (_userDialogService.LoadingWithCatch("Saving..."))
                {
                    SystemUser currentUser = await _systemUserRepository.FindAsync(App.UserID);
                    List<ITableUploadable> result = await Save(currentUser);

                    if (result.IsNotNullOrEmpty() && await SaveJobAssets() &&
                        await SaveAllJobPhotos() && await SaveFlags() &&
                        await SaveChildJob(currentUser) && await SaveCompleteChildJobs(currentUser))
                    {
                        // Upload is skipped while a child job is being opened, and also when the
                        // "Sync When Data Updated" setting is off (it defaults to true).
                        if (!OpenChildJob)
                        {
                            if (await _dbSettingService.GetBooleanValue("Sync When Data Updated", true))
                            {
                                _uploadSyncService.Upload(allowRebuild: _allowRebuildPrompt);
                            }
                        }

                        if (PostSaveAction != null)
                        {
                            await PostSaveAction.Invoke();
                        }

                        // After saving, any changed task values are pushed onto the selected
                        // asset's fields.
                        if (SelectedAsset != null && TaskGroups.IsNotNullOrEmpty())
                        {
                            List<TaskViewModel.AssetUpdateDetails> possibleAssetUpdates =
                                await TaskViewModel.GetChangedAssetFields(SelectedAsset.AssetID, TaskGroups.ToList());
                            await TaskViewModel.PushTaskValuesToAsset(SelectedAsset.AssetID, possibleAssetUpdates, true, SelectedContract?._id ?? 0);
                        }

                        return result;
                    }
                    else
                    {
                        _userDialogService.Alert("We weren't able to save your job! Please review the values in the job and try again.", "Unable to save");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel),
                    $"Error saving job {Job._id}", e, fullSyncService.LastUsedHost);
                ShowAlert(StandardErrorTitle, "Unable to save this job.  Please contact support if this problem persists.");
                return null;
            }
        }

        private async Task PerformClose()
        {
            // CloseAction is stored in _runOnAppear and then run at once if one is set.
            _runOnAppear = CloseAction;
            
			if (_runOnAppear != null)
			{
			    await _runOnAppear.Invoke();
			}
        }

        /// <summary>
        /// Wraps navigation: when clearMap is true it clears the map first and shows it again after
        /// the navigated view model returns its result.
        /// </summary>
        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            if (clearMap)
            {
                MapViewModel.ClearMap();
            }

            TResult result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);

            if (clearMap)
            {
                await MapViewModel.ShowingMap();
            }

            return result;
        }
    }
}
