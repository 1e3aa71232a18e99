using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System;

namespace NormeTix.Data.DataServices.JobTaskLogs
{
    public class JobTaskLogService : IJobTaskLogService
    {
        public JobTaskLogService(IReadableRepositoryAsync<JobTaskLog> repository)
        {
            Repository = repository;
        }

        // Gets the Active Job Tasks for all jobs in that Contract associated with that intervention
        // This means active logs where the job is for the contract, 
        // we exclude any with future records or deletions
        // and we exclude any with more recent records (historical)
        public async Task<List<JobTaskLog>> GetActiveJobTasks(int contractId, int interventionId)
        {
            // Only the newest log per JobTaskID survives, because any row with the same JobTaskID
            // and a higher _id excludes it. This treats _id order as record order. Logs with no
            // InterventionID match every intervention. The ids are ints, so they are inlined into
            // the SQL text.
            var result = await Repository.ExecuteQuery(
                "select JobTaskLog.* from JobTaskLog " +
                $"where JobTaskLog.ContractID={contractId} and (JobTaskLog.InterventionID is null or JobTaskLog.InterventionID = {interventionId}) and JobTaskLog.Status={0} " +
                $" and not exists (select _id from JobTaskLog FutureDeletion where FutureDeletion.JobTaskID=JobTaskLog.JobTaskID and FutureDeletion.Status={1} and FutureDeletion._id > JobTaskLog._id) " +
                "and not exists (select _id from JobTaskLog FutureRecord where FutureRecord.JobTaskID=JobTaskLog.JobTaskID and FutureRecord._id > JobTaskLog._id) ");

            return result;
        }

        public IReadableRepositoryAsync<JobTaskLog> Repository { get; }
    }
}
