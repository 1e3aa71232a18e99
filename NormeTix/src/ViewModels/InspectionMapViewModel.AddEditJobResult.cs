using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {

        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result,
            EditJobTabViewModelArguments arguments)
        {

            var job = default(Models.Job);
            // The flag is captured and cleared before anything can throw, so it applies to this
            // result only; recursive calls below see false.
            var wasExistingJob = this._openedExistingJob;
            this._openedExistingJob = false;

            try
            {

                // A linked-job result first links the parent job, then opens the root add for the
                // same asset type and handles that result recursively with the original arguments.
                if (result?.CreateLinkedJob == true)
                {
                    await this.JobAdded(result, wasExistingJob);

                    //allow adding root 
                    var rootAdd = await this.AddLinkedJob(new List<int> { result.AssetTypeID.GetValueOrDefault() }, true, result?.JobID, result?.JobUniqueID, result?.JobUniqueID, result?.MadeSafe ?? false);
                    // Each nested add or edit is handled by recursion, so the chain ends only when
                    // the user declines, cancels or nothing changed.
                    return await this.HandleAddEditJobResult(rootAdd,arguments);
                }
                else 
                { 
                    if (result?.Changed ?? false)
                    {
                        //open right-hand fragment for further detail
                        var openUniqueId = result.OpenJobUniqueID;
                        if (openUniqueId != null)
                        {
                            //refresh and open will trigger a particular tab
                            var openArguments = new EditJobTabViewModelArguments()
                            {
                                JobUniqueID = openUniqueId,
                                ContractID = result.ContractID,
                                AllowSubRegisterToTriggerUpload = false,
                            };

                            //use a nav service call!
                            var tabResult = await this._navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(openArguments);

                            if (tabResult?.Changed == true)
                            {
                                // Edits made in the reopened tab are handled against the reopened
                                // job's arguments, not the caller's.
                                return await this.HandleAddEditJobResult(tabResult, openArguments);
                            }
                            else
                            {
                                openArguments = null;
                            }
                        }

                        // In a container the container reloads everything itself, so no job
                        // linking or prompt happens here.
                        if (this.IsContainer)
                        {
                            //push back to container
                            //update points, etc is likely not enough...
                            this.ReloadContainerContents?.Invoke(this, new EventArgs());
                            return null;
                        }
                        else
                        {
                            // The job is linked before the create-next check so the prompt only
                            // follows a saved, linked job.
                            job = await this.JobAdded(result, wasExistingJob);

                            // Defaults to true when the setting is absent.
                            var createNext = await this._dbSettingsService.GetBooleanValue("Enable Create Next Job", true);


                            //use enable create next
                            if (arguments.JobID == null && createNext)
                            {

                                //for JobAdded for inspectionlocation   set the options so that the road criteria is remembered
                                if (this._appInfoService.Platform == Platform.iOS)
                                {
                                    // On iOS the next add is deferred until the view appears again
                                    // instead of prompting now. AssetTypeID.Value throws if the
                                    // result has no asset type.
                                    this._handleJobEditResultOnAppeared = () => this.AddJob(new List<int> { result.AssetTypeID.Value }, true, copyFromJobUniqueId: result?.JobUniqueID);

                                    //In iOS this is throwing itself out at present! So leave like this but with helper fn.
                                }
                                else
                                {
                                    // Declining the prompt returns null without a saved-job alert.
                                    if (await this._userDialogService.ConfirmAsync("Your job has been saved, would you like to create another job?", "Another Job?", "Create Another", "No Thanks"))
                                    {
                                        //for JobAdded for inspectionlocation   set the options so that the road criteria is remembered
                                        var addJobResult = await this.AddJob(new List<int> { result.AssetTypeID.Value }, true, copyFromJobUniqueId: result?.JobUniqueID);
                                        return await this.HandleAddEditJobResult(addJobResult, arguments);
                                    }

                                    return null;
                                }


                            }
                            else
                            {
                                // Editing an existing job, or create-next being off, only confirms
                                // the save.
                                await this._userDialogService.AlertAsync("Your job has been successfully saved.", "Job Saved");
                            }
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure above, including in nested recursive handling, is shown to the user
                // and logged, and the method returns null.
                await this._userDialogService.AlertAsync("An error has occurred whilst linking your job to the inspection. Please confirm that the job values appear to have saved properly.", "NormeTix");

                var fullSync = Mvx.IoCProvider.Resolve<IFullSyncService>();

                //Plausibility check, what went wrong
                await this._logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionMapViewModel), $"{nameof(HandleAddEditJobResult)}, job {job?._id}/{job?.UniqueID}; InspectionForJobs {this.InspectionForJobs?._id} / {this.InspectionForJobs?.UniqueID}", exception, this._fullSyncService.LastUsedHost);


            }

            // Every non-recursive path ends with null, so callers get a result only from a handled
            // nested edit.
            return null;

        }

        private async Task<Models.Job> JobAdded(EditJobTabViewModelResult result, bool wasExistingJob)
        {
            //The activity may have been added to a random inspection. We MUST add it to the selected one 
            //(if this is a selected inspection)!!

            var job = result.JobID != null ? await this._jobRepository.FindAsync(result.JobID) : null;
            // Falls back to the unique id when the result carries no numeric JobID.
            if (job == null && result.JobUniqueID != null)
            {
                //job id not returned with edit result for Jobs within container...?
                job = (await this._jobRepository.WhereAsync(j => j.UniqueID == result.JobUniqueID)).FirstOrDefault();
            }

            if (job != null)
            {
                // Only a newly created job with no inspection link is patched, so an existing job
                // keeps whatever inspection it already belongs to.
                if (!wasExistingJob && job.InspectionID == null && this.InspectionForJobs != null)
                {
                    //don't update existing jobs, unless was null before, in case this was saved when disconnected (and so FK just couldn't be established then, and wasn't checked to be correct at checkin (parently because no connection)).
                    job.InspectionID = this.InspectionForJobs._id;
                    job.InspectionUniqueID = this.InspectionForJobs.UniqueID;
                    // The patch is logged at critical level because the job came back from the
                    // editor without the inspection link while an inspection was selected.
                    await this._jobRepository.UpdateAsync(job);

                    var fullSync = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    //Plausibility check, record that the job did not have FK of inspection id
                    await this._logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionMapViewModel), $"Job {job.UniqueID} was added to an inspection via inspection map, but came back with null InspectionID.  Patched with {this.InspectionForJobs?._id}, as inspection {this.InspectionForJobs?.UniqueID} is selected", fullSync.LastUsedHost);

                }

                // A job in the selected inspection gets a marker reload; any other job gets a full
                // reload. Both run without being awaited, so the event below can fire before the
                // map has refreshed.
                if (job.InspectionID == this.InspectionForJobs?._id)
                {

                    //there is the option that the edit result could return NominatedPoint > 0
                    //do a full refresh in this case. But normally we are adding jobs to an existing
                    //inspection, so can reload the markers instead.
                    TaskExtensions.DoNotAwait(this.LoadAssetsAndJobs(null, false, true, false));

                }
                else
                {
                    TaskExtensions.DoNotAwait(this.LoadAssetsAndJobs(null, false, false, true));
                }

                // Raised for every job that was found, whether or not it was patched above;
                // inspection ids are null when no inspection is selected.
                this.JobAddedToInspection?.Invoke(this, new JobAddedToInspectionEventArgs()
                {
                    JobId = job._id,
                    JobUniqueId = job.UniqueID,
                    InspectionId = this.InspectionForJobs?._id,
                    InspectionUniqueId = this.InspectionForJobs?.UniqueID,
                });
            }

            // Null when neither id matched a stored job; callers only use it for the error log.
            return job;
        }
    }
}
