/*
 * Runs a raw SQL query for active activity categories, ordered by code then name.
 * GetActivityCategories splices three pieces from the filter into a fixed select: an optional
 * distinct keyword, join clauses and extra where conditions. Options that need activity,
 * intervention or response data add left joins, and since those joins can return a category once
 * per joined row, Distinct switches on for the same options. The where conditions name the joined
 * tables, so Joins and Where must stay in step about which options add which tables.
 */
using System;
using System.Collections.Generic;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Threading.Tasks;
using System.Linq;
using NormeTix.Extensions;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.ActivityCategories
{
    public class ActivityCategoryService : IActivityCategoryService
    {
        public IWritableRepositoryAsync<ActivityCategory> Repository { get; private set; }

        public ActivityCategoryService(IWritableRepositoryAsync<ActivityCategory> repository)
        {
            Repository = repository;
        }

        public async Task<List<ActivityCategory>> GetActivityCategories(IActivityCategoryFilter filter)
        {
            // Placeholder {2} is the active status as an int, and each Where fragment starts with
            // " and", so it extends that status test. With only SpecificationId 7 set, the text
            // becomes "select  ActivityCategory.* from ActivityCategory  where
            // ActivityCategory.Status=<active> and ActivityCategory.SpecificationID=7 order by
            // ...".
            var query = String.Format(@"select {0} ActivityCategory.* from ActivityCategory {1} where ActivityCategory.Status={2}{3} order by ActivityCategory.Code, ActivityCategory.Name", filter.Distinct(), filter.Joins(), (int)Status.Active, filter.Where());

            return await Repository.ExecuteQuery(query);
        }
    }

    /// <summary>
    /// With every option null or empty, the filter adds no joins, no distinct and no conditions, so
    /// every active category is returned.
    /// </summary>
    public class ActivityCategoryFilter : IActivityCategoryFilter
    {
        public int? SpecificationId { get; set; }
        public int? RoutineMustHaveResponseForRoadClass { get; set; }
        public int? ProvisionalMustHaveResponseForRoadClass { get; set; }
        public int? ProgrammedMustHaveResponseForRoadClass { get; set; }

        public List<int> ActivityCategoryIds { get; set; }

        /// <summary>
        /// Each child-job option has three states: null ignores it, while true and false choose
        /// between two different Usage conditions in Where.
        /// </summary>
        public bool? IncludeOnlyForChildJobs { get; set; }
        public bool? IncludeNotForChildJobs { get; set; }

        /// <summary>
        /// In Where, only whether this option is set matters. Its number is used solely as the road
        /// class for the Response join, and only when none of the three response options is set.
        /// </summary>
        public int? ExcludeWhereNoPriorityForRoadClass { get; set; }

        public string Distinct()
        {
            var needDistinctKeyword = false;
            // Distinct applies under exactly the six options that add joins in Joins. Keep the two
            // lists identical, or joined rows will repeat categories.
            if (!needDistinctKeyword &&
                (RoutineMustHaveResponseForRoadClass.HasValue ||
                ProvisionalMustHaveResponseForRoadClass.HasValue ||
                ProgrammedMustHaveResponseForRoadClass.HasValue ||
                IncludeOnlyForChildJobs.HasValue ||
                IncludeNotForChildJobs.HasValue ||
                ExcludeWhereNoPriorityForRoadClass.HasValue))
            {
                needDistinctKeyword = true;
            }
            if (!needDistinctKeyword)
            {
                return "";
            }
            return "distinct";
        }

        public string Joins()
        {
            var query = "";

            if (RoutineMustHaveResponseForRoadClass.HasValue ||
                ProvisionalMustHaveResponseForRoadClass.HasValue ||
                ProgrammedMustHaveResponseForRoadClass.HasValue ||
                IncludeOnlyForChildJobs.HasValue ||
                IncludeNotForChildJobs.HasValue ||
                ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                // Both joins are left outer joins that limit Activity and Intervention to active
                // rows inside the join condition. A category with no active activity still yields
                // one row, with null intervention columns, instead of being dropped here.
                query += String.Format(@" left outer join Activity on Activity.ActivityCategoryID = ActivityCategory._id and Activity.Status={0}
                             left outer join Intervention on Intervention.ActivityID = Activity._id and Intervention.Status={1}",
                             (int)Status.Active, (int)Status.Active);
            }

            // This join refers to Intervention, which is joined above whenever any of these
            // options is set.
            if (RoutineMustHaveResponseForRoadClass.HasValue ||
                ProvisionalMustHaveResponseForRoadClass.HasValue ||
                ProgrammedMustHaveResponseForRoadClass.HasValue ||
                ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                // The first set road class wins; if the three response options are all null the
                // ExcludeWhereNoPriority value is used.
                var roadClass = RoutineMustHaveResponseForRoadClass ?? ProvisionalMustHaveResponseForRoadClass ?? ProgrammedMustHaveResponseForRoadClass ?? ExcludeWhereNoPriorityForRoadClass.GetValueOrDefault();
                // The Response join matches only rows for one road class, so each response test in
                // Where looks at that road class alone.
                query += String.Format(@" left outer join Response on Response.InterventionID=Intervention._id and Response.Status={0} and Response.RoadClass={1}",
                        (int)Status.Active, roadClass);
            }
            return query;
        }

        public string Where()
        {
            var query = "";

            // A row passes if its intervention is of another activity type or has a response for
            // the joined road class. In SQL, a row with no intervention makes both sides unknown
            // or false, so a category without interventions is dropped while any of these three
            // options is set.
            if (RoutineMustHaveResponseForRoadClass.HasValue)
            {
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Routine);
            }
            if (ProvisionalMustHaveResponseForRoadClass.HasValue)
            {
                // All three response tests share the one Response join. If Routine is 2 and
                // Provisional is 3, provisional interventions are also checked against road class
                // 2 responses.
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Provisional);
            }
            if (ProgrammedMustHaveResponseForRoadClass.HasValue)
            {
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Programmed);
            }

            if (SpecificationId.HasValue)
            {
                query += String.Format(" and ActivityCategory.SpecificationID={0}", SpecificationId);
            }

            // A null or empty list adds no condition, meaning no id restriction rather than no
            // results. The list [3, 8] adds " and ActivityCategory._id in (3,8)".
            if (!ActivityCategoryIds.IsNullOrEmpty())
                query += $" and ActivityCategory._id in ({String.Join(",", ActivityCategoryIds)})";

            // Rows without a joined intervention have a null Usage, so they pass both branches.
            // True keeps interventions marked All or OnlyForChildJobs; false removes only those
            // marked OnlyForChildJobs.
            if (IncludeOnlyForChildJobs.HasValue)
            {
                if (IncludeOnlyForChildJobs.Value)
                {
                    query += String.Format(" and (Intervention.Usage is null or Intervention.Usage in ({0}, {1}))", (int)InterventionUsage.All, (int)InterventionUsage.OnlyForChildJobs);
                }
                else
                {
                    query += String.Format(" and (Intervention.Usage is null or Intervention.Usage <> {0})", (int)InterventionUsage.OnlyForChildJobs);
                }
            }
            // This mirrors the option above for NotForChildJobs. If both options are set, both
            // conditions apply together.
            if (IncludeNotForChildJobs.HasValue)
            {
                if (IncludeNotForChildJobs.Value)
                {
                    query += String.Format(" and (Intervention.Usage is null or Intervention.Usage in ({0}, {1}))", (int)InterventionUsage.All, (int)InterventionUsage.NotForChildJobs);
                }
                else
                {
                    query += String.Format(" and (Intervention.Usage is null or Intervention.Usage <> {0})", (int)InterventionUsage.NotForChildJobs);
                }
            }

            // Response.Priority is also null when no response row joined, so categories without a
            // prioritised response for the joined road class are removed.
            if (ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                query += String.Format(" and Response.Priority is not null");
            }
            return query;
        }
    }
}
