/*
 * Passes JobLog queries through to an injected writable repository, handing each predicate
 * expression on unchanged.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System;

namespace NormeTix.Data.DataServices.JobLogs {
    public class JobLogService : IJobLogService {
        private readonly IWritableRepositoryAsync<JobLog> _repository;

        public JobLogService(IWritableRepositoryAsync<JobLog> repository) {
            _repository = repository;
        }

        /// <summary>
        /// Awaits the repository and returns its list of matching logs.
        /// </summary>
        public async Task<List<JobLog>> WhereAsync(Expression<Func<JobLog, bool>> expression)
        {
            return await _repository.WhereAsync(expression);
        }
    }
}
