/*
 * Declares a service that reads capital works with WKB geometry, by an optional expression or by a
 * single ID, and returns a count named for modified jobs.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CapitalWorks
{
	public interface ICapitalWorkService
    {
        Task<List<CapitalWorkWithWkb>> WhereAsync(Expression<System.Func<CapitalWorkWithWkb, bool>> predicate = null);
        Task<CapitalWorkWithWkb> GetCapitalWork(int capitalWorkID);
        Task<int> GetModifiedJobCount();
    }
}
