/*
 * Runs the pre-save checks for an edited job in a fixed order and, only if every one passes, puts
 * the view model into its confirm-screen state. A failed validation, a workflow status that
 * forbids the chosen mode, or a declined prompt for quantity, comments, approval number or photos
 * each returns early, before ConfirmMode or ConfirmingSave are set. Along the way it loads the
 * contract's mandatory-photo override and the child-job company rates, then runs per-mode checks.
 * Last, it derives whether a child job is forced, sets the linked-job flags, raises
 * ShowingConfirmScreen and fills the confirm fields. _mustCreateChildJob is reset on each call and
 * built up across the method.
 */
#pragma warning disable IDE1006 // Naming Styles

using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        public async Task CheckRequirementsAndGoToConfirm(SaveMode saveMode)
        {
#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.
            // The save mode is part of the recorded action text, so each mode shows as its own
            // entry.
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(CheckRequirementsAndGoToConfirm)} - {saveMode}", nameof(EditJobViewModel));
#pragma warning restore RCS1046 // Asynchronous method name should end with 'Async'.

            // On failure only InvalidDisplayed and the Validated event with Valid false are set;
            // no prompt is shown and nothing later runs.
            if (!Validate())
            {
                InvalidDisplayed = true;
                Validated?.Invoke(this, new ValidationEventArgs { Valid = false });
                return;
            }

            if (saveMode == SaveMode.Complete && !WorkflowViewModel.CompletionAllowed)
            {
                await _userDialogService.AlertAsync($"You can't complete this job as the {_termService.GetTerminology(TerminologyKey.WorkflowStatus)?.ToLower()} of '{WorkflowViewModel.FromWorkflowItem?.Name}' does not allow it");
                return;
            }

            if (saveMode == SaveMode.NoAction && !WorkflowViewModel.NoActionAllowed)
            {
                await _userDialogService.AlertAsync($"You can't set this job to 'No Action Required' as the {_termService.GetTerminology(TerminologyKey.WorkflowStatus)?.ToLower()} of '{WorkflowViewModel.FromWorkflowItem?.Name}' does not allow it");
                return;
            }

            // The lambda builds the prompt text from the rounded value that the check proposes.
            InterventionQuantityValidity interventionQuantityValidity = CheckInterventionQuantity(SelectedIntervention, EstimatedQuantity, valueToChangeTo => $"Update the Quantity to {valueToChangeTo}?");
            if (!interventionQuantityValidity.Valid)
            {
                // When EnforceQuantityRules is 1, declining the change returns so the old quantity
                // can't be saved. For any other value, declining keeps the old quantity and the
                // checks go on.
                string oldValueText = SelectedIntervention?.EnforceQuantityRules == 1 ? "Go back" : "Continue without changing";

                // The old value of the quantity can't go through so we want them to enter a new one.
                // Unless the setting is to revert.
                if (await _userDialogService.ConfirmAsync(interventionQuantityValidity.Message, "Update Quantity?", $"Change quantity to {interventionQuantityValidity.ValueAfterRounding}", oldValueText))
                {
                    // Accepting replaces the quantity with the rounded value before the later
                    // checks and the confirm screen read it.
                    EstimatedQuantity = interventionQuantityValidity.ValueAfterRounding;
                } else if (SelectedIntervention.EnforceQuantityRules == 1)
                {
                    return;
                }
            }

            // Prompts only when comments are mandatory and both the new comment and the history
            // are empty. The first button returns to let the user add one, and the second
            // continues.
            if (SelectedIntervention.MandatoryComments && string.IsNullOrEmpty(Comments) && CommentHistory.IsNullOrEmpty())
            {
                if (await _userDialogService.ConfirmAsync("Do you want to proceed without entering a comment?", "Add comment?", "Go back and add comment", "Continue to save"))
                {
                    return;
                }
            }

            // Reads the contract's active RequiredPhotoCountMandatory setting. A missing setting
            // or a null value is treated as "false" in the next line.
            ContractSetting requiredPhotoCountMandatorySetting = await _contractSettingRepository.FindAsync(cs => cs.Status == (int)DatabaseValue.Status.Active && cs.Name == "RequiredPhotoCountMandatory" && cs.ContractID == SelectedContract._id);

            // Lowercasing makes "True" or "TRUE" count as true. Any other text gives false.
            bool madeSafeOverrideMandatoryPhotos = string.Equals(requiredPhotoCountMandatorySetting?.Value?.ToLower() ?? "false", "true");

            // Reset here so a value left over from an earlier call can't carry into this one.
            _mustCreateChildJob = false;
            List<CompanyRate> childJobCompanyRates = await GetCompanyRatesForCompletingChildJob();
            ChildJobCompanyRateTitle = _termService.GetTerminology(TerminologyKey.CompanyRate);
            // No rates clears the selection and the list. Exactly one rate is preselected. Several
            // rates are left unselected for the user to choose.
            if (childJobCompanyRates.IsNullOrEmpty())
            {
                SelectedChildJobCompanyRate = null;
                ChildJobCompanyRates.Clear();
            }
            else if (childJobCompanyRates.Count == 1)
            {
                SelectedChildJobCompanyRate = childJobCompanyRates[0];
                ChildJobCompanyRates = childJobCompanyRates;
            }
            else
            {
                SelectedChildJobCompanyRate = null;
                ChildJobCompanyRates = childJobCompanyRates;
            }
            await RaisePropertyChanged(() => ShowChildJobCompanyRate);
            await RaisePropertyChanged(() => ChildJobCompanyRateNames);

            // Cleared on every call, so only Complete mode refills it, through
            // PopulateChildJobsForCompletion.
            ChildJobsToComplete.Clear();

            switch (saveMode)
            {
                case SaveMode.Incomplete:
                case SaveMode.Approve:
                    // A new job is checked only for before photos and an existing job only for
                    // during photos. For example, a new job needing 2 before photos with 1 taken
                    // prompts with Required 2 and Actual 1.
                    if (_newJob && SelectedIntervention.MandatoryBeforePhotos > _photosBefore.Count)
                    {
                        if (!await ConfirmRequiredPhotosMissing(new List<ImageTypeAndCounts>
                    {
                        new ImageTypeAndCounts
                        {
                            ImageType = "before",
                            Required = SelectedIntervention.MandatoryBeforePhotos,
                            Actual = _photosBefore.Count
                        }
                    }, madeSafeOverrideMandatoryPhotos, "creating"))
                        {
                            return;
                        }
                    }
                    else if (!_newJob && SelectedIntervention.MandatoryDuringPhotos > _photosDuring.Count)
                    {
                        if (!await ConfirmRequiredPhotosMissing(new List<ImageTypeAndCounts>
                    {
                        new ImageTypeAndCounts
                        {
                            ImageType = "during",
                            Required = SelectedIntervention.MandatoryDuringPhotos,
                            Actual = _photosDuring.Count
                        }
                    }, false, "saving"))
                        {
                            return;
                        }
                    }

                    if (CanEditApprovalNumber && !string.IsNullOrWhiteSpace(ApprovalNumber))
                    {
                        // Recalculating from the approval number may leave DueDate or ResponseID
                        // null. The old values are kept so that a null result doesn't wipe them.
                        long? oldDueDate = Job.DueDate;
                        int? oldResponseID = Job.ResponseID;

                        await SetResponseAndDueDate();

                        if (!Job.DueDate.HasValue)
                        {
                            Job.DueDate = oldDueDate;
                        }

                        if (!Job.ResponseID.HasValue)
                        {
                            Job.ResponseID = oldResponseID;
                        }
                    }

                    CompleteChildJob = false;
                    break;
                // Only a newly entered approval number, where none was stored originally, is
                // affected.
                case SaveMode.NoAction:
                    if (_originalApprovedNumber == null && !string.IsNullOrWhiteSpace(ApprovalNumber))
                    {
                        // When the approval number can't be edited there is no prompt, but the
                        // number is still cleared.
                        if ((CanEditApprovalNumber
                             && !await _userDialogService.ConfirmAsync("You have entered an approval number. Saving the job as 'No Action Required' will clear the approval number and not approve the job, continue?", "No Action Required")))
                        {
                            return;
                        }

                        ApprovalNumber = null;
                    }
                    break;
                case SaveMode.Complete:
                    // All short photo types are gathered into one list so that a single prompt
                    // covers them, and no prompt is shown when none are short.
                    List<ImageTypeAndCounts> missingImageTypes = new List<ImageTypeAndCounts>();
                    if (SelectedIntervention.MandatoryBeforePhotos > _photosBefore.Count)
                    {
                        missingImageTypes.Add(new ImageTypeAndCounts
                        {
                            ImageType = "before",
                            Required = SelectedIntervention.MandatoryBeforePhotos,
                            Actual = _photosBefore.Count
                        });
                    }

                    if (SelectedIntervention.MandatoryDuringPhotos > _photosDuring.Count)
                    {
                        missingImageTypes.Add(new ImageTypeAndCounts
                        {
                            ImageType = "during",
                            Required = SelectedIntervention.MandatoryDuringPhotos,
                            Actual = _photosDuring.Count
                        });
                    }

                    if (SelectedIntervention.MandatoryAfterPhotos > _photosAfter.Count)
                    {
                        missingImageTypes.Add(new ImageTypeAndCounts
                        {
                            ImageType = "after",
                            Required = SelectedIntervention.MandatoryAfterPhotos,
                            Actual = _photosAfter.Count
                        });
                    }

                    if (!missingImageTypes.IsNullOrEmpty() && !await ConfirmRequiredPhotosMissing(missingImageTypes, madeSafeOverrideMandatoryPhotos, "completing"))
                    {
                        return;
                    }

                    // Bit 2 of CreateChildJob forces a child job on completion, and bit 1, tested
                    // further down, forces one on new jobs. For example, 3 sets both, 1 only the
                    // new-job rule, and null counts as 0 and sets neither.
                    _mustCreateChildJob = (SelectedIntervention.CreateChildJob.GetValueOrDefault() & 2) != 0;
                    CompleteChildJob = true;
                    await PopulateChildJobsForCompletion();

                    break;
            }

            await RaisePropertyChanged(() => AnyChildJobsToComplete);

            // Reached only after every check above has passed or been confirmed.
            ConfirmMode = saveMode;
            ConfirmingSave = true;

            _mustCreateChildJob = _mustCreateChildJob || (NewJob && (SelectedIntervention.CreateChildJob.GetValueOrDefault() & 1) != 0);
            // No child job is forced while any existing child job is still Open.
            _mustCreateChildJob = _mustCreateChildJob && !_childJobs.Any(j => j.Completed == (int)DatabaseValue.JobCompleteStatus.Open);
            // The user may toggle the linked job only when neither the child-job rule nor a
            // displayed made-safe that requires a child forces it.
            CreateLinkedJobEnabled = !_mustCreateChildJob && (!_madeSafe || !MadeSafeDisplayed || !_madeSafeRequiresChild);
            // Passes true when the user already chose a linked job or either rule forces one, so a
            // forced linked job can't be off.
            await SetCreateLinkedJob(CreateLinkedJob || (_madeSafe && MadeSafeDisplayed && _madeSafeRequiresChild) || _mustCreateChildJob);

            // Listeners are notified before the confirm fields are filled by the awaited call
            // below.
            ShowingConfirmScreen?.Invoke(this, new EventArgs());

            await PopulateConfirmFields();
        }
    }
}
