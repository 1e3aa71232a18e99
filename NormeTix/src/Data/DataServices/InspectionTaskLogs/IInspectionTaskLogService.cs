/*
 * Declares access to inspection task logs: a read-only repository and an async query for active
 * tasks by contract and inspection type. A flag also pulls in logs whose inspection type ID is
 * null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.InspectionTaskLogs
{
    public interface IInspectionTaskLogService
    {
        Task<List<InspectionTaskLog>> GetActiveInspectionTasks(int contractId, int inspectionTypeId, bool includeNullInspectionTypeIDs);

        IReadableRepositoryAsync<InspectionTaskLog> Repository { get; }
    }
}
