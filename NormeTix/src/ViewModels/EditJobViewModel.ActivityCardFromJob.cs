/*
 * Loads a saved job into the edit screen. It fills the activity card from the job's intervention
 * and road category, keeps the first-seen assignment, due date and intervention, and places the
 * job on the map. It then copies the job's dimensions and quantity, works out the remaining
 * quantity from timesheet items, and decides which of activity, category and intervention are
 * locked. The steps run in this order because later ones read state that earlier ones set, such as
 * SelectedIntervention, SelectedAsset and EstimatedQuantity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Extensions;
using NormeTix.Maps;
using NormeTix.Models;
using NormeTix.Models.Composite;
using AutoMapper;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Features;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.DownloadManager;
using Plugin.Media.Abstractions;
using Plugin.Permissions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task LoadActivityCardFromJob()
        {
            await LoadActivityCardFromValues(
                                    activityCategoryId: null,
                                    activityId: null,
                                    interventionId: Job.InterventionID,
                                    roadCategory: Job.RoadCategory,
                                    useInterventionUnit: false);

            await PopulateAllowedLinkedAssetTypeIds();

            // The ??= assignments keep only the first recorded values, so a second load does not
            // replace the originals with values edited since.
            _originalAssignedUserId ??= Job.AssignedUserID;
            _originalAssignedDate ??= Job.AssignedDate;
            _originalDueDate ??= Job.DueDate;

            _originalIntervention ??= SelectedIntervention;

            await RaisePropertyChanged(() => DueDateDescription);

            JobGpsLat = (double?)Job.GPSLat;
            JobGpsLong = (double?)Job.GPSLong;

            // When ChainageTo has a value, the job is drawn as lines. Otherwise a single marker is
            // placed at its coordinates, and the call is made even when they are null.
            if (ChainageTo.HasValue)
            {
                await LoadJobLinesOnMap(true);
            }
            else
            {
                await AddJobMarkerToMap(JobGpsLat, JobGpsLong, false);
            }

            // Navigation needs both coordinates. If either is missing, the target is cleared
            // rather than left pointing at an earlier job.
            if (JobGpsLat != null && JobGpsLong != null)
            {
                MapViewModel.NavigateToCoordinate = new MvxCoordinates { Latitude = (double)JobGpsLat, Longitude = (double)JobGpsLong };
            }
            else
            {
                MapViewModel.NavigateToCoordinate = null;
            }

            // ShouldCalculateQuantity is off only while the saved dimensions and quantity are
            // copied, and is turned back on once they are all set.
            ShouldCalculateQuantity = false;
            Length = Job.Length;
            Width = Job.Width;
            Depth = Job.Depth;
            EstimatedQuantity = Job.Quantity;
            ShouldCalculateQuantity = true;

            // The remaining quantity is shown only with an estimate, at least one timesheet type,
            // and permission to create timesheets.
            ShowingRemainingQuantity = EstimatedQuantity != null && !TimesheetTypes.IsNullOrEmpty() && CanCreateTimesheets;

            if (ShowingRemainingQuantity)
            {
                var filters = new TimesheetItemFilter
                {
                    SourceTableName = JobLocationKey,
                    SourceTableID = Job._id,
                    TimesheetTypeType = TimesheetTypeType.Quantity
                };

                // Sums the quantity-type timesheet items recorded against this job. For example,
                // an estimate of 10 with 4 completed gives a remaining quantity of 6.
                CompletedQuantity = await _timesheetItemService.GetQuantitySum(filters);

                CompletedQuantityDescription = string.Format("{0} completed", CompletedQuantity);

                RemainingQuantity = EstimatedQuantity - CompletedQuantity;
            }

            // Activity is locked if the user's company lacks the permission. It is also locked if
            // the asset's company differs from the app's and has not granted it. A null asset
            // counts as a different company and is checked with id 0.
            ActivityLocked = !await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Change Activity")
                             || (SelectedAsset?.AssetCompanyID != App.CompanyID
                                 && !await _permissionsService.IsUsersCompanyAllowedByCompany((SelectedAsset?.AssetCompanyID).GetValueOrDefault(), SelectedContract?._id, JobLocationKey, "Device - Change Activity", true));

            ActivityCategoryLocked = ActivityLocked;

            InterventionLocked = !await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Change Intervention")
                                 || (SelectedAsset?.AssetCompanyID != App.CompanyID
                                     && !await _permissionsService.IsUsersCompanyAllowedByCompany((SelectedAsset?.AssetCompanyID).GetValueOrDefault(), SelectedContract?._id, JobLocationKey, "Device - Change Intervention", true));

            // A locked intervention also locks category and activity.
            ActivityCategoryLocked = ActivityCategoryLocked || InterventionLocked;
            ActivityLocked = ActivityLocked || InterventionLocked;

            // An approved job becomes fully read-only for users who cannot approve, overriding the
            // permission results above.
            if (Job.ApprovedDate != null && !CanApproveJob)
            {
                ActivityCategoryLocked = true;
                ActivityLocked = true;
                InterventionLocked = true;
            }
        }
    }
}
