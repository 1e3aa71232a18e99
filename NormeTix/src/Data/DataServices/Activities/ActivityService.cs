/*
 * Activities are read through an async writable repository: the two WhereAsync overloads pass LINQ
 * expressions straight to it, while GetActivities builds one raw SQL string from the three
 * fragments an IActivityFilter returns and runs it with ExecuteQuery. ActivityFilter builds those
 * fragments from its nullable properties. Distinct, Joins and Where each test the same properties,
 * so any join a where clause reads is present whenever that clause is added. The road-class
 * options join Intervention and then Response for one road class, and the child-job options join
 * only Intervention.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.Activities
{
    /// <summary>
    /// Reads activities through the repository, either by expression or by the filter-built SQL.
    /// </summary>
    public class ActivityService : IActivityService
    {
        /// <summary>
        /// Has no setter, so the constructor's repository is used for every call.
        /// </summary>
        public IWritableRepositoryAsync<Activity> Repository { get; }

        public ActivityService(IWritableRepositoryAsync<Activity> repository)
        {
            Repository = repository;
        }

        public async Task<List<Activity>> WhereAsync(Expression<Func<Activity, bool>> filter)
        {
            return await Repository.WhereAsync(filter);
        }

        /// <summary>
        /// A null orderBy is passed on unchanged to the repository.
        /// </summary>
        public async Task<List<Activity>> WhereAsync<TValue>(Expression<Func<Activity, bool>> filter, Expression<Func<Activity, TValue>> orderBy = null)
        {
            return await Repository.WhereAsync(filter, orderBy);
        }

        /// <summary>
        /// Each fragment method of the filter is called once. With no filter property set, all
        /// three fragments are empty and only the status condition and ordering remain.
        /// </summary>
        public async Task<List<Activity>> GetActivities(IActivityFilter filter)
        {
            // Distinct, joins and extra where clauses are placed in this order; each where
            // fragment starts with " and ".
            var query = String.Format(@"select {0} Activity.*
                              from Activity {1}
                              where Activity.Status={2}
                              {3}
                              order by Activity.Code, Activity.Name",
             filter.Distinct(), filter.Joins(), (int)Status.Active, filter.Where());

            return await Repository.ExecuteQuery(query);
        }
    }

    /// <summary>
    /// Activity filter; each set property adds a join or clause, and an empty filter lists all
    /// normal-status activities.
    /// </summary>
    public class ActivityFilter : IActivityFilter
    {
        public int? SpecificationId { get; set; }

        public int? ActivityCategoryId { get; set; }

        /// <summary>
        /// A null property adds nothing. For the Response join only the first non-null road class
        /// is used. For example, Routine 2 and Provisional 3 join Response for road class 2, and
        /// both the Routine and Provisional clauses then test that one Response.
        /// </summary>
        public int? RoutineMustHaveResponseForRoadClass { get; set; }
        public int? ProvisionalMustHaveResponseForRoadClass { get; set; }
        public int? ProgrammedMustHaveResponseForRoadClass { get; set; }

        /// <summary>
        /// Null or empty adds no clause.
        /// </summary>
        public List<int> ActivityIds { get; set; }

        /// <summary>
        /// Null adds no test. True keeps usage All or OnlyForChildJobs. False drops only
        /// OnlyForChildJobs.
        /// </summary>
        public bool? IncludeOnlyForChildJobs { get; set; }
        public bool? IncludeNotForChildJobs { get; set; }

        public List<string> Codes { get; set; }

        public int? ExcludeWhereNoPriorityForRoadClass { get; set; }

        /// <summary>
        /// Distinct is needed once interventions are joined, as an activity can match several of
        /// them.
        /// </summary>
        public string Distinct()
        {
            var needDistinctKeyword = false;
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

            // Needed whenever Where() tests Intervention columns.
            if (RoutineMustHaveResponseForRoadClass.HasValue ||
                ProvisionalMustHaveResponseForRoadClass.HasValue ||
                ProgrammedMustHaveResponseForRoadClass.HasValue ||
                IncludeOnlyForChildJobs.HasValue ||
                IncludeNotForChildJobs.HasValue ||
                ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                // A left outer join keeps activities with no active intervention. Their
                // Intervention columns are null, which the usage clauses in Where() accept through
                // their "is null" test.
                query += String.Format(@" left outer join Intervention on Intervention.ActivityID = Activity._id and Intervention.Status={0}", (int)Status.Active);
            }

            if (RoutineMustHaveResponseForRoadClass.HasValue ||
                ProvisionalMustHaveResponseForRoadClass.HasValue ||
                ProgrammedMustHaveResponseForRoadClass.HasValue ||
                ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                // As in the category filter, ExcludeWhereNoPriorityForRoadClass is the last
                // fallback here, so it also sets the road class.
                var roadClass = RoutineMustHaveResponseForRoadClass ?? ProvisionalMustHaveResponseForRoadClass ?? ProgrammedMustHaveResponseForRoadClass ?? ExcludeWhereNoPriorityForRoadClass;
                query += String.Format(@" left outer join Response on Response.InterventionID=Intervention._id and Response.Status={0} and Response.RoadClass={1}",
                        (int)Status.Active, roadClass);
            }

            // This is an inner join, so it also drops activities whose category is not active.
            if (SpecificationId.HasValue)
            {
                // Joined only so Where() can test ActivityCategory.SpecificationID.
                query += String.Format(@" inner join ActivityCategory on Activity.ActivityCategoryID = ActivityCategory._id and ActivityCategory.Status={0} ", (int)Status.Active);
            }

            return query;
        }

        public string Where()
        {
            var query = "";

            // A row passes when its intervention is of another type or when a Response row for the
            // chosen road class was joined.
            if (RoutineMustHaveResponseForRoadClass.HasValue)
            {
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Routine);
            }
            if (ProvisionalMustHaveResponseForRoadClass.HasValue)
            {
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Provisional);
            }
            if (ProgrammedMustHaveResponseForRoadClass.HasValue)
            {
                query += String.Format(" and (Intervention.ActivityType != {0} or Response._id is not null)", (int)ActivityType.Programmed);
            }
            // The category condition is valid only because Joins() adds the ActivityCategory join
            // under this same test.
            if (SpecificationId.HasValue)
            {
                query += String.Format(" and ActivityCategory.SpecificationID={0}", SpecificationId);
            }

            if (ActivityCategoryId.HasValue)
                query += String.Format(" and Activity.ActivityCategoryID={0}", ActivityCategoryId);


            // Each code is quoted and passed through ForSql, e.g. A1 and B2 give 'A1','B2'.
            if (!Codes.IsNullOrEmpty())
                query += $" and Activity.Code in ({String.Join(",", Codes.ConvertAll((c) => "'" + c.ForSql() + "'"))})";

            // The ints are joined as written, e.g. 4 and 5 give "in (4,5)".
            if (!ActivityIds.IsNullOrEmpty())
                query += $" and Activity._id in ({String.Join(",", ActivityIds)})";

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
            // Uses the same pattern as the option above, but with NotForChildJobs as the usage.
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

            // Needs the Response join, added when this property is set.
            if (ExcludeWhereNoPriorityForRoadClass.HasValue)
            {
                // Response is left-joined, so this removes rows that have no response or whose
                // response has no priority.
                query += String.Format(" and Response.Priority is not null");
            }

            return query;
        }
    }
}
