/*
 * Rebuilds the job editor's activity-category and activity pick lists from the data services. The
 * results are filtered by the determined road class, the response-type flags, the contract's
 * specification and the applicable intervention asset types. Each populate method does nothing
 * unless asked to reload or its list is empty. Otherwise it sets a loading flag around the query,
 * adds back an inactive current selection, narrows the results to the allowed ids, clears a
 * selection that is no longer listed and auto-selects a lone entry. The activity query reads
 * SelectedActivityCategory, so its result depends on the category chosen first.
 */
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.CouncilRoads;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Statements;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Without reload, a list that already has entries is kept as it is and no query runs.
        /// </summary>
        private async Task PopulateActivity(bool reload = false)
        {
            if (reload || Activities.Count == 0)
            {
                // This is null when there are no applicable intervention asset types. A null or
                // empty list leaves the query unrestricted by id and also skips the in-memory
                // filter below, so it means no restriction rather than nothing allowed.
                var allowedActivityIds = _applicableInterventionAssetTypes?.ConvertAll(iat => iat.ActivityID).Distinct().ToList();

                ActivityLoading = true;

                // The provisional and programmed road-class filters apply only when their flags
                // are set. With ShowInterventionsWithPrioritiesOnly and no classification, the
                // exclusion uses road class 0. The child-job flags are set only for a new job: a
                // new job with a LinkedJobID asks only for child-job activities, one without asks
                // for the rest, and an existing job leaves both null.
                var activities = await _activityService.GetActivities(new ActivityFilter
                {
                    ActivityCategoryId = SelectedActivityCategory?._id ?? 0,

                    RoutineMustHaveResponseForRoadClass = DeterminedClassification?.RoadClass,

                    ProvisionalMustHaveResponseForRoadClass = _provisionalMustHaveResponse ? DeterminedClassification?.RoadClass : (int?)null,

                    ProgrammedMustHaveResponseForRoadClass = _programmedMustHaveResponse ? DeterminedClassification?.RoadClass : (int?)null,

                    ActivityIds = (allowedActivityIds != null) && allowedActivityIds.Any() && allowedActivityIds.Count < 999 ? allowedActivityIds : null,

                    IncludeOnlyForChildJobs = _newJob ? (Job.LinkedJobID != null) : (bool?)null,
                    IncludeNotForChildJobs = _newJob ? (Job.LinkedJobID == null) : (bool?)null,
                    ExcludeWhereNoPriorityForRoadClass = ShowInterventionsWithPrioritiesOnly ? ((int?)DeterminedClassification?.RoadClass ?? 0) : (int?)null
                });

                // An inactive activity is not returned by the query, so the current selection is
                // added back when it belongs to the selected category; re-sorting by Code then
                // Name keeps it in list order rather than at the top.
                if ((SelectedActivity != null) && (SelectedActivity.Status != (int)Status.Active) && (SelectedActivity.ActivityCategoryID == SelectedActivityCategory._id))
                {
                    activities.Insert(0, SelectedActivity);

                    activities = activities.OrderBy(i => i.Code).ThenBy(i => i.Name).ToList();
                }

                // Id lists of 999 or more are not sent with the query but applied here. For
                // example, 1200 allowed ids fetch every matching activity and then keep only those
                // ids. This runs after the inactive selection is added back, so that selection
                // stays only if its id is allowed.
                if ((allowedActivityIds != null) && (allowedActivityIds.Count >= 999))
                {
                    activities = activities.Where(i => allowedActivityIds.Contains(i._id)).ToList();
                }
                
                Activities = activities;

                // This also clears a selection dropped by the id filter above.
                if ((SelectedActivity != null) && (!Activities.Any(activity => activity._id == SelectedActivity._id)))
                {
                    SelectedActivity = null;
                }

                // A lone activity is picked through the same handler as index 0, before the
                // loading flag is cleared.
                if (Activities.Count == 1)
                {
                    await ActivitySelected(0);
                }

                ActivityLoading = false;
            }
        }
        
        private async Task PopulateActivityCategory(bool reload = false)
        {
            if (reload || ActivityCategories.Count == 0)
            {
                // The id-list rules match the activity method: null or empty means unrestricted,
                // and 999 or more is filtered in memory after the query.
                var allowedActivityCategoryIds = _applicableInterventionAssetTypes?.ConvertAll(iat => iat.ActivityCategoryID).Distinct().ToList();

                ActivityCategoryLoading = true;

                // This query narrows by the contract's specification instead of by a parent
                // category. With no contract, SpecificationId is null.
                var activityCategories = await _activityCategoryService.GetActivityCategories(new ActivityCategoryFilter
                {
                    RoutineMustHaveResponseForRoadClass = DeterminedClassification?.RoadClass,

                    ProvisionalMustHaveResponseForRoadClass = _provisionalMustHaveResponse ? DeterminedClassification?.RoadClass : (int?)null,

                    ProgrammedMustHaveResponseForRoadClass = _programmedMustHaveResponse ? DeterminedClassification?.RoadClass : (int?)null,

                    SpecificationId = SelectedContract?.SpecificationID,

                    ActivityCategoryIds = (allowedActivityCategoryIds != null) && allowedActivityCategoryIds.Any() && allowedActivityCategoryIds.Count < 999 ? allowedActivityCategoryIds : null,

                    IncludeOnlyForChildJobs = _newJob ? (Job.LinkedJobID != null) : (bool?)null,
                    IncludeNotForChildJobs = _newJob ? (Job.LinkedJobID == null) : (bool?)null,
                    ExcludeWhereNoPriorityForRoadClass = ShowInterventionsWithPrioritiesOnly ? ((int?)DeterminedClassification?.RoadClass ?? 0) : (int?)null
                });

                // An inactive category is added back only when it matches the selected
                // contract's specification. SelectedContract is dereferenced here without a null
                // check, so this branch expects a contract whenever an inactive category is
                // selected.
                if ((SelectedActivityCategory != null) && (SelectedActivityCategory.Status != (int)Status.Active) && (SelectedActivityCategory.SpecificationID == SelectedContract.SpecificationID))
                {
                    activityCategories.Insert(0, SelectedActivityCategory);

                    activityCategories = activityCategories.OrderBy(i => i.Code).ThenBy(i => i.Name).ToList();
                }

                if ((allowedActivityCategoryIds != null) && (allowedActivityCategoryIds.Count >= 999))
                {
                    activityCategories = activityCategories.Where(i => allowedActivityCategoryIds.Contains(i._id)).ToList();
                }

                ActivityCategories = activityCategories;

                // A category missing from the new list, including one removed by the id filter, is
                // deselected.
                if ((SelectedActivityCategory != null) && (!ActivityCategories.Any(category => category._id == SelectedActivityCategory._id)))
                {
                    SelectedActivityCategory = null;
                }

                // A lone category is selected automatically through the same handler as a user
                // pick.
                if (ActivityCategories.Count == 1)
                {
                    await ActivityCategorySelected(0);
                }

                ActivityCategoryLoading = false;
            }
        }
    }
}
