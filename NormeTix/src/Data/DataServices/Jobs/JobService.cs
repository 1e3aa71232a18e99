/*
 * Wraps an injected writable Job repository: WhereAsync and CountAsync forward their optional
 * predicate, while GetModifiedJobCount runs raw SQL.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System;

namespace NormeTix.Data.DataServices.Jobs {
    public class JobService : IJobService {
        private readonly IWritableRepositoryAsync<Job> _jobrepository;

        public JobService(IWritableRepositoryAsync<Job> jobRepository) {
            _jobrepository = jobRepository;
        }

        public async Task<List<Job>> WhereAsync(Expression<Func<Job, bool>> predicate = null) {
            return await _jobrepository.WhereAsync(predicate);
        }

        public async Task<int> CountAsync(Expression<Func<Job, bool>> where = null) {
            return await _jobrepository.CountAsync(where);
        }

        /// <summary>
        /// Counts jobs needing sync: Modified later than LastSync, or LastSync null (never synced);
        /// a null Modified with a set LastSync is not counted.
        /// </summary>
        public async Task<int> GetModifiedJobCount() {
            var sql = "select count(*) from Job where (Modified > LastSync or LastSync is null)";

            return
            await _jobrepository.ExecuteScalarAsync<int>(sql);
        }
    }
}
