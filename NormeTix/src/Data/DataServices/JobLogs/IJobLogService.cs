/*
 * Declares job log access through a single expression-filtered async query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobLogs
{
    public interface IJobLogService
    {
        Task<List<JobLog>> WhereAsync(System.Linq.Expressions.Expression<Func<JobLog, bool>> expression);
    }
}
