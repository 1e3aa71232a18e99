/*
 * Drives the save-confirmation step of job editing. It builds the confirmation wording and
 * response-time text from the confirm mode and the job's due date, and resolves who the job is
 * assigned to. It also stamps completion, audit and approval details onto Job before saving. It
 * manages optional scheduling dates and an optional linked child job: it loads child interventions
 * under the selected intervention, reads the child's default workflow status from contract
 * settings, and decides whether the child may be completed at once. SetConfirmSaveEnabled is rerun
 * after each child-job choice, so ConfirmSaveEnabled reflects whether the required child
 * selections are present.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using static NormeTix.Constants;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
		#region Parameters

		/// <summary>
		/// Prefers the list entry whose SystemUser is the current user, then the current company's
		/// entry. Only an entry carrying a SystemUser is selected here and assigns the job to
		/// App.UserID. A company entry, or no match at all, goes through SetSelectedUserByCompanyId
		/// with App.CompanyID.
		/// </summary>
		private async Task SetSelectedUserToCurrentUser()
		{
			CompanyOrSystemUser selectedAssignedCompanyOrUser = CompaniesAndUsers.FirstOrDefault(companyOrUser => companyOrUser.SystemUser != null && companyOrUser.SystemUser._id == App.UserID);
			selectedAssignedCompanyOrUser = selectedAssignedCompanyOrUser ?? CompaniesAndUsers.FirstOrDefault(companyOrUser => companyOrUser.Company != null && companyOrUser.Company._id == App.CompanyID);

			if (selectedAssignedCompanyOrUser?.SystemUser != null)
			{// Set user
				SelectedAssignedCompanyOrUser = selectedAssignedCompanyOrUser;
				Job.AssignedUserID = App.UserID;
			}
			else
			{// Fall back to company
				await SetSelectedUserByCompanyId(App.CompanyID);
			}
		}

		/// <summary>
		/// Leaves ConfirmActivityDescription as it was when no job type is displayed, or when the
		/// mode or activity type has no case. For example, AuditPass and AuditFail keep whatever
		/// text was set before.
		/// </summary>
		private void SetConfirmActivityDescription()
		{
			if (DisplayedJobType == null)
				return;

			switch (_confirmMode)
			{
				default:
					return;

				case SaveMode.Incomplete:
					// ActivityType is stored as an int and cast to the enum here; values without a
					// case fall to default and keep the previous text.
					switch ((DatabaseValue.ActivityType)DisplayedJobType.ActivityType)
					{
						default:
							return;

						case DatabaseValue.ActivityType.Routine:
						case DatabaseValue.ActivityType.Programmed:
						case DatabaseValue.ActivityType.PreApproved:
						case DatabaseValue.ActivityType.Hazard:
							ConfirmActivityDescription = $"You have selected to leave this {DisplayedJobType.Name} Job as Incomplete";
							return;

						case DatabaseValue.ActivityType.Provisional:
						{
							// For Provisional jobs, a missing approved date means this save
							// submits for approval; a set one means an update of an approved job.
							if (Job.ApprovedDate == null)
								ConfirmActivityDescription = $"You have submitted this {DisplayedJobType.Name} Job for Approval";
							else if (Job.ApprovedDate != null)
								ConfirmActivityDescription = $"You are updating this {DisplayedJobType.Name} Job";

							return;
						}
					}

				case SaveMode.Approve:
					ConfirmActivityDescription = $"You are about to approve this {DisplayedJobType.Name} Job";
					return;

				case SaveMode.NoAction:
				{
					ConfirmActivityDescription = $"You have selected to close this {DisplayedJobType.Name} as No Action Required";
					return;
				}

				case SaveMode.Complete:
				{
					var dueDateWording = "";
					// The due date is added only for activity type value 1. DueDate is a long
					// turned into a date via AsUnixTime and formatted with the company's date
					// format.
					if (DisplayedJobType.ActivityType == 1)
					{
						if (Job.DueDate != null)
						{
							dueDateWording = $", \nwith due date {Job.DueDate.Value.AsUnixTime().ToString(CompanySettings.DateFormat)}";
						}
					}

                    ConfirmActivityDescription = $"You are about to complete this {DisplayedJobType.Name} Job{dueDateWording}";
					return;
				}
			}
		}

		private void SetConfirmResponseTime()
		{
			if (ConfirmMode == SaveMode.Complete || ConfirmMode == SaveMode.NoAction)
			{// Job already completed
				// The gap is DueDate minus the current local time, so a due date already passed
				// gives a negative value and the AfterOption wording.
				long? timeBeforeOrAfter = Job.DueDate != null ? Job.DueDate - TimeUtility.GetLocalTime() : (long?)null;

				if (timeBeforeOrAfter == null)
				{ // Not enough information to calculate response time
					ConfirmResponseTime = "An unknown time before Intervention";
					return;
				}
				
				// The text is a single-unit span of the gap followed by the before or after
				// option; a gap of exactly zero counts as before.
				ConfirmResponseTime = $"{TimeUtility.GetTimeSpanStringSingleUnit(timeBeforeOrAfter.Value)} {(timeBeforeOrAfter < 0 ? AfterOption : BeforeOption)} Intervention";
			}
			else
			{// Job not complete
				// For modes that don't finish the job, the same gap is shown as remaining time at
				// day accuracy, or "Unknown" when there is no due date.
				long? timeInterval = Job.DueDate != null ? Job.DueDate - TimeUtility.GetLocalTime() : (long?)null;

				ConfirmResponseTime = timeInterval != null
					? TimeUtility.GetTimeSpanString(timeInterval.Value, TimeUtility.TimeSpanStringAccuracy.Day)
					: "Unknown";
			}
		}

        /// <summary>
        /// Loads the list only when it is still empty, so repeated calls reuse earlier results.
        /// </summary>
        public async Task PopulateAssignedUser()
        {
            await PopulateAssignedUser(false);
        }

        public async Task PopulateAssignedUser(bool reload)
        {
            // The filter uses the displayed job type and selected contract, either of which may be
            // null. After a reload, a previously selected user or company that is no longer in the
            // list is replaced from the job's assigned user.
            if (reload || CompaniesAndUsers.Count == 0)
            {
                UserLoading = true;
                var companyOrSystemUserFilter = new CompanyOrSystemUserFilter()
                {
                    JobTypeId = DisplayedJobType?._id,
                    ContractId = SelectedContract?._id,
                    HasAdministrator = true,
                    ShowMyCompany = true,
                    ShowCompanyIfContractAdministratorIsNotShowInList = false
                };
                CompaniesAndUsers = await _companyOrSystemUserService.GetCompaniesOrUsers(companyOrSystemUserFilter);

				if (SelectedAssignedCompanyOrUser != null)
				{
					if (SelectedAssignedCompanyOrUser.SystemUser != null && !CompaniesAndUsers.Any(companyOrUser => companyOrUser.SystemUser != null && companyOrUser.SystemUser._id == SelectedAssignedCompanyOrUser.SystemUser._id))
					{
						await SetSelectedUserFromJobAssignedUser();
					}
					else if (SelectedAssignedCompanyOrUser.Company != null && !CompaniesAndUsers.Any(companyOrUser => companyOrUser.Company != null && companyOrUser.Company._id == SelectedAssignedCompanyOrUser.Company._id))
					{
						await SetSelectedUserFromJobAssignedUser();
					}
				}

                UserLoading = false;
            }
        }

        /// <summary>
        /// A company choice goes through SetSelectedUserByCompanyId, while a user choice sets
        /// AssignedUserID directly. Assigned and due dates are then adjusted, and any validation
        /// message for the assigned-user field is cleared. Any failure is logged as critical and
        /// reported in an alert, possibly after part of the selection has already been applied.
        /// </summary>
        public async Task AssignedUserSelected(CompanyOrSystemUser companyOrSystemUser)
        {
			try
			{
				_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(AssignedUserSelected)} - {companyOrSystemUser}", nameof(EditJobViewModel));

				// Changed is sticky: once true it stays true, and picking the already selected
				// entry doesn't set it.
				Changed = Changed || SelectedAssignedCompanyOrUser != companyOrSystemUser;
				
				SelectedAssignedCompanyOrUser = companyOrSystemUser;

				if (SelectedAssignedCompanyOrUser.Company != null)
				{
					await SetSelectedUserByCompanyId(SelectedAssignedCompanyOrUser.Company._id);
				}
				else
				{
					Job.AssignedUserID = SelectedAssignedCompanyOrUser.SystemUser._id;
				}

				await AdjustAssignedDateAndDueDate();

				if (SelectedAssignedCompanyOrUser != null)
				{
					if (InvalidDisplayed && InvalidField == Field.AssignedUser)
					{
						InvalidDisplayed = false;
						InvalidField = null;
						InvalidMessage = null;
					}
				}
			}
			catch (Exception exception)
			{
				await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel),
					$"Unable to set assigned user: {Job?._id}", exception);
				_userDialogService.Alert("We weren't able to set the assigned to this user.  Please reopen the job and try again.", "Unable to Assign");
			}
		}

		/// <summary>
		/// Each read of this property builds a new command object that wraps AssignedUserSelected.
		/// </summary>
		public ICommand AssignedUserSelectedCommand => new MvxAsyncCommand<CompanyOrSystemUser>(async companyOrUser => await AssignedUserSelected(companyOrUser));

		/// <summary>
		/// Audit fields are cleared for every mode first, so only AuditPass and AuditFail leave
		/// them set. The mode then writes Completed as 2 for NoAction, 1 for Complete or 0 for
		/// AuditFail, or sets the approval stamp.
		/// </summary>
		private async Task AdjustCompletedApprovedAuditDetails()
		{
			Job.AuditDate = null;
			Job.AuditPass = null;
			Job.AuditUserID = null;

			switch (ConfirmMode)
			{
				case SaveMode.NoAction:
				{
					Job.Completed = 2;
					await SetCurrentUserAsCompletedUser();
					break;
				}

				case SaveMode.Complete:
				{
					Job.Completed = 1;
					await SetCurrentUserAsCompletedUser();

					// An AssignedUserID of 0 is treated as unassigned, so completing such a job
					// assigns it to the current user. The assigned date is the creation date for a
					// new job, otherwise now.
					if (Job.AssignedUserID == 0)
					{
						// Assign to current user if job not assigned
						Job.AssignedUserID = App.UserID;
						Job.AssignedDate = NewJob ? Job.CreatedDate : TimeUtility.UnixTimeLocal;
					}

					break;
				}

				// A failed audit reopens the job by clearing its completed state, date and user
				// before recording the audit.
				case SaveMode.AuditFail:
				{
					Job.Completed = 0;
					Job.CompletedDate = null;
					Job.CompletedUserID = null;
					SetAuditDetails(false);
					break;
				}

				case SaveMode.AuditPass:
				{
					SetAuditDetails(true);
					break;
				}

				case SaveMode.Approve:
				{
					Job.ApprovedDate = NewJob ? Job.CreatedDate : DateTime.Now.ToLong();
					Job.ApprovedUserID = App.UserID;
					break;
				}
			}
		}

		/// <summary>
		/// Completer names come from the local repository entry for App.UserID, and become empty
		/// strings when none is found.
		/// </summary>
		private async Task SetCurrentUserAsCompletedUser()
		{
			Job.CompletedDate = TimeUtility.UnixTimeLocal;
			Job.CompletedUserID = App.UserID;
			var currentSystemUser = await _systemUserRepository.FindAsync(App.UserID);
			Job.CompletedFirstName = currentSystemUser?.Firstname ?? "";
			Job.CompletedLastName = currentSystemUser?.Lastname ?? "";
		}

		private void SetAuditDetails(bool pass)
		{
			Job.AuditDate = TimeUtility.UnixTimeLocal;
			Job.AuditPass = pass;
			Job.AuditUserID = App.UserID;
		}

		/// <summary>
		/// Turning scheduling off while any scheduled date is set asks for confirmation. Declining
		/// switches scheduling back on and keeps the dates; with no dates set, no prompt is shown.
		/// </summary>
		private async Task ToggleScheduling()
		{
			SchedulingJob = !SchedulingJob;

			if (!SchedulingJob && (ScheduledFrom != null || ScheduledTo != null))
			{
				if (await _userDialogService.ConfirmAsync("Clear Scheduled Dates?"))
				{
					ScheduledFrom = null;
					ScheduledTo = null;
					ScheduledUserID = null;
				}
				else
				{
					SchedulingJob = true;
				}
			}
		}

		/// <summary>
		/// The picker's maximum is ScheduledTo, so From can't be picked after To. Cancelling
		/// changes nothing, and ScheduledUserID is recorded only when the date actually changes.
		/// </summary>
		private async Task SelectScheduledFrom()
		{
			_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(SelectScheduledFrom)}", nameof(EditJobViewModel));
			var config = new DatePromptConfig
			{
				Title = "Job Scheduled From",
				SelectedDate = ScheduledFrom?.Date,
				MaximumDate = ScheduledTo?.Date
			};
			var result = await _userDialogService.DatePromptAsync(config);

			if (result.Ok)
			{
				var previousDate = ScheduledFrom;
				ScheduledFrom = result.Value.Date;

				if (previousDate != ScheduledFrom)
				{
					ScheduledUserID = App.UserID;
				}
			}
		}

		/// <summary>
		/// Mirrors SelectScheduledFrom, with ScheduledFrom as the picker's minimum so To can't
		/// precede From.
		/// </summary>
		private async Task SelectScheduledTo()
		{
			_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(SelectScheduledTo)}", nameof(EditJobViewModel));
			var config = new DatePromptConfig
			{
				Title = "Job Scheduled To",
				SelectedDate = ScheduledTo?.Date,
				MinimumDate = ScheduledFrom?.Date
			};
			var result = await _userDialogService.DatePromptAsync(config);

			if (result.Ok)
			{
				var previousDate = ScheduledTo;
				ScheduledTo = result.Value.Date;

				if (previousDate != ScheduledTo)
				{
					ScheduledUserID = App.UserID;
				}
			}
		}

		/// <summary>
		/// After flipping the flag, the selection is re-resolved through SetSelectedUser.
		/// </summary>
		private async Task ToggleChangeAssignment()
		{
			ChangeAssignment = !ChangeAssignment;

			await SetSelectedUser();
		}

		private async Task ToggleCreateLinkedJob()
		{
			await SetCreateLinkedJob(!CreateLinkedJob);
		}

		/// <summary>
		/// Turning the linked job on reloads child interventions under a loading dialog. It creates
		/// the linked job on save only when at least one child exists. Turning it off re-enables
		/// confirm directly, without running SetConfirmSaveEnabled.
		/// </summary>
		private async Task SetCreateLinkedJob(bool createLinkedJob)
		{
			CreateLinkedJob = createLinkedJob;

			if (CreateLinkedJob)
			{
				using (_userDialogService.Loading("Loading..."))
				{
					await PopulateChildJobIntervention(true);
					// If there are children
					CreateLinkedJobOnSave = ChildJobInterventions.Any();
					SetConfirmSaveEnabled();
				}
			}
			else
			{
				CreateLinkedJobOnSave = false;
				ConfirmSaveEnabled = true;
			}
		}

		/// <summary>
		/// Lets a caller trigger the load without forcing it, so an already filled child list is
		/// kept.
		/// </summary>
		public Func<Task> PopulateChildJobInterventionFunction => async () => await PopulateChildJobIntervention(false);

		/// <summary>
		/// Needs SelectedIntervention to be set, since its id is the parent filter. A non-null
		/// ExcludeWhereNoPriorityForRoadClass is passed only when
		/// ShowInterventionsWithPrioritiesOnly is set, using the determined road class or 0.
		/// </summary>
		public async Task PopulateChildJobIntervention(bool reload)
		{
			if (reload || ChildJobInterventions.Count == 0)
			{
				ChildJobInterventionLoading = true;
				var interventionFilter = new InterventionFilter()
				{
					ParentInterventionId = SelectedIntervention._id,
					ExcludeWhereNoPriorityForRoadClass = ShowInterventionsWithPrioritiesOnly ? DeterminedClassification?.RoadClass ?? 0 : (int?)null
				};

				ChildJobInterventions = await _interventionService.GetInterventionAndActivities(interventionFilter, false);

				// When exactly one child comes back and it isn't already selected, it is selected
				// automatically; with two or more, the user must choose.
				if (ChildJobInterventions.Count == 1 && SelectedChildJobIntervention?.InterventionID != ChildJobInterventions[0].InterventionID)
				{// Different first child intervention, select
					await ChildJobInterventionSelected(ChildJobInterventions[0]);
				}
				
				ChildJobInterventionLoading = false;
			}
		}

		/// <summary>
		/// Both contract settings are keyed by name plus a job type suffix; for job type 12 the
		/// names end in "_12". Without an active workflow setting holding an integer, or without a
		/// usable default item, _childJobDefaultWorkflowStatus keeps its previous value.
		/// </summary>
		private async Task LoadChildJobDefaultWorkflowStatus(int contractId, int jobTypeId)
		{
			// Workflow is set
			var workflowIDForJobTypeSettingName =
				$"{WorkflowViewModel.WorkflowContractSetting.WorkflowIDForJobType}_{jobTypeId}";
			var workflowIDForJobType = await _contractSettingRepository.FindAsync(
				cs => cs.Name == workflowIDForJobTypeSettingName && cs.ContractID == contractId && cs.Status == (int)DatabaseValue.Status.Active,
				CancellationToken.None);

			if (workflowIDForJobType?.Value == null || !int.TryParse(workflowIDForJobType.Value, out var id))
			{
				return;
			}
				
			// Default Item is Set
			var defaultItemSettingName =
				$"{WorkflowViewModel.WorkflowDefaultItemSetting.ForJobType}_{jobTypeId}";
			var defaultItem = await _contractSettingRepository.FindAsync(
				cs => cs.Name == defaultItemSettingName && cs.Status == (int)DatabaseValue.Status.Active && cs.ContractID == contractId, CancellationToken.None);

			if (defaultItem?.Value != null && int.TryParse(defaultItem.Value, out var defaultItemId))
			{
				var findWorkflowItem = await _workflowItemRepository.FindAsync(defaultItemId, CancellationToken.None);
				// Assigned even when the lookup finds nothing, so the status can become null here.
				_childJobDefaultWorkflowStatus = findWorkflowItem;
			}
		}

		/// <summary>
		/// Bit 1 of the default status Behaviour blocks immediate completion, and a missing status
		/// counts as behaviour 0. Activity type 1 gives the job-type message whatever the
		/// behaviour; otherwise a set bit gives the workflow message, else empty. Empty text means
		/// ToggleCompleteChildJob may toggle.
		/// </summary>
		private void SetCannotCompleteChildJobText(JobType jobType)
		{
			CannotCompleteChildJobText = (jobType.ActivityType != 1 && ((_childJobDefaultWorkflowStatus?.Behaviour ?? 0) & 1) == 0)
				? ""
				: jobType.ActivityType == 1 ? $"The linked job will be a {jobType.Name} job, so cannot be immediately completed"
				: ((_childJobDefaultWorkflowStatus?.Behaviour ?? 0) & 1) != 0 ? $"The linked job cannot be immediately completed as the default {_termService.GetTerminology(TerminologyKey.WorkflowStatus)?.ToLower()} does not allow it" : "";
		}

		public async Task ChildJobInterventionSelected(InterventionAndActivity intervention)
		{
			_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ChildJobInterventionSelected)} - {intervention}", nameof(EditJobViewModel));

			SelectedChildJobIntervention = intervention;

			// A null intervention looks up id 0. A unit that isn't found keeps the previously
			// selected unit.
			var unit = await _unitRepository.FindAsync(intervention?.UnitID ?? 0);
			if (unit != null)
				ChildJobSelectedUnit = unit;

			var jobType = await _jobTypeRepository.FindAsync(intervention?.JobTypeID ?? 0);
			// Workflow status and completion text refresh only when the job type is found.
			// SelectedContract must then be non-null.
			if (jobType != null)
			{
				await LoadChildJobDefaultWorkflowStatus(SelectedContract._id, jobType._id);
				SetCannotCompleteChildJobText(jobType);
			}

			SetConfirmSaveEnabled();
		}

		public async Task ChildJobCompanyRateSelected(CompanyRate companyRate)
		{
			_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ChildJobCompanyRateSelected)} - {companyRate}", nameof(EditJobViewModel));

			SelectedChildJobCompanyRate = companyRate;

			SetConfirmSaveEnabled();
		}

		/// <summary>
		/// With a linked job on save, an intervention and quantity are required. Completing that
		/// child also requires a rate, but only when rates exist. Separately, each child job marked
		/// Complete needs a quantity and, when rates exist, a selected rate; a null
		/// ChildJobsToComplete passes.
		/// </summary>
		private void SetConfirmSaveEnabled()
		{
			var confirmSaveEnabled = true;

			if (CreateLinkedJobOnSave)
			{
				confirmSaveEnabled &= SelectedChildJobIntervention != null && ChildJobQuantity != null;
				if (CompleteChildJob)
				{
					confirmSaveEnabled &= ChildJobCompanyRates.IsNullOrEmpty() || SelectedChildJobCompanyRate != null;
				}
			}

			confirmSaveEnabled = confirmSaveEnabled && !(ChildJobsToComplete?.Any(j => j.Complete && (j.Quantity == null || (!ChildJobCompanyRates.IsNullOrEmpty() && j.SelectedCompanyRate == null))) ?? false);

			ConfirmSaveEnabled = confirmSaveEnabled;
		}

		/// <summary>
		/// When completion is blocked, the alert explains why. Raising the change notification
		/// makes a bound switch the user flipped snap back to the unchanged value.
		/// </summary>
		private void ToggleCompleteChildJob()
		{
			if (string.IsNullOrEmpty(CannotCompleteChildJobText))
            {
                CompleteChildJob = !CompleteChildJob;
            }
            else
            {
                _userDialogService.Alert(CannotCompleteChildJobText);
                RaisePropertyChanged(() => CompleteChildJob);
            }
        }

		/// <summary>
		/// Like the other command properties below, each read creates a new command instance.
		/// </summary>
		public ICommand SchedulingJobCommand => new MvxAsyncCommand(async () =>
		{
			_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(SchedulingJobCommand)}", nameof(EditJobViewModel));

			await ToggleScheduling();
		});
		
		public ICommand SelectScheduledFromCommand => new MvxAsyncCommand(SelectScheduledFrom);
		public ICommand SelectScheduledToCommand => new MvxAsyncCommand(SelectScheduledTo);
		public ICommand ChangeAssignmentToggleCommand => new MvxAsyncCommand(ToggleChangeAssignment);

		public ICommand MadeSafeToggleCommand => new MvxCommand(() => MadeSafe = !MadeSafe);

		public ICommand CreateLinkedJobToggleCommand => new MvxAsyncCommand(ToggleCreateLinkedJob);

		public ICommand ChildJobInterventionSelectedCommand => new MvxAsyncCommand<InterventionAndActivity>(async intervention => await ChildJobInterventionSelected(intervention));

		public ICommand CompleteChildJobCommand => new MvxCommand(ToggleCompleteChildJob);

		public ICommand OpenChildJobCommand => new MvxCommand(() => OpenChildJob = !OpenChildJob);

		public ICommand ChildJobCompanyRateSelectedCommand => new MvxAsyncCommand<CompanyRate>(async companyRate => await ChildJobCompanyRateSelected(companyRate));

		/// <summary>
		/// Leaving the confirmation step hides the validation display, though InvalidField and
		/// InvalidMessage are left in place.
		/// </summary>
		public bool ConfirmingSave
		{
			get => _confirmingSave;
			set
			{
				SetProperty(ref _confirmingSave, value);

				// Hide invalid if no longer confirming save
				if (!value)
				{
					InvalidDisplayed = false;
				}
			}
		}

		/// <summary>
		/// Raising ShowScheduledDates here makes its bindings re-read it whenever the mode is set.
		/// </summary>
		public SaveMode ConfirmMode
        {
            get => _confirmMode;
            set
            {
                SetProperty(ref _confirmMode, value);
                RaisePropertyChanged(() => ShowScheduledDates);
            }
        }

		public bool ConfirmSaveEnabled
		{
			get => _confirmSaveEnabled;
			set => SetProperty(ref _confirmSaveEnabled, value);
		}

		public string ConfirmActivityDescription
		{
			get => _confirmActivityDescription;
			set => SetProperty(ref _confirmActivityDescription, value);
		}

		public bool ConfirmResponseTimeDescriptionDisplayed
		{
			get => _confirmResponseTimeDescriptionDisplayed;
			set => SetProperty(ref _confirmResponseTimeDescriptionDisplayed, value);
		}

		public bool ConfirmResponseTimeDisplayed
		{
			get => _confirmResponseTimeDisplayed;
			set => SetProperty(ref _confirmResponseTimeDisplayed, value);
		}

        /// <summary>
        /// True only when a job is loaded and its _id is 0; a null Job gives false.
        /// </summary>
        public bool MustChangeAssignedUser => Job?._id == 0;

		public string CurrentlyAssigned
		{
			get => _currentlyAssigned;
			set => SetProperty(ref _currentlyAssigned, value);
		}

        public bool AssignUserAllowed
        {
            get => _assignUserAllowed;
            set => SetProperty(ref _assignUserAllowed, value);
        }

		#endregion
	}
}
