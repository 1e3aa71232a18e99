/*
 * Builds the filter used to look up open jobs similar to the job being edited, from view-model
 * state such as Job, SelectedActivityCategory, SimilarJobsRange, SelectedAsset, LinkedAssets,
 * SelectedCarriageway and BothDirections. It first sets fixed criteria, then narrows them with
 * three awaited permission checks. Last, it sets chainage ranges from the selected asset's linked
 * job asset for the chosen carriageway, and for the opposite one when BothDirections is set. If no
 * linked job asset is found, it logs a critical entry and leaves that range inverted.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        async Task<JobAndCapitalWorkFilter> GetSimilarJobsFilter()
        {
            // Only open jobs without a parent id, other than this job, within SimilarJobsRange;
            // with no category selected the category id is 0.
            JobAndCapitalWorkFilter filter = new JobAndCapitalWorkFilter
            {
                ShowAllJobTypes = true,
                JobCompletedStatuses = new List<JobCompleteStatus>
                {
                    JobCompleteStatus.Open
                },
                ActivityCategoryId = SelectedActivityCategory?._id ?? 0,
                ChainageRadius = SimilarJobsRange,
                NotJobId = Job._id,
                HasParentId = false
            };

            var viewOtherCompaniesJobs = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - View Jobs Assigned To Other Companies", true);
            var interCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, JobLocationKey, "Device - View Jobs Assigned To Other Companies", true);
            var viewOtherUsersJobs = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - View Jobs Assigned To Others", true);
            // Only branches marked Allowed become company and contract pairs; the others are
            // dropped.
            filter.JobCompanyIdContractIds = interCompanyPermissions.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
            // Without the other-companies permission, the search is limited to the user's own
            // company; with it, the field is left null.
            filter.JobAssignedToMyCompanyOnly = !viewOtherCompaniesJobs ? true : (bool?)null;
            // With the other-users permission, the filter keeps the value it already holds, which
            // the initializer never sets; without it, only jobs assigned to the current user
            // match.
            filter.JobAssignedToUserId = viewOtherUsersJobs ? filter.JobAssignedToUserId : App.UserID;

            // The chainage ranges are set only when the selected asset has a RoadID; otherwise
            // only the asset id is copied, which is null when no asset is selected.
            if (this.SelectedAsset?.RoadID != null)
            {
                filter.AssetId = this.SelectedAsset.AssetID;

                // Find returns the first linked asset whose job asset has the same AssetID, or
                // null when none matches.
                var assetJob = this.LinkedAssets.Find(la => la.JobAsset?.AssetID == this.SelectedAsset.AssetID);

                if (this.SelectedCarriageway == Carriageway.Forward)
                {
                    filter.ForwardChainageRange ??= new ChainageRange();

                    if (assetJob?.JobAsset != null)
                    {
                        // Min and Max of the two ends give the range, so a job asset from 250 to
                        // 100 gives 100 to 250.
                        filter.ForwardChainageRange.MinChainage = Min(assetJob.JobAsset.ChainageFrom, assetJob.JobAsset.ChainageTo);
                        filter.ForwardChainageRange.MaxChainage = Max(assetJob.JobAsset.ChainageFrom, assetJob.JobAsset.ChainageTo);

                        if (BothDirections)
                        {
                            filter.ReverseChainageRange ??= new ChainageRange();

                            // The opposite-direction job asset sets the reverse range, so both
                            // carriageways are searched.
                            filter.ReverseChainageRange.MinChainage = Min(assetJob.OtherDirectionJobAsset.ChainageFrom, assetJob.OtherDirectionJobAsset.ChainageTo);
                            filter.ReverseChainageRange.MaxChainage = Max(assetJob.OtherDirectionJobAsset.ChainageFrom, assetJob.OtherDirectionJobAsset.ChainageTo);
                        }
                    }
                    else
                    {
                        var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                        // The missing link is logged with the sync service's last used host before
                        // the range falls back.
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "GetSimilarJobsFilter", $"Failed to find a JobAsset for the main asset of Forward Job: {Job._id}", syncService.LastUsedHost, false, credentials: null);
                        // Min above max leaves an inverted range that no chainage value can lie
                        // inside.
                        filter.ForwardChainageRange.MinChainage = int.MaxValue;
                        filter.ForwardChainageRange.MaxChainage = int.MinValue;
                    }
                }
                else if (this.SelectedCarriageway == Carriageway.Reverse)
                {
                    filter.ReverseChainageRange ??= new ChainageRange();

                    if (assetJob?.JobAsset != null)
                    {
                        // The same as the forward case, with the roles of the two ranges swapped.
                        filter.ReverseChainageRange.MinChainage = Min(assetJob.JobAsset.ChainageFrom, assetJob.JobAsset.ChainageTo);
                        filter.ReverseChainageRange.MaxChainage = Max(assetJob.JobAsset.ChainageFrom, assetJob.JobAsset.ChainageTo);

                        if (BothDirections)
                        {
                            filter.ForwardChainageRange ??= new ChainageRange();

                            filter.ForwardChainageRange.MinChainage = Min(assetJob.OtherDirectionJobAsset.ChainageFrom, assetJob.OtherDirectionJobAsset.ChainageTo);
                            filter.ForwardChainageRange.MaxChainage = Max(assetJob.OtherDirectionJobAsset.ChainageFrom, assetJob.OtherDirectionJobAsset.ChainageTo);
                        }
                    }
                    else
                    {
                        var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "GetSimilarJobsFilter", $"Failed to find a JobAsset for the main asset of Reverse Job: {Job._id}", syncService.LastUsedHost, false, credentials: null);
                        filter.ReverseChainageRange.MinChainage = int.MaxValue;
                        filter.ReverseChainageRange.MaxChainage = int.MinValue;
                    }
                }
            }
            else
            {
                filter.AssetId = this.SelectedAsset?.AssetID;
            }

            // A carriageway that is neither Forward nor Reverse leaves both ranges unset.
            return filter;
        }
    }
}
