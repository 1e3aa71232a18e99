/*
 * Declares the category lookup and its filter. The filter interface exposes only the
 * specification, road-class response and id options. The child-job and priority options exist only
 * on the concrete ActivityCategoryFilter, so code holding the interface cannot set them.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.ActivityCategories
{
    public interface IActivityCategoryService
    {
        IWritableRepositoryAsync<ActivityCategory> Repository { get; }

        Task<List<ActivityCategory>> GetActivityCategories(IActivityCategoryFilter filter);
    }

    public interface IActivityCategoryFilter
    {
        int? SpecificationId { get; set; }
        int? RoutineMustHaveResponseForRoadClass { get; set; }
        int? ProvisionalMustHaveResponseForRoadClass { get; set; }
        int? ProgrammedMustHaveResponseForRoadClass { get; set; }

        List<int> ActivityCategoryIds { get; set; }

        string Distinct();

        string Joins();

        string Where();
    }
}
