/*
 * Declares job access: an expression-filtered query, a count and a modified-job count.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Jobs
{
    public interface IJobService
    {
        Task<List<Job>> WhereAsync(Expression<Func<Job, bool>> predicate = null);
        /// <summary>
        /// The where predicate defaults to null, so CountAsync() may be called with no arguments.
        /// </summary>
        Task<int> CountAsync(Expression<Func<Job, bool>> where = null);
        Task<int> GetModifiedJobCount();
    }
}
