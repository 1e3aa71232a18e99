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
                                    this._handleJobEditResultOnAppeared = () => this.AddJob(new List<int> { result.AssetTypeID.Value }, true, refreshJobId: result?.JobUniqueID);

                                    //In iOS this is throwing itself out at present! So leave like this but with helper fn.
                                }
                                else
                                {
                                    // Declining the prompt returns null without a saved-job alert.
                                    if (await this._userDialogService.ConfirmAsync("Your job has been saved, would you like to create another job?", "Another Job?", "Create Another", "No Thanks"))
                                    {
                                        //for JobAdded for inspectionlocation   set the options so that the road criteria is remembered
                                        var addJobResult = await this.AddJob(new List<int> { result.AssetTypeID.Value }, true, refreshJobId: result?.JobUniqueID);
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
        private async Task AddPointsToDisplay(Inspection inspection, bool addInspectionJobs, AssetType assetType, bool addInspectionLocations, bool addNonInspectionJobs, List<BasicMapItemViewModel> inspectionLocations, List<int> preferredPointTypeIds, List<NormeTix.Data.DataServices.JobList.JobTypeSubFilter> jobTypeFilters)
        {
            // Both stay null in this method, so the highlight block below runs only when a view
            // model is already highlighted.
            int? selectedId = null;
            int? selectedJobId = null;

            List<JobListItemViewModel> anyJobsForInspection = null;
            List<AssetLocationWithWkb> anyAssetLocationsForInspection = null;
            List<RoadCarriageway> anyRoadLinks = null;
            if (addInspectionJobs)
            {
                //Select all headers where job id is null
                anyJobsForInspection = await this._jobDataService.GetJobListForInspection(inspection?._id,
                    assetType?._id);


                // Assumes the data service returns an empty list rather than null; null would
                // throw here.
                if (anyJobsForInspection.Any())
                {
                    //if we have something to show, insert those points
                    //With the grand refactoring of "Jobs", some of the points we need to find are Jobs with `InspectionId = inspection._id`.

                    if (!this.UseCluster)
                    {
                        // Clustered mode stores one marker per location instead of one per job.
                        await this._modelDataService.InsertMany(anyJobsForInspection.Select(ap => Mapper.Map<JobListItemViewModel, JobMarker>(ap)));
                    }
                    else
                    {
                        //Transform to a single marker id/location as required.
                        await this._modelDataService.InsertMany(InspectionGpsClusterHelpers.TransformResultsForClusteringSingleLoc(anyJobsForInspection));
                    }

                    //Need to remove from the list
                    inspectionLocations.RemoveAll(m => this.SavedJobIds.Contains(m._id));

                }
                else if (!addInspectionLocations)
                {
                    //Don't persist new jobs if inspection locations added instead
                    //Alert confirming new job created
                    //if was already in sql/collection, we don't need...
                    await this.AddNewPointFlag(inspectionLocations);
                }

            }



            //Add previous locations
            if (addInspectionLocations)
            {
                anyAssetLocationsForInspection = await this._assetLocationService.GetAssetLocationsInInspection(inspection?._id);

                // Assumes the service returns an empty list rather than null.
                if (anyAssetLocationsForInspection.Any())
                {
                    if (!this.UseCluster)
                    {
                        await this._modelDataService.InsertMany(anyAssetLocationsForInspection.Select(ap => Mapper.Map<AssetLocation, InspectionLocationMarker>(ap)));
                    }
                    else
                    {
                        //Transform to a single marker id/location as required.
                        await this._modelDataService.InsertMany(InspectionGpsClusterHelpers.TransformResultsForClusteringSingleLoc(anyAssetLocationsForInspection));
                    }

                    // Fitting the map scale is only requested when asset locations were actually
                    // added.
                    if (this.TriggerScaleFittingActions != null)
                    {
                        this.TriggerScaleFittingActions(this, true);
                    }
                }
            }

            //Finally add contracts
            if (this.ContractsForArea != null)
            {
                // Only roads with at least one job in the cluster are looked up, but every
                // contract section is mapped below.
                var anyRoadsWithSectionInCluster = this.ContractsForArea.Where(spc => spc.JobsInCluser > 0)
                    .Select(spc => spc.RoadCarriagewayId).ToList();

                if (anyRoadsWithSectionInCluster?.Count > 0)
                {
                    anyRoadLinks = this._modelDataService.Get<RoadCarriageway>()
                        .Where(r => anyRoadsWithSectionInCluster.Contains(r._id)).ToList();
                }
                else
                {
                    anyRoadLinks = new List<RoadCarriageway>();
                }


                // Single throws if a section's road is not among the loaded links, such as a road
                // whose section has no jobs in the cluster, or if a road id appears twice in the
                // store. This call is not awaited.
                this._modelDataService.InsertMany(
                    this.ContractsForArea.Select(pcs => Mapper.Map<RoadCarriageway, ContractSection>(anyRoadLinks.Single(r => r._id == pcs.RoadCarriagewayId),
                        opts => opts.Items[Constant.ViewModelMapper.ContractSectionProperties] = pcs)));


            }

            //new Vehicle Section geoms
            if (this.DeliverablesForArea != null)
            {
                // Not awaited, so deliverable sections may still be inserting when unused spans
                // are inactivated.
                this._modelDataService.InsertMany(Mapper.Map<IEnumerable<DeliverableSectionSpatial>, IEnumerable<DeliverableSection>>(this.DeliverablesForArea));
            }


            // Spans and markers not refreshed by the inserts above are inactivated after all
            // inserts have started.
            await this.InactivateUnusedSpans();

            await this.InactivateUnusedMarkers();



            // When non-inspection jobs are requested this method does not add them; the caller is
            // expected to load them.
            if (!addNonInspectionJobs)
            {
                await this.AddAssetsAndJobs(showResync: true, orderByDate: this.OrderByDate);
            }

            //If the reload is needed, it should be called separately now Jan 2022 use {showResync: true} otherwise

            //Slightly more tricky because the whole idea of "goto" to record point contexts was to persist the new record point.
            if ((selectedId != null || selectedJobId != null || null != this._currentHighlightedViewModel) &&
                selectedJobId != this._currentHighlightedViewModel?._id)
            {
                // The previous highlight is shown as a normal marker again before a new one is
                // chosen.
                if (this._currentHighlightedPoint != null)
                {
                    await this._modelDataService.MarkerToDisplay(this._currentHighlightedPoint);
                }

                if (selectedId != null)
                {
                    // Excludes job-type items so an id shared by a job and a location only matches
                    // the location.
                    this._currentHighlightedPoint = _modelDataService.Where<BasicMapItemViewModel>(m =>
                        m._id == selectedId
                        && m.MapItemType != AnnotatedMapItemType.Jobs
                    ).SingleOrDefault();
                }
                else if (selectedJobId != null)
                {
                    this._currentHighlightedPoint = _modelDataService.Where<BasicMapItemViewModel>(m =>
                        m._id == selectedJobId
                        && m.MapItemType != AnnotatedMapItemType.Job
                    ).SingleOrDefault();
                }

                if (this._currentHighlightedPoint != null)
                {
                    // Current maps the item type to its highlighted variant; the item is also
                    // undeleted so the highlight is always visible.
                    this._currentHighlightedPoint.MapItemType =
                        AnnotatedMapItemType.Current(this._currentHighlightedPoint.MapItemType);

                    this._currentHighlightedPoint.DeletedInThisSession = false;
                    this._currentHighlightedPoint.Deleted = false;
                    if (this._currentHighlightedPoint != null)
                    {
                        await this._modelDataService.MarkerToDisplay(this._currentHighlightedPoint);
                    }
                }
            }
        }

}
}
