/*
 * Part of the job view model that prepares job-list filtering and map-loading state.
 * LoadFilteringFromSettingsAndPermissions reads exclusion ID lists and permission results into
 * fields, builds one sub-filter per top-level or hazard job type, sorts them by activity type, and
 * then assembles a JobAndCapitalWorkFilter on a background thread that ends up in _filter. The map
 * properties track loading and job-count state, and SetMaximumJobCount sets a load cap from the
 * stored job count.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Settings;
using Plugin.DeviceInfo;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Plugin.WebBrowser;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        #region Load Filtering
        /// <summary>
        /// The steps run in a set order. The ID lists must be loaded before the contract job type
        /// query, which excludes by _notContractIds. The permission fields must be set before the
        /// background step, which reads them.
        /// </summary>
        private async Task LoadFilteringFromSettingsAndPermissions()
        {
            // These lists act as exclusions: contract job types whose ContractID is listed are
            // dropped below, and the lists are passed to the filter as NotContractIds,
            // NotCouncilIds and NotAssetIds.
            _notContractIds = await _dbSettingsService.GetIDList("Preferred Contracts", "0");
            _notCouncilIds = await _dbSettingsService.GetIDList("Preferred Councils", "0");
            _notAssetIds = await _dbSettingsService.GetIDList("Preferred Assets", "0");


            // Each check gives two results: a company-level bool, and a list of inter-company
            // branches that each carry an Allowed flag with a company and contract pair. Jobs are
            // checked against LogKey.
            _jobAllowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany(LogKey, "Device - View Jobs Assigned To Other Companies");
            _jobAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, LogKey, "Device - View Jobs Assigned To Other Companies");
            _jobAllowedToViewOthers = await _permissionsService.IsUserAllowedByUsersCompany(LogKey, "Device - View Jobs Assigned To Others");
            // Capital work permissions are checked against the literal "Capital Work" entity
            // rather than LogKey.
            _capitalWorksAllowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Other Companies");
            _capitalWorksAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work", "Device - View Capital Work Assigned To Other Companies");
            _capitalWorksAllowedToViewOthers = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Others");
            // Capital work tasks get only the inter-company check; they have no matching bool.
            _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work Task", "Device - View Capital Work Tasks Assigned To Other Companies");

            //Init Job Types
            var contractJobTypes = await _contractJobTypeRepository.WhereAsync(cjt => !_notContractIds.Contains(cjt.ContractID) && cjt.Status == (int)DatabaseValue.Status.Active);
            // Distinct collapses job types linked through several contracts, so job type 5 on two
            // contracts appears once.
            var jobTypeIDs = contractJobTypes.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();
            // Only active job types that are linked to a permitted contract are loaded. A child
            // whose parent is not loaded still has a ParentJobTypeID, so it is skipped below and
            // gets no filter of its own.
            var jobTypes = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int)DatabaseValue.Status.Active && jobTypeIDs.Contains(cjt._id));
            // Active companies supply the abbreviation used to tell apart job types that share a
            // name.
            var companies = await _companyRepository.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);

            // The list is rebuilt from scratch each time, so filters from an earlier call are
            // dropped.
            _jobTypeFilters = new List<JobTypeSubFilter>();

            foreach (var jobType in jobTypes)
            {
                // Only top-level types become filters; their children are folded into the parent's
                // JobTypeIDs.
                if (jobType.ParentJobTypeID is null)
                {
                    // For a non-hazard parent 10 with children 11 and 12, this grows to [10, 11,
                    // 12].
                    var subIds = new List<int> { jobType._id };
                    if (jobType.ActivityType == (int)DatabaseValue.ActivityType.Hazard)
                    {
                        // For hazard types the filter covers the job types that name this one as
                        // their hazard type, and the hazard type's own ID is left out of JobTypeIDs.
                        subIds = jobTypes
                            .Where(jt => jt.HazardJobTypeID == jobType._id)
                            .ToList()
                            .ConvertAll(jt => jt._id);
                        // A hazard type that no loaded job type points to gets no filter at all.
                        if (!subIds.Any()) continue;
                    }
                    else
                    {
                        // Children are found only within the loaded jobTypes, so inactive or
                        // unlinked children are left out.
                        var subCollection = jobTypes
                           .Where(jt => jt.ParentJobTypeID == jobType._id)
                           .ToList()
                           .ConvertAll(jt => jt._id);
                        subIds.AddRange(subCollection);
                    }

                    // The match ignores case and trailing spaces and checks every loaded type,
                    // children included. "Pothole" and "pothole " both get the company
                    // abbreviation appended. If no active company matches, the suffix is " ()".
                    var anyJobTypesWithSameName = jobTypes.Any(jt => jt._id != jobType._id &&
                                                                     jt.Name.ToLower().TrimEnd() == jobType.Name.ToLower().TrimEnd());
                    var abbreviation = companies
                        .Find(c => c._id == jobType.CompanyID)?
                        .Abbreviation;

                    // The activity type must be a key in _activityTypeSortOrder, or the indexer
                    // throws. Submitted, approved and future flags apply only to provisional types
                    // and stay null otherwise; the open flag applies only to the other types.
                    _jobTypeFilters.Add(new JobTypeSubFilter
                    {
                        DisplayedJobTypeID = jobType._id,
                        JobTypeIDs = subIds,
                        Name = jobType.Name + (anyJobTypesWithSameName ? $" ({abbreviation})" : string.Empty),
                        Colour = jobType.Colour,
                        SortOrder = _activityTypeSortOrder[(DatabaseValue.ActivityType)jobType.ActivityType],
                        ActivityType = (DatabaseValue.ActivityType)jobType.ActivityType,
                        ShowSubmitted = jobType.ActivityType == (int)DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowSubmittedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultSubmittedSetting()) : default(bool?),
                        ShowApproved = jobType.ActivityType == (int)DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowApprovedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultApprovedSetting()) : default(bool?),
                        ShowFuture = jobType.ActivityType == (int)DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowFutureJobsForJobTypeID(jobType._id, _settingsService.GetDefaultFutureSetting()) : default(bool?),
                        ShowOpen = jobType.ActivityType != (int)DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowOpenJobsForJobTypeID(jobType._id, _settingsService.GetDefaultOpenSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType)) : default(bool?),
                        ShowCompleted = _settingsService.GetShowCompletedJobsForJobTypeID(jobType._id, _settingsService.GetDefaultCompletedSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType)),
                        ShowNoAction = _settingsService.GetShowNoActionJobsForJobTypeID(jobType._id, _settingsService.GetDefaultNoActionSettingForActivityType((DatabaseValue.ActivityType)jobType.ActivityType)),
                    });
                }
            }

            //Use ordered list as it appears this produces a new in-memory array every call, no need to requery it each time
            _jobTypeFilters = _jobTypeFilters.OrderBy(jt => jt.SortOrder).ToList();

            // The user ID defaults to App.UserID and is replaced by the stored "RoleID" value when
            // one exists.
            var currentUserID = App.UserID;
            var userIdString = await _dbSettingsService.GetIntValue("RoleID");
            if (userIdString != null)
                currentUserID = (int)userIdString;
            //Build initial filter in background thread
            await Task.Run(() =>
            {
                // The filter is built fully in a local variable and only then assigned, so _filter
                // is replaced in one step with a finished object.
                var filter = new JobAndCapitalWorkFilter();
                // Settings are loaded first, so the permission rules below override what they set.
                filter.LoadFromSettings(_settingsService, _jobTypeFilters);
                filter.NotContractIds = _notContractIds;
                filter.NotCouncilIds = _notCouncilIds;
                filter.NotAssetIds = _notAssetIds;
                //Jobs
                filter.JobCompanyIdContractIds = _jobAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                // This is true when the user lacks the permission and null otherwise, never false,
                // so the company restriction is either enforced or left out.
                filter.JobAssignedToMyCompanyOnly = !_jobAllowedToViewOtherCompanies ? true : default(bool?);
                // With permission, the value loaded from settings is kept; without it, jobs are
                // limited to the current user ID.
                filter.JobAssignedToUserId = _jobAllowedToViewOthers ? filter.JobAssignedToUserId : currentUserID;
                //CapitalWorks
                filter.CapitalWorkAssignedToUserId = _capitalWorksAllowedToViewOthers ? filter.CapitalWorkAssignedToUserId : currentUserID;
                filter.CapitalWorkCompanyIdContractIds = _capitalWorksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                filter.CapitalWorkTasksCompanyIdContractIds = _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                filter.CapitalWorkAssignedToMyCompanyOnly = !_capitalWorksAllowedToViewOtherCompanies ? true : default(bool?);
                _filter = filter;
            });
        }

        /// <summary>
        /// The setter also raises NotLoadingJobsForMap, because that property is derived from this
        /// one and raises no event of its own.
        /// </summary>
        public bool LoadingJobsForMap
        {
            get => _loadingJobsForMap;
            set { SetProperty(ref _loadingJobsForMap, value); RaisePropertyChanged(() => NotLoadingJobsForMap); }
        }

        public bool NotLoadingJobsForMap => !LoadingJobsForMap;

        /// <summary>
        /// Each read of the property creates a new command instance.
        /// </summary>
        public ICommand TooManyJobsCommand => new MvxAsyncCommand(ShowTooManyJobsAlert);

        public bool MapTooManyJobs
        {
            get => _mapTooManyJobs;
            set => SetProperty(ref _mapTooManyJobs, value);
        }

        /// <summary>
        /// SetInfoToJobCount runs on every set, even when SetProperty finds the value unchanged.
        /// </summary>
        public int? JobCountForMap
        {
            get => _jobCountForMap;
            set { SetProperty(ref _jobCountForMap, value); SetInfoToJobCount(); }
        }

        public bool JobBoundsCantBeCreated
        {
            // As with JobCountForMap, the info text is refreshed after every assignment.
            get => _jobBoundsCantBeCreated;
            set { SetProperty(ref _jobBoundsCantBeCreated, value); SetInfoToJobCount(); }
        }

        /// <summary>
        /// The cap depends only on the number of jobs whose status is not NoActionRequired. Fewer
        /// than 10000 means no cap (int.MaxValue), 10000 to 99999 caps at 10000, and 100000 or more
        /// caps at 1000. For example, a count of 25000 gives a cap of 10000.
        /// </summary>
        private async Task SetMaximumJobCount()
        {
            var unsubmittedCount = await _jobRepository.CountAsync(a => a.Status != (int)DatabaseValue.JobStatus.NoActionRequired);
            if (unsubmittedCount < 10000)
                _maxJobsToLoad = int.MaxValue;
            else if (unsubmittedCount >= 10000 && unsubmittedCount < 100000)
                _maxJobsToLoad = 10000;
            else
                _maxJobsToLoad = 1000;
        }
        #endregion
    }
}
