/*
 * Builds a raw SQL query over InspectionTaskLog and runs it through the injected read-only
 * repository, returning the active records for one contract and inspection type that are the
 * latest for their task.
 */
namespace NormeTix.Data.DataServices.InspectionTaskLogs
{
    using NormeTix.Data.Repository;
    using NormeTix.Models;
    using static NormeTix.DatabaseValue;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class InspectionTaskLogService : IInspectionTaskLogService
    {
        public InspectionTaskLogService(IReadableRepositoryAsync<InspectionTaskLog> repository)
        {
            this.Repository = repository;
        }

        /// <summary>
        /// Returns the latest record for each task, and only when that record is active. Records
        /// are ordered by _id, so a higher _id is later.
        /// </summary>
        public async Task<List<InspectionTaskLog>> GetActiveInspectionTasks(int contractId, int inspectionTypeId, bool includeNullInspectionTypeIDs)
        {
            string nullCheck = string.Empty;
            if (includeNullInspectionTypeIDs)
            {
                // The clause sits inside the parentheses, so logs with a null InspectionTypeID
                // also match.
                nullCheck = " or InspectionTaskLog.InspectionTypeID is null";
            }

            // Example: a task with records _id 5 (Active) and 7 (Deleted) yields nothing, because
            // 5 has a later record and 7 fails the Status test.
            var sql =
              "select InspectionTaskLog.* from InspectionTaskLog "
            + $"where InspectionTaskLog.ContractID={contractId} and (InspectionTaskLog.InspectionTypeID={inspectionTypeId}{nullCheck}) and InspectionTaskLog.Status={(int)Status.Active} "
            + $"and not exists (select _id from InspectionTaskLog FutureDeletion where FutureDeletion.InspectionTaskID=InspectionTaskLog.InspectionTaskID and FutureDeletion.Status={(int)Status.Deleted} and FutureDeletion._id > InspectionTaskLog._id) "
            + "and not exists (select _id from InspectionTaskLog FutureRecord where FutureRecord.InspectionTaskID=InspectionTaskLog.InspectionTaskID and FutureRecord._id > InspectionTaskLog._id) ";

            return await Repository.ExecuteQuery(sql);
        }

        public IReadableRepositoryAsync<InspectionTaskLog> Repository { get; }
    }
}
