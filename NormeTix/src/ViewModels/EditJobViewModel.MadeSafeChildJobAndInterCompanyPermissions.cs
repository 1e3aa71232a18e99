/*
 * Decides whether making a hazard safe needs a child job, and narrows the user's job permissions
 * when the selected asset belongs to another company. The child-job check reads a contract setting
 * whose name is built from the hazard or job type id. The permission check reads the user-level
 * flags and JobLocationKey. It then asks the permissions service, one awaited call per action,
 * whether the user's company is allowed, and overwrites each matching property with the answer.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Responses;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Plugin.Media.Abstractions;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using NetTopologySuite.IO;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Returns true only when an active setting for the selected contract exists and its Value
        /// is exactly the lowercase string "true". A missing setting gives null, which compares
        /// unequal and so yields false.
        /// </summary>
        private async Task<bool> DoesMadeSafeRequireAChildJob()
        {
            //Check Response is valid for Child Job
            if (this.DeterminedResponse?.HazardResponseID != null && this.HazardJobType != null)
            {
                // Hazard responses are keyed by the hazard job type, e.g. MadeSafeRequiresChildJob
                // plus "_" plus a hazard type id of 12 gives MadeSafeRequiresChildJob_12.
                string requiresChildJobSettingName = $"{ContractSettingName.MadeSafeRequiresChildJob}_{this.HazardJobType._id}";
                var requiresChildJob = (await this._contractSettingRepository.FindAsync(cs =>
                       cs.Status == (int)DatabaseValue.Status.Active &&
                       cs.Name == requiresChildJobSettingName &&
                       cs.ContractID == this.SelectedContract._id))?.Value == "true";

                return requiresChildJob;
            }
            else
            {
                // With no hazard response, the id falls back from JobType to the intervention's
                // JobTypeID and then to 0. For example, a null JobType and an intervention
                // JobTypeID of 7 give the suffix _7.
                string requiresChildJobSettingName = $"{ContractSettingName.MadeSafeRequiresChildJob}_{this.JobType?._id ?? this.SelectedIntervention?.JobTypeID ?? 0}";
                var requiresChildJob = (await this._contractSettingRepository.FindAsync(cs =>
                        cs.Status == (int)DatabaseValue.Status.Active &&
                        cs.Name == requiresChildJobSettingName &&
                        cs.ContractID == this.SelectedContract._id))?.Value == "true";

                return requiresChildJob;
            }
        }

        /// <summary>
        /// Determines whether or not this instance can edit job.
        /// </summary>
        private async Task DetermineInterCompanyPermissions()
        {
            // If there is no asset, no asset company or no contract, nothing is queried and every
            // permission property keeps its current value.
            if (this.SelectedAsset is not null &&
                this.SelectedAsset.AssetCompanyID is not null &&
                this.SelectedContract is not null)
            {
                // Runs only for an existing job that the user may already edit, and only for an
                // asset owned by another company. The service's answer can therefore turn a true
                // flag false.
                if (!this.NewJob && this._canEditJobUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    CanEditJob = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.Job.ContractID, JobLocationKey, "Device - Edit");
                    // Can only hide the add-photo option, never show it, so it must follow the
                    // CanEditJob update above.
                    this.ShowingAddPhoto = this.ShowingAddPhoto && this.CanEditJob;
                }

                // Each check below follows the same pattern. It skips the query when the user
                // lacks that user-level permission or the asset belongs to App.CompanyID, leaving
                // the property untouched.
                if (_canCreateTimesheetsUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    this.CanCreateTimesheets = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.Job.ContractID, JobLocationKey, "Device - Create Timesheets");
                }

                if (_canCompleteJobUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    // Passes the selected contract's id, as the priority check does, while the
                    // other checks pass Job.ContractID.
                    this.CanCompleteJob = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.SelectedContract?._id, JobLocationKey, "Device - Complete Job");
                }

                // Like the edit check, priority is re-evaluated only for jobs that are not new.
                if (!this.NewJob && this._canEditPriorityUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    this.CanEditPriority = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.SelectedContract?._id, JobLocationKey, "Device - Edit Priority");
                }

                if (_assignUserAllowedUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    this.AssignUserAllowed = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.Job.ContractID, JobLocationKey, "Device - Edit Assignment");
                }

                if (_schedulingAllowedUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    this.SchedulingAllowed = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.Job.ContractID, JobLocationKey, "Device - Edit Schedule");
                }

                if (_canApproveJobUserPermission && this.SelectedAsset?.AssetCompanyID != App.CompanyID)
                {
                    this.CanApproveJob = await this._permissionsService.IsUsersCompanyAllowedByCompany((int)this.SelectedAsset?.AssetCompanyID, this.Job.ContractID, JobLocationKey, "Device - Approval");
                }
            }
        }
    }
}
