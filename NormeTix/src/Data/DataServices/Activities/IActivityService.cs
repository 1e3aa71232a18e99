/*
 * Declares activity data access: a writable repository, expression-based WhereAsync queries with
 * optional ordering, and GetActivities driven by a filter. The filter carries optional ids, codes,
 * category, specification and road-class response options, and produces text pieces through
 * Distinct, Joins and Where.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Activities
{
    public interface IActivityService
    {
        IWritableRepositoryAsync<Activity> Repository { get; } 
        /// <summary>
        /// orderBy defaults to null, so a caller may pass only a filter.
        /// </summary>
        Task<List<Activity>> WhereAsync<TValue>(Expression<Func<Activity, bool>> filter, Expression<Func<Activity, TValue>> orderBy = null);
        Task<List<Activity>> WhereAsync(Expression<Func<Activity, bool>> filter);

        Task<List<Activity>> GetActivities(IActivityFilter filter);
    }
    public interface IActivityFilter
    {
        int? SpecificationId { get; set; }

        int? ActivityCategoryId { get; set; }

        int? RoutineMustHaveResponseForRoadClass { get; set; }
        int? ProvisionalMustHaveResponseForRoadClass { get; set; }
        int? ProgrammedMustHaveResponseForRoadClass { get; set; }

        List<int> ActivityIds { get; set; }

        List<string> Codes { get; set; }

        /// <summary>
        /// These three return strings built from the filter's set options, for use in a query.
        /// </summary>
        string Distinct();

        string Joins();

        string Where();
    }
}
