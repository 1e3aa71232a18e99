/*
 * Wraps the job comment repository, passing expression filters through and counting comments that
 * still need syncing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobComments
{
    public class JobCommentService : IJobCommentService
    {
        private IWritableRepositoryAsync<JobComment> _repository;

        public JobCommentService(IWritableRepositoryAsync<JobComment> jobCommentService)
        {
            _repository = jobCommentService;
        }

        public async Task<List<JobComment>> WhereAsync(System.Linq.Expressions.Expression<System.Func<JobComment, bool>> expression)
        {
            return await _repository.WhereAsync(expression);
        }

        public async Task<int> GetModifiedJobCommentCount()
        {
            // A comment counts when it was never synced (LastSync null) or was modified after its
            // last sync.
            return await _repository.CountAsync(comment => comment.LastSync == null || comment.Modified > comment.LastSync);
        }
    }
}
