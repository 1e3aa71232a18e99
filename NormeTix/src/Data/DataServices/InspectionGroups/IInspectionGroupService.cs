/*
 * Declares a service that reads inspection groups, either all of them or those matching an
 * optional expression predicate that defaults to null.
 */
using NormeTix.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.InspectionGroups
{
    public interface IInspectionGroupService
    {
        Task<List<InspectionGroup>> GetAllInspectionGroupsAsync();
        Task<List<InspectionGroup>> WhereAsync(Expression<System.Func<InspectionGroup, bool>> predicate = null);
    }
}
