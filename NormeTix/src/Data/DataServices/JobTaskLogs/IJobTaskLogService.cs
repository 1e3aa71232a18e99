/*
 * Declares job task log access: a read-only repository and an async query for active tasks by
 * contract and intervention.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobTaskLogs
{
    public interface IJobTaskLogService
    {
        Task<List<JobTaskLog>> GetActiveJobTasks(int contractId, int interventionId);

        IReadableRepositoryAsync<JobTaskLog> Repository { get; }
    }
}
