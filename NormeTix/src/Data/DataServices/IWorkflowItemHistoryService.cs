/*
 * Declares history data access with a writable repository and two queries. One builds default
 * history entries for a source record, identified by table name, id and unique id, from a
 * workflow, a starting item, candidate items, an optional default-for value and a location. The
 * other pairs histories with their items for many ids of one table.
 */
using System.Collections.Generic;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using MvvmCross.Plugin.Location;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;

namespace NormeTix.Data.DataServices
{
    public interface IWorkflowItemHistoryService
    {
        IWritableRepositoryAsync<WorkflowItemHistory> Repository { get; }

        Task<List<WorkflowItemHistory>> GetDefaultWorkflowItemHistories(string sourceTableName, int sourceTableId, string sourceTableUniqueId, int workflowId, int fromWorkflowItemId, List<WorkflowItem> workflowItems, WorkflowDefaultFor? defaultFor, MvxGeoLocation location);
        Task<List<WorkflowItemHistoryWithItem>> GetWorkflowItemHistoryWithItem(string sourceTableName, List<int> sourceTableId);
    }
}
