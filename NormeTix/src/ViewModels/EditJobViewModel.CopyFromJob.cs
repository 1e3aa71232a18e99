/*
 * Fills the job being edited with values taken from an existing job found by its unique id, either
 * as a plain copy or as a linked job. Inspection ids are copied every time; contract, location,
 * classification, map drawing and due dates follow when location prefill applies. Jobs being made
 * safe can take their due date from the parent job, depending on a contract setting. The activity
 * card can be prefilled from the original job's intervention for copies that are not linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Linked jobs always prefill location, whatever the setting, and lock region and contract;
        /// the activity card is prefilled only for plain copies.
        /// </summary>
        public async Task LoadValuesByCopyingJobWithUniqueId(string uniqueId, bool linkingJob)
        {
            // A null id returns at once, with no log entry and no alert.
            if (uniqueId != null)
            {
                var originalJob = (await _jobRepository.WhereAsync(j => j.UniqueID == uniqueId)).FirstOrDefault();

                // When no job matches, the method logs, alerts and returns before changing any
                // field of Job.
                if (originalJob == null)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel),
                        $"Error copying job values from job {uniqueId}");
                    ShowAlert(EditJobViewModel.StandardErrorTitle,
                        "We were unable to copy the values from the previous job, please create your job manually.",
                        false);
                    return;
                }

                Job.InspectionID = originalJob.InspectionID;
                Job.InspectionUniqueID = originalJob.InspectionUniqueID;

                // A linked job keeps both the numeric and the unique id of its parent.
                if (linkingJob)
                {
                    Job.LinkedJobID = originalJob._id;
                    Job.LinkedJobUniqueID = originalJob.UniqueID;
                    RegionLocked = true;
                    ContractLocked = true;
                }

                // This is read before the branches because both the made-safe and the activity
                // steps need it; it may be null, which skips both.
                var intervention = await _interventionService.Repository.FindAsync(originalJob.InterventionID);

                await LoadContractCardFromContractId(originalJob.ContractID);

                // The `||` short-circuits, so the setting is read only when not linking.
                var prefillLocation = linkingJob || await _dbSettingService.GetBooleanValue("Pre Fill Job Location");

                if (prefillLocation)
                {
                    // The flag is raised only while the asset card loads and is lowered before
                    // SetJobGps applies the original job's coordinates.
                    _dontAdjustJobGps = true;

                    await LoadAssetCardFromValues(null, null, originalJob.AssetID.GetValueOrDefault(),
                        originalJob.ContractRoadID,
                        (DatabaseValue.Carriageway?) originalJob.Carriageway,
                        originalJob.PointID, originalJob.ChainageFrom, originalJob.EndPointID,
                        originalJob.ChainageTo,
                        originalJob.BothDirections.GetValueOrDefault());

                    _dontAdjustJobGps = false;

                    SetJobGps((double?) originalJob.GPSLat,
                        (double?) originalJob.GPSLong);

                    await SetClassificationResponseAndDueDate();
                    
                    // As a fallback, the first active classification whose road class equals the
                    // original job's road category and whose company matches AssetType is used; if
                    // none exists, RoadCategory becomes null.
                    if (DeterminedClassification == null)
                    {
                        var classification = (await _classificationService.Repository.WhereAsync(c =>
                            c.Status == (int)DatabaseValue.Status.Active && c.RoadClass == originalJob.RoadCategory &&
                            c.CompanyID == AssetType.CompanyID)).FirstOrDefault();
                        
                        DeterminedClassification = classification;

                        Job.RoadCategory = DeterminedClassification?.RoadClass;

                        await PopulatePriorities();
                    }

                    await SetResponseAndDueDate();

                    // Without an end chainage the job is treated as a point and gets a marker;
                    // otherwise lines are drawn.
                    await LoadAssetLocationsOntoMap(!ChainageTo.HasValue);

                    if (ChainageTo.HasValue)
                    {
                        await LoadJobLinesOnMap(true);
                    }
                    else
                    {
                        await AddJobMarkerToMap(JobGpsLat, JobGpsLong);
                    }

                    await CreateAutomaticJobAssets(originalJob.AssetID.GetValueOrDefault());

                    // Due-date handling for making safe runs only when the navigation parameter
                    // asks for it and a contract and an intervention are both present.
                    if (_parameter?.MakingSafe == true && SelectedContract != null && intervention != null)
                    {
                        NormeTix.Models.Response originalResponse = null;

                        if (originalJob.ResponseID.HasValue) originalResponse = await _responseRepository.FindAsync(originalJob.ResponseID.GetValueOrDefault());
                        var parentInterventionTypeId = intervention.JobTypeID;

                        if (originalResponse?.HazardResponseID.HasValue == true)
                        {
                            //This is making a permanent job safe so we will use the hazard response id to find the matching hazard jobtype and use that to find the number of days to add to the next job.
                            var jobType = await _jobTypeRepository.FindAsync(intervention.JobTypeID);

                            // This falls back to the intervention's own job type when the job type
                            // is missing or has no hazard job type.
                            parentInterventionTypeId = jobType?.HazardJobTypeID ?? parentInterventionTypeId;
                        }

                        // A MadeSafe value of false or null both count as not made safe, so the
                        // date is adjusted by the add-days setting.
                        if (originalJob.MadeSafe != true)
                        {
                            _madeSafeDueDate =
                                await AdjustDateByMadeSafeDueDateAddDaysSetting(originalJob.DueDate,
                                    parentInterventionTypeId.GetValueOrDefault());
                        }
                        else
                        {
                            _madeSafeDueDate = originalJob.DueDate;
                        }

                        // For example, a type id of 7 gives the name
                        // MadeSafeChildDueDateSameAsParent_7, looked up for the selected contract
                        // only.
                        var addDaysToChildSettingName =
                            $"MadeSafeChildDueDateSameAsParent_{parentInterventionTypeId}";

                        var defineNewDueDateSetting =
                            await _contractSettingRepository.FindAsync(cs =>
                                cs.Status == (int)DatabaseValue.Status.Active && cs.Name == addDaysToChildSettingName &&
                                cs.ContractID == SelectedContract._id);

                        // Only the exact lowercase string "true" counts; otherwise the due date
                        // set earlier stays, and _madeSafeDueDate is kept anyway.
                        if (defineNewDueDateSetting?.Value == "true")
                        {
                            Job.DueDate = _madeSafeDueDate;
                            _dueDateSetFromParentJob = true;
                        }
                    }
                }

                // These are raised even when location was not prefilled, so the point placeholders
                // still refresh.
                await RaisePropertyChanged(() => SelectedStartPointNameOrPlaceholder);
                await RaisePropertyChanged(() => SelectedEndPointNameOrPlaceholder);

                if (intervention != null && !linkingJob)
                {
                    var load = await _dbSettingService.GetBooleanValue("Pre Fill Job Activity");

                    if (load)
                    {
                        await LoadActivityCardFromValues(null, intervention.ActivityID, null, null,
                            false);
                    }
                }
            }
        }
    }
}
