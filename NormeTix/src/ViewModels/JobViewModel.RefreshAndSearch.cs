/*
 * Keeps the job list current after a job edit and applies searches from the job search screen.
 * RefreshJobs reloads the edited job in place through _jobForListService, then refreshes any other
 * modified jobs by unique ID and by numeric ID. If the edited job cannot be refreshed, it starts a
 * full LoadJobs instead. OpenJobSearchCommandAction pre-fills the search screen from
 * _searchFilter, turns the returned choices and the permission fields into a new
 * JobAndCapitalWorkFilter, and loads jobs with it. Both methods share _searchFilter and
 * SearchApplied: RefreshJobs reloads with the search filter only when both are set, and the search
 * action sets SearchApplied once its load finishes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>,
                                       IClosableViewModel, IViewModelWithMap
    {
        private async Task RefreshJobs(EditJobTabViewModelResult result)
        {
            // Only list entries whose ItemType is Job can match, so any other item type with the
            // same unique ID is never refreshed here.
            JobListItemViewModel job = JobsList.FirstOrDefault(j => j.ItemType == ListItemType.Job && j.UniqueID == result.JobUniqueID);
            bool jobRefreshed = false;

            // When the result reports that a linked job was created, the in-place refresh is
            // skipped and control falls through to the full reload below.
            if (job != null && !result.LinkedJobCreated)
            {
                // A null return leaves jobRefreshed false, which also leads to the full reload.
                JobListItem j = await _jobForListService.GetJob(job.ID, result.JobUniqueID);
                if (j != null)
                {
                    job.LoadFromJobListItem(j, true);
                    jobRefreshed = true;
                }
            }

            // The full reload is started with DoNotAwait, so this method returns before the list
            // is rebuilt, and the loops for other modified jobs below are skipped.
            if (!jobRefreshed)
            {
                // The search filter is reused only when a search is applied and a filter exists;
                // otherwise the default _filter is loaded.
                if (SearchApplied && _searchFilter != null)
                {
                    LoadJobs(_searchFilter, "Loading jobs...", false).DoNotAwait();
                }
                else
                {
                    LoadJobs(_filter, "Loading jobs...", true).DoNotAwait();
                }

                return;
            }

            // GetJob is called with ID 0 here, so these jobs are found only by their unique ID.
            if (result != null && !result.OtherModifiedJobUniqueIds.IsNullOrEmpty())
            {
                foreach (string jobUniqueId in result.OtherModifiedJobUniqueIds)
                {
                    // A modified job that is not in the current list is ignored and never fetched.
                    JobListItemViewModel job2 = JobsList.FirstOrDefault(job => job.UniqueID == jobUniqueId && job.ItemType == ListItemType.Job);

                    if (job2 != null)
                    {
                        JobListItem j = await _jobForListService.GetJob(0, jobUniqueId);
                        if (j != null)
                        {
                            job2.LoadFromJobListItem(j, true);
                        }
                    }
                }
            }

            // This second pass matches by numeric ID and passes a null unique ID. A job listed in
            // both collections is fetched twice, once in each pass.
            if (result != null && !result.OtherModifiedJobIds.IsNullOrEmpty())
            {
                foreach (int jobId in result.OtherModifiedJobIds)
                {
                    JobListItemViewModel job2 = JobsList.FirstOrDefault(job => job.ID == jobId && job.ItemType == ListItemType.Job);

                    if (job2 != null)
                    {
                        JobListItem j = await _jobForListService.GetJob(jobId, null);
                        if (j != null)
                        {
                            job2.LoadFromJobListItem(j, true);
                        }
                    }
                }
            }
        }

        private async Task OpenJobSearchCommandAction()
        {
            _crashReportingService.RecordAction("JobViewModel - OpenJobSearchCommandAction", "JobViewModel");
            // With a search applied, the previous criteria go back to the screen so it reopens
            // with them; otherwise only the job type list is passed. Dates leave as Unix time and
            // come back through ToLong when the new filter is built below.
            JobSearchViewModelArgument? input = _searchApplied
                                                        ? new JobSearchViewModelArgument
                                                        {
                                                                JobId = _searchFilter?.JobId,
                                                                RegionId = _searchFilter?.RegionId,
                                                                ContractId = _searchFilter?.ContractId,
                                                                AssetTypeId = _searchFilter?.AssetTypeId,
                                                                AssetId = _searchFilter?.AssetId,
                                                                ActivityCategoryId = _searchFilter?.ActivityCategoryId,
                                                                ActivityId = _searchFilter?.ActivityId,
                                                                InterventionId = _searchFilter?.InterventionId,
                                                                SystemUserId = _searchFilter?.RelatedSystemUserId,
                                                                CompanyId = _searchFilter?.JobAssignedToCompanyId,
                                                                DateCreatedFrom = _searchFilter?.CreatedDateFrom.AsUnixTime(),
                                                                DateCreatedTo = _searchFilter?.CreatedDateTo.AsUnixTime(),
                                                                Open = _searchFilter?.SavedOpenSearch,
                                                                Approved = _searchFilter?.SavedApprovedSearch,
                                                                Completed = _searchFilter?.SavedCompletedSearch,
                                                                NoActionRequired = _searchFilter?.SavedNoActionSearch,
                                                                JobTypeFilters = _jobTypeFilters,
                                                                SelectedJobTypeFilter = _searchFilter?.SavedJobTypeFilter,
                                                                ShowOnlyCapitalWorks = _searchFilter?.SavedShowOnlyCapitalWorksSearch,
                                                                ArchivedAssetData = _searchFilter?.ArchivedAssetData ?? false
                                                        }
                                                        : new JobSearchViewModelArgument { JobTypeFilters = _jobTypeFilters };

            // A null result means the search screen closed without a search, so the filter, the
            // list and SearchApplied all stay unchanged.
            JobSearchViewModelResult? result = await NavigateTo<JobSearchViewModel, JobSearchViewModelArgument, JobSearchViewModelResult>(input, false);
            if (result is not null)
            {
                // A missing status choice counts as shown for filtering, but it is saved as false
                // below. For example, Open null gives showOpen true and SavedOpenSearch false.
                bool showOpen = result.Open ?? true;
                bool showApproved = result.Approved ?? true;
                bool showCompleted = result.Completed ?? true;
                bool showNoAction = result.NoActionRequired ?? true;

                // A stored RoleID, when present, replaces App.UserID for the assignment limits
                // below. For example, RoleID 7 with _jobAllowedToViewOthers false gives
                // JobAssignedToUserId 7.
                int? roleId = await _dbSettingsService.GetIntValue("RoleID") ?? null;
                int userId = roleId ?? App.UserID;

                // Each search builds a new filter that replaces the last one. The single entered
                // ID fills both JobId and CapitalWorkId. Company and contract pairs come only from
                // branches marked Allowed. The MyCompanyOnly fields are either true or null, never
                // false.
                _searchFilter = new JobAndCapitalWorkFilter
                {
                    JobId = result.JobOrCapitalWorkId,
                    CapitalWorkId = result.JobOrCapitalWorkId,
                    RegionId = result.RegionId,
                    ContractId = result.ContractId,
                    AssetTypeId = result.AssetTypeId,
                    AssetId = result.AssetId,
                    ActivityCategoryId = result.ActivityCategoryId,
                    ActivityId = result.ActivityId,
                    InterventionId = result.InterventionId,
                    RelatedSystemUserId = result.SystemUserId,
                    JobAssignedToCompanyId = result.CompanyId,
                    ShowCapitalWorksOpen = false,
                    ShowCapitalWorksCompleted = false,
                    ShowCapitalWorksInProgress = false,
                    CreatedDateFrom = result.DateCreatedFrom?.ToLong(),
                    CreatedDateTo = result.DateCreatedTo?.ToLong(),
                    NotContractIds = _notContractIds,
                    NotCouncilIds = _notCouncilIds,
                    NotAssetIds = _notAssetIds,
                    JobCompanyIdContractIds = _jobAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed)
                            .Select(branch => new CompanyIdContractId
                            {
                                CompanyId = branch.CompanyId,
                                ContractId = branch.ContractId
                            })
                            .ToList(),
                    JobAssignedToMyCompanyOnly = !_jobAllowedToViewOtherCompanies ? true : null,
                    JobAssignedToUserId = _jobAllowedToViewOthers ? _filter.JobAssignedToUserId : userId,
                    CapitalWorkAssignedToUserId = _capitalWorksAllowedToViewOthers ? _filter.CapitalWorkAssignedToUserId : userId,
                    CapitalWorkCompanyIdContractIds = _capitalWorksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed)
                            .Select(branch => new CompanyIdContractId
                            {
                                CompanyId = branch.CompanyId,
                                ContractId = branch.ContractId
                            })
                            .ToList(),
                    CapitalWorkTasksCompanyIdContractIds = _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed)
                            .Select(branch => new CompanyIdContractId
                            {
                                CompanyId = branch.CompanyId,
                                ContractId = branch.ContractId
                            })
                            .ToList(),
                    CapitalWorkAssignedToMyCompanyOnly = !_capitalWorksAllowedToViewOtherCompanies ? true : null

                };

                // Capital works are shown only when no activity category, activity or intervention
                // is chosen, and a null ShowOnlyCapitalWorks counts as true. For example,
                // ActivityId 5 makes this false, so all three capital work flags below end up
                // false.
                bool showOnlyCapitalWorks = _searchFilter.ActivityCategoryId == null
                                            && _searchFilter.ActivityId == null
                                            && _searchFilter.InterventionId == null
                                            && (result.ShowOnlyCapitalWorks ?? true);

                // These saved values are what the pre-fill step above reads back the next time the
                // search screen opens.
                _searchFilter.SavedOpenSearch = result.Open ?? false;
                _searchFilter.SavedApprovedSearch = result.Approved ?? false;
                _searchFilter.SavedCompletedSearch = result.Completed ?? false;
                _searchFilter.SavedNoActionSearch = result.NoActionRequired ?? false;
                _searchFilter.SavedJobTypeFilter = result.SelectedJobTypeFilter;
                _searchFilter.SavedShowOnlyCapitalWorksSearch = result.ShowOnlyCapitalWorks;
                _searchFilter.ArchivedAssetData = result.ArchivedAssetData;

                // Because null choices already count as true, this is true only when all four
                // statuses come back explicitly false. That case is then treated as if every
                // status were chosen.
                bool noneChecked = !showOpen && !showApproved && !showCompleted && !showNoAction;

                // A chosen job type narrows the search to a copy of that one type and turns off
                // all capital work statuses.
                if (result.SelectedJobTypeFilter != null)
                {
                    _searchFilter.ShowCapitalWorksOpen = false;
                    _searchFilter.ShowCapitalWorksInProgress = false;
                    _searchFilter.ShowCapitalWorksCompleted = false;
                    _searchFilter.JobTypeFilters = new List<JobTypeSubFilter>
                    {
                        result.SelectedJobTypeFilter.Copy()
                    };
                }

                else
                {
                    if (result.ShowOnlyCapitalWorks == true)
                    {
                        // Keep null.
                    }
                    else
                    {
                        // Each job type is copied so the search never writes into the shared
                        // _jobTypeFilters list.
                        _searchFilter.JobTypeFilters = _jobTypeFilters.ConvertAll(jt => jt.Copy());
                    }

                    // For example, showOpen true, showCompleted false, noneChecked false and
                    // showOnlyCapitalWorks true give Open and InProgress true and Completed false.
                    // The non-short-circuit & gives the same result as && here.
                    _searchFilter.ShowCapitalWorksOpen = (showOpen || noneChecked)  & showOnlyCapitalWorks;
                    _searchFilter.ShowCapitalWorksInProgress = (showOpen || noneChecked) & showOnlyCapitalWorks;
                    _searchFilter.ShowCapitalWorksCompleted = (showCompleted || noneChecked) & showOnlyCapitalWorks;
                }

                // Submitted and Future follow the Open choice. When JobTypeFilters is null, the
                // null-conditional call skips this step entirely.
                _searchFilter.JobTypeFilters?.ForEach(jt =>
                {
                    jt.ShowOpen = showOpen || noneChecked;
                    jt.ShowSubmitted = showOpen || noneChecked;
                    jt.ShowFuture = showOpen || noneChecked;
                    jt.ShowApproved = showApproved || noneChecked;
                    jt.ShowCompleted = showCompleted || noneChecked;
                    jt.ShowNoAction = showNoAction || noneChecked;
                });

                // The load is awaited before SearchApplied is set, so the flag changes only after
                // a successful load. If LoadJobs throws, the flag keeps its old value.
                await LoadJobs(_searchFilter, "Loading jobs...", false);

                SearchApplied = true;
            }
        }
    }
}
