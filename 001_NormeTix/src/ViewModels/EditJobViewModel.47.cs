using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using NormeTix.Models;
using MvvmCross.Commands;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using Acr.UserDialogs;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task ReloadPointsAndMapAfterChainageChange(
            MapMarkerType markerType,
            int? oldValue,
            int? newValue,
            bool createAutomaticJobAssets = false,
            bool resetBoundsForLinearJob = false)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ReloadPointsAndMapAfterChainageChange", _viewName);
            // Without both an asset and a carriageway there is no chainage to resolve, so nothing
            // is updated.
            if (SelectedAsset == null || SelectedCarriageway == null)
                return;

            // Only a LineEnd marker moves the end point. Every other marker type updates the start
            // point.
            if (markerType == MapMarkerType.LineEnd)
            {
                await UpdateEndPointAndDistancePast(notifyChange: true);
            }
            else
            {
                await UpdateStartPointAndDistancePast(notifyChange: true);
            }

            // Classification, response and due date depend on the new points, so they are set
            // after the points are updated.
            if (!_dontDetermineClassification)
                await SetClassificationResponseAndDueDate();

            Validate();
            SetJobDeviceGpsToCurrentLocation();

            // Linked assets are rebuilt only when the caller asks for it, the setting allows it,
            // and the chainage moved from an earlier non-null value. A first-time value or an
            // unchanged one leaves them alone.
            if (SelectedAsset?.AssetID != null && _alterLinkedAssetsOnAssetChange && oldValue != newValue && createAutomaticJobAssets && oldValue != null)
                await CreateAutomaticJobAssets(SelectedAsset.AssetID);

            // The map is redrawn last so it shows the updated points and any newly created linked
            // assets.
            await LoadAssetLocationsOntoMap();
            await LoadJobLinesOnMap(resetBoundsForLinearJob);
        }

        private async Task<List<ITableUploadable>> GetJobViewResult(SystemUser currentUser)
        {
            var itemsToBeUploaded = new List<ITableUploadable>();

            _viewResult.CurrentUser = await _localDatabaseService.GetLocalUserAsync(_currentLimitedSystemUser.UserID);

            var job = _viewResult.Job;
            // The chained assignment also stores the flag in _dontDetermineClassification, so
            // later chainage reloads in this view skip classification too.
            var skipClassificationResponse = _dontDetermineClassification = _viewResult.SkipClassificationResponse;

            List<Item> insertItems; List<Job> additionalJobs = new List<Job>();

            // Multi-record edits skip the job type and device check. A device ID of 0 counts as
            // unset.
            if ((job.JobTypeID == null || job.JobDeviceID == null || job.JobDeviceID == 0) && !_viewResult.MultiRecord)
            {
                ShowError("DT or DI is not specified.");
                // A validation failure returns null, which looks the same to the caller as the
                // skipped-classification case.
                return null;
            }
            // UpdateSAPRecords jobs keep their existing job type and do not cascade to additional
            // responses.
            if (!_viewResult.MultiRecord && job.LocalSurveySubTypeID != LocalSurveySubType.UpdateSAPRecords)
            {
                job.JobType = await _localDatabaseService.GetJobTypeByIdAsync(job.JobTypeID.GetValueOrDefault());
                if (job.JobType == null)
                {
                    ShowError("Selected job type does not exist in the local database. Please contact IT.");
                    return null;
                }
                // For scheme jobs, each additional response job that still exists locally is
                // updated with this job's type and then collected.
                if (job.IsScheme == true)
                {
                    var additionalResponses = await _localDatabaseService.GetAdditionalResponsesForJob(_originalJobGuid);
                    foreach (var additionalResponse in additionalResponses)
                    {
                        var additionalJob = await _localDatabaseService.FindJobByIdAsync(additionalResponse.AdditionalResponseJob);
                        if (additionalJob != null)
                        {
                            await UpdateJobOnUploadSideCartCommand(_originalJobGuid, additionalJob, job.JobTypeID);
                            additionalJobs.Add(additionalJob);
                        }
                    }
                }
            }

            await UpdateJobJobDeviceOnUploadSideCartCommand(job, _originalJobGuid);

            if (_viewResult.UpdatedChildren?.Any() == true)
            {
                insertItems = await _localDatabaseService.FindExistingItemsForJob(_originalJobGuid);
                await UpdateItemAttributesInDatabase(insertItems);
                await _localDatabaseService.MarkJobAndParentsAsWebDirty(_originalJobGuid);
                _crashReportingService.Log("Updated items in database");
                // Each updated group is marked dirty using the JobID and GUIID of its first item.
                foreach (var items in _viewResult.UpdatedChildren)
                    await _localDatabaseService.MarkItemAndParentsAsWebDirty(items.FirstOrDefault().JobID, items.FirstOrDefault().GUIID);
            }

            if (currentUser.FulfilmentNotRequired == false && itemsToBeUploaded.Count == 0)
            {
                // Added children replace the job itself: their items are uploaded and the job is
                // flagged as needing children.
                if (_viewResult.AddedChildren?.Count > 0)
                {
                    foreach (var addedChild in _viewResult.AddedChildren)
                    {
                        // JobItems become itemsToBeUploaded at this point
                        var childItems = await _localDatabaseService.FindExistingItemsForJob(addedChild.JobID);
                        itemsToBeUploaded.AddRange(childItems);
                    }

                    await _localDatabaseService.UpdateDetailsOrChildrenRequiredForJob(itemsToBeUploaded[0].JobID, true);
                }
                else
                {
                    _crashReportingService.Log("Adding job to itemsToBeUploaded");
                    // With no added children the job uploads alone and the flag is cleared.
                    itemsToBeUploaded.Add(job);

                    await _localDatabaseService.UpdateDetailsOrChildrenRequiredForJob(job.JobID, false);
                }
            }

            // When classification is skipped, every collected record is saved as not uploadable
            // and null is returned, so the caller receives nothing to upload.
            if (itemsToBeUploaded.Any() && skipClassificationResponse)
            {
                foreach (var item in itemsToBeUploaded)
                {
                    item.Uploadable = false;
                    if (item is Job)
                        await _localDatabaseService.UpdateJobOnUploadSideCartCommand(item as Job);
                    else
                        await _localDatabaseService.UpdateItemOnUploadSideCartCommand(item as Item);
                }
                return null;
            }

            return itemsToBeUploaded;
        }
    }
}
