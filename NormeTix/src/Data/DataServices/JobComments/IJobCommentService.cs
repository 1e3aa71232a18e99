/*
 * Declares job comment access: a count of modified comments and an expression-filtered query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobComments
{
    public interface IJobCommentService
    {
        Task<int> GetModifiedJobCommentCount();
        Task<List<JobComment>> WhereAsync(System.Linq.Expressions.Expression<Func<JobComment, bool>> expression);
    }
}
