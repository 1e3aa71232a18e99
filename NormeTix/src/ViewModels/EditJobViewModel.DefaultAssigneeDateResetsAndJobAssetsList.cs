/*
 * Holds three parts of the job editor: choosing the default assignee from the contract's job-type
 * setting, deciding whether a save should reset the assigned and due dates, and opening the asset
 * picker to link assets to the job. The assignee and date logic compare the edited Job with the
 * assigned user, the stored copy of the job and its log. The asset flow raises
 * ShowingJobAssetsList while the picker is open and passes any chosen assets to
 * LinkedAssetsSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using static NormeTix.DatabaseValue;
using Plugin.Media.Abstractions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Returns without changing the selection when no job type is displayed. SelectedContract
        /// must be set, because its _id is read in the query.
        /// </summary>
        private async Task SetSelectedUserUsingContractSetting()
        {
            if (DisplayedJobType == null)
                return;
            ContractJobType contractJobType = await _contractJobTypeRepository.FindAsync(cjt => cjt.ContractID == SelectedContract._id && cjt.JobTypeID == DisplayedJobType._id && cjt.Status == (int)DatabaseValue.Status.Active);
            if (contractJobType != null && contractJobType.DefaultAssignmentCompany != null)
            {
                // A negative value selects a mode from JobDefaultAssignment. A zero or positive
                // value is used directly as a company ID. A negative value that matches neither
                // mode leaves the selection unchanged.
                if (contractJobType.DefaultAssignmentCompany < 0)
                {
                    switch (contractJobType.DefaultAssignmentCompany)
                    {
                        case (int)JobDefaultAssignment.CurrentUser:
                            if (NewJob)
                                await SetSelectedUserToCurrentUser();
                            else
                            {
                                // For an existing job, the assigned ID may name a company or a
                                // system user. A company, or a user already in CompaniesAndUsers,
                                // is kept as assigned. Any other user is replaced by that user's
                                // company.
                                CompanyOrSystemUser companyOrUser = await _companyOrSystemUserService.GetCompanyOrUser(Job.AssignedUserID, Job.ContractID);
                                if (companyOrUser.Company != null)
                                    await SetSelectedUserFromJobAssignedUser();
                                else if (CompaniesAndUsers.Any(cu => cu.SystemUser?._id == companyOrUser.SystemUser._id))
                                    await SetSelectedUserFromJobAssignedUser();
                                else
                                    await SetSelectedUserByCompanyId(companyOrUser.SystemUser.CompanyID);
                            }
                            break;
                        case (int)JobDefaultAssignment.CurrentOrganisation:
                            if (NewJob)
                                await SetSelectedUserByCompanyId(App.CompanyID);
                            else
                            {
                                // If the assigned user is not found, the selection stays as it is.
                                SystemUser assignedUser = await _systemUserRepository.FindAsync(Job.AssignedUserID);
                                if (assignedUser != null)
                                    await SetSelectedUserByCompanyId(assignedUser.CompanyID);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    await SetSelectedUserByCompanyId(contractJobType.DefaultAssignmentCompany.Value);
                }
            }else
            {
                // A missing active setting, or one with no default company, falls back to the
                // current user.
                await SetSelectedUserToCurrentUser();
            }
        }

        /// <summary>
        /// Flags that tell the caller which of the job's dates to reset.
        /// </summary>
        public class ChangeDate
        {
            public bool Assigned { get; set; }
            public bool Due { get; set; }
        }

        private async Task<ChangeDate> ShouldJobChangeAssignedAndDueDates()
        {
            ChangeDate changeDate = new ChangeDate();
            // A nonzero _id means the job is already stored. The stored copy is then compared with
            // the edited Job.
            if (Job._id != 0)
            {
                // job is the stored version and Job is the edited one. Their assigned users are
                // the previous and current assignees.
                Job job = await _jobRepository.FindAsync(Job._id);
                SystemUser previousSystemUser = await _systemUserRepository.FindAsync(job.AssignedUserID);
                SystemUser currentSystemUser = await _systemUserRepository.FindAsync(Job.AssignedUserID);
                switch (_dueDateReassignmentMode)
                {
                    case DueDateReassignmentMode.OnFirstAssignment:
                        // The dates reset only when the assignee's company changes to a company
                        // that has never held the job. For example, a move from company 5 to
                        // company 7 keeps the dates if any logged assignee belongs to company 7.
                        if (job != null && previousSystemUser != null && currentSystemUser != null && currentSystemUser.CompanyID != previousSystemUser.CompanyID)
                        {
                            bool found = false;
                            foreach (int? assignedUserID in (await _jobLogRepository.WhereAsync(log => log.JobID == Job._id)).Select(log => log.AssignedUserID).Distinct())
                            {
                                SystemUser jobUser = await _systemUserRepository.FindAsync(assignedUserID);
                                if (jobUser != null && jobUser.CompanyID == currentSystemUser.CompanyID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                changeDate.Assigned = true;
                                changeDate.Due = true;
                            }
                        }
                        break;
                    case DueDateReassignmentMode.AssignedByAssetOwner:
                        // The dates reset only for an asset type owned by the app's company, and
                        // only when the assignee's company changes.
                        if (AssetType?.CompanyID == App.CompanyID && currentSystemUser != null && previousSystemUser != null && currentSystemUser.CompanyID != previousSystemUser.CompanyID)
                        {
                            changeDate.Assigned = true;
                            changeDate.Due = true;
                        }
                        break;
                    case DueDateReassignmentMode.Never:
                    default:
                        break;
                }
                // A changed intervention resets the due date in every mode.
                changeDate.Due |= job.InterventionID != Job.InterventionID;
            }
            else
            {
                // A new job always takes an assigned date.
                changeDate.Assigned = true;
                // A due date inherited from a parent job keeps its due date.
                changeDate.Due = !_dueDateSetFromParentJob;
            }
            return changeDate;
        }
        /// <summary>
        /// Does nothing when _allowedLinkedAssetTypes is null. An empty list falls back to every
        /// asset type on the contract.
        /// </summary>
        private async Task ShowJobAssetsCommandAction()
        {
            _crashReportingService.RecordAction("EditJobViewModel - ShowSimilarJobsCommandAction", "EditJobViewModel");
            if (_allowedLinkedAssetTypes != null)
            {
                List<AssetType> assetTypes = _allowedLinkedAssetTypes;
                if (assetTypes.IsNullOrEmpty())
                {
                    assetTypes = await _assetTypeService.GetList(SelectedContract._id);
                }
                int? distanceFromFilterLocation;
                // The distance filter is applied only if at least one asset type has a spatial
                // type. Otherwise DistanceFromFilterLocation stays null and location is ignored.
                if (assetTypes == null || !assetTypes.Any(at => at.SpatialType != (int)AssetTypeSpatialType.None))
                {
                    distanceFromFilterLocation = null;
                }
                else
                {
                    distanceFromFilterLocation = 2000;
                }

                AssetViewModelArguments assetViewModelArguments = new AssetViewModelArguments
                {
                    NavigateBackButton = true,
                    JobAssetParentJobId = Job?._id,
                    MultiSelect = true,
                    PersistentFilter = GetJobAssetFilter(),
                    Filter = new NormeTix.Data.DataServices.Assets.AssetFilter
                    {
                        DistanceFromFilterLocation = distanceFromFilterLocation,
                        PlannedStage = true,
                        ActiveStage = true,
                        DisposedStage = true,
                        InactiveStage = true,
                    },
                    ApplyButtonText = "Link",
                    SaveFilterChangesToSettings = false,
                    LoadFilterFromSettings = true,
                };
                // The flag stays raised for the whole time the picker is open. It is cleared
                // afterward whether or not any assets were chosen.
                ShowingJobAssetsList = true;
                AssetViewModelResult viewModelResult = await NavigateTo<JobAssetViewModel, AssetViewModelArguments, AssetViewModelResult>(assetViewModelArguments);
                if (viewModelResult != null && !viewModelResult.SelectedAssetIDs.IsNullOrEmpty())
                {
                    // The returned IDs are loaded as AssetCore records before they are linked to
                    // the job.
                    List<AssetCore> selectedAssets = await _assetService.GetAssetCores(new NormeTix.Data.DataServices.Assets.AssetFilter { AssetIds = viewModelResult.SelectedAssetIDs });
                    await LinkedAssetsSelected(selectedAssets);
                }
                ShowingJobAssetsList = false;
            }
        }
    }
}
