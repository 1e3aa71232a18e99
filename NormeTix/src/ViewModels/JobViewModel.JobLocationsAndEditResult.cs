/*
 * Attaches map locations to job list items and handles what happens after an add or edit job
 * screen closes. AddJobLocationToList finds the list item for a JobLocation, builds its geometry
 * through the job location service and keeps it only if it lies within the given bounds.
 * HandleAddEditJobResult refreshes the jobs and may do several things in turn: open a follow-up
 * job, start a sync, prompt for surveillance inspections, and offer to create another job. Both
 * methods share the class's services, and the second also sets _jobsChangedViaEdit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using static NormeTix.Constants;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic;
using NormeTix.ViewLogic.Enumerations;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel :
        MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        /// <summary>
        /// Adds at most one map location to the matching list item. Locations with no matching item
        /// or no WKB data are ignored. Exceptions are logged, not rethrown, so the caller never
        /// sees a failure from here.
        /// </summary>
        async Task AddJobLocationToList(List<JobListItemViewModel> jobViewModelList,
            JobLocation jobLocation,
            List<NormeTix.Models.Point> allPoints, Polygon locationBounds)
        {
            try
            {
                JobListItemViewModel job = null;

                if (jobLocation.JobID != null)
                {
                    // JobID takes priority. CapitalWorkID is only tried when JobID is null, and
                    // both lookups match only items of type Job.
                    job = jobViewModelList.Find(o =>
                        o.ID == jobLocation.JobID.GetValueOrDefault() &&
                        o.ItemType == ListItemType.Job);
                }
                else if (jobLocation.CapitalWorkID != null)
                {
                    job = jobViewModelList.Find(o =>
                        o.ID == jobLocation.CapitalWorkID.GetValueOrDefault() &&
                        o.ItemType == ListItemType.Job);
                }

                if (job != null && jobLocation.LocationWkb != null)
                {
                    // The list is created on first use, so later locations for the same item are
                    // appended to it.
                    if (job.Locations == null)
                    {
                        job.Locations = new List<LocalModels.MapLocation>();
                    }

                    var wkbReader = new WKBReader();
                    var geometry = await _jobLocationService.GetGeometry(jobLocation, allPoints);

                    var showMarkerOnMap = true;
                    var markerColour = Colour.Black;
                    // The activity marker colour wins over the job type colour, and with neither
                    // the marker stays black. The leading '#' is stripped first, so "#FF0000" is
                    // passed as "FF0000".
                    var hexColour = job.ActivityMarkerBackColour ?? job.JobType?.Colour;
                    if (hexColour != null)
                        markerColour = ColorConverters.FromHex(hexColour.Trim('#'));

                    // Geometry that does not intersect locationBounds is dropped. Each kept
                    // location gets a fresh GUID, so adding the same JobLocation twice gives two
                    // entries.
                    if (locationBounds.Intersects(geometry))
                        job.Locations.Add(new LocalModels.MapLocation
                        {
                            Geometry = geometry,
                            ShowMarkerOnMap = showMarkerOnMap,
                            Colour = markerColour,
                            UniqueID = Guid.NewGuid().ToString()
                        });
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "InspectionViewModel", "Exception in AddJobLocationToList", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Returns the result of a further create flow when one runs, otherwise null.
        /// </summary>
        async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result, EditJobTabViewModelArguments arguments)
        {
            // A null or unchanged result exits before _jobsChangedViaEdit is touched.
            if (result?.Changed != true)
            {
                return null;
            }

            // The flag is set before the linked-job branch, so it is recorded even when that
            // branch returns early.
            _jobsChangedViaEdit = true;

            if (WaitUntilTopmost != null)
            {
                // When the hook is set, this waits for this view to be topmost again before
                // opening more screens or dialogs.
                await WaitUntilTopmost();
            }

            if (result?.CreateLinkedJob ?? false)
            {
                // The new job is linked to the saved one and uses its asset type. Its result is
                // returned at once, which skips the refresh, sync and prompts below.
                var newJobResult = await CreateNewJobForAssetType(
                    new List<int> {result.AssetTypeID.GetValueOrDefault()}, true, result?.JobID, result?.JobUniqueID,
                    result?.JobUniqueID, true, result?.MadeSafe ?? false);

                return newJobResult;
            }

            await RefreshJobs(result);

            // The edit screen can ask for another job to be opened. If that edit changes
            // something, this method recurses with the new arguments and returns the recursive
            // result, skipping the remaining steps.
            if (result.OpenJobUniqueID != null)
            {
                var newArgs = new EditJobTabViewModelArguments
                {
                    JobUniqueID = result.OpenJobUniqueID,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };

                var editJobResult =
                    await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(
                        newArgs);

                if (editJobResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(editJobResult, newArgs);
                }
            }

            // Sync is started without being awaited, and SyncStarting is set just before it.
            if (SyncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true, null, true);
            }

            // The setting is stored as an int with a default of 0 and cast to the enum.
            DatabaseValue.SurveillanceOption? surveillanceOption =
                (DatabaseValue.SurveillanceOption?) await _dbSettingsService.GetIntValue(
                    "Prompt Surveillance On Job Save", 0);

            // Because && binds tighter than ||, this is false only when LinkedJobID is null but
            // the arguments carry a JobIDLinkedJob.
            if (surveillanceOption == DatabaseValue.SurveillanceOption.AfterJob &&
                (LinkedJobID == null && arguments?.JobIDLinkedJob == null || LinkedJobID != null))
            {
                Job job = null;

                if (result?.JobID != null)
                {
                    job = await _jobRepository.FindByUniqueIdOrId<Job>(result.JobUniqueID, result.JobID.Value);
                }

                if (job != null)
                {
                    var createdSurveillanceJob =
                        await _surveillanceInspectionService.PromptToAddSurveillanceToJob(job.ContractID, job.AssetID,
                            surveillanceOption, false,
                            inspectionArguments =>
                            {
                                inspectionArguments.JobID = job._id;
                                inspectionArguments.JobUniqueID = job.UniqueID;
                                inspectionArguments.PreCreatedSurveillance = false;
                            },
                            inspectionArguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments,
                                EditInspectionTabViewModelResult>(inspectionArguments),
                            arguments.AssetTypeIDs);

                    // Prompting repeats while each inspection reports a change, with true passed
                    // from the second prompt on. After each change a sync runs when enabled. The
                    // loop ends at the first null or unchanged result.
                    while (createdSurveillanceJob != null && createdSurveillanceJob.Changed)
                    {
                        if (SyncWhenDataUpdated)
                        {
                            _fullSyncService.Sync(true, true, null, true);
                        }

                        createdSurveillanceJob = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(job.ContractID, job.AssetID,
                            surveillanceOption, true,
                            inspectionArguments =>
                            {
                                inspectionArguments.JobID = job._id;
                                inspectionArguments.JobUniqueID = job.UniqueID;
                                inspectionArguments.PreCreatedSurveillance = false;
                            },
                            inspectionArguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments,
                                EditInspectionTabViewModelResult>(inspectionArguments),
                            arguments.AssetTypeIDs);
                    }
                }
            }

            // On Android only, the view waits again for topmost before the dialogs below.
            if (_appInfoService.Platform == Platform.Android && WaitUntilTopmost != null)
            {
                await WaitUntilTopmost();
            }

            var promptCreateNextJobEnabled =
                await _dbSettingsService.GetBooleanValue("Enable Create Next Job", true);

            // The offer is made only for a new job (arguments carry no JobID) when the setting
            // allows it, using the same linked-job condition as above. In every other case a plain
            // saved alert is shown.
            if (arguments?.JobID == null && promptCreateNextJobEnabled &&
                (LinkedJobID == null && arguments?.JobIDLinkedJob == null || LinkedJobID != null))
            {
                var createAnotherJob =
                    await _userDialogService.ConfirmAsync(
                        "Your job has been saved, would you like to create another job?", "Another Job?",
                        "Create Another", "No Thanks");

                if (createAnotherJob)
                {
                    // If this view already has a LinkedJobUniqueID, the next job links to it.
                    // Otherwise the just-saved job's UniqueID is passed in its place.
                    var createNextJobResult = await CreateNewJobForAssetType(
                        new List<int> {result.AssetTypeID.GetValueOrDefault()}, true,
                        null, LinkedJobUniqueID, LinkedJobUniqueID == null ? result?.JobUniqueID : null, false, false);

                    return createNextJobResult;
                }
            }
            else
            {
                await _userDialogService.AlertAsync("Your job has been successfully saved.", "Job Saved");
            }

            return null;
        }
    }
}
