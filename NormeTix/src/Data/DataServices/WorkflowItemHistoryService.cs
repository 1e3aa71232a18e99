/*
 * Produces workflow history records in two ways: it builds new, unsaved records by following a
 * workflow's default movement chain from a starting item, and it reads stored history joined with
 * item details for a set of source rows. The default chain is read in this order: the active
 * default for the workflow and purpose, then its movements, then the workflow's items if the
 * caller gave none. The writable history repository is only held and exposed, not used by these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.Plugin.Location;

namespace NormeTix.Data.DataServices
{
    public class WorkflowItemHistoryService : IWorkflowItemHistoryService
    {
        private readonly IReadableRepositoryAsync<WorkflowDefault> _workflowDefaultRepository;
        private readonly IReadableRepositoryAsync<WorkflowItemDefaultMovement> _workflowItemDefaultMovementRepository;
        private readonly IReadableRepositoryAsync<WorkflowItem> _workflowItemRepository;
        private readonly IReadableRepositoryAsync<WorkflowItemHistoryWithItem> _workflowItemHistoryWithItemRepository;

        public WorkflowItemHistoryService(IReadableRepositoryAsync<WorkflowDefault> workflowDefaultRepository, IReadableRepositoryAsync<WorkflowItemDefaultMovement> workflowItemDefaultMovementRepository, IWritableRepositoryAsync<WorkflowItemHistory> workflowItemHistoryRepository, IReadableRepositoryAsync<WorkflowItem> workflowItemRepository, IReadableRepositoryAsync<WorkflowItemHistoryWithItem> workflowItemHistoryWithItemRepository)
        {
            _workflowDefaultRepository = workflowDefaultRepository;
            _workflowItemDefaultMovementRepository = workflowItemDefaultMovementRepository;
            _workflowItemRepository = workflowItemRepository;
            _workflowItemHistoryWithItemRepository = workflowItemHistoryWithItemRepository;
            Repository = workflowItemHistoryRepository;
        }
        
        /// <summary>
        /// Returns an empty list when defaultFor is null, when no active default matches, or when
        /// no movement leaves fromWorkflowItemId. The starting item gets no record; the first
        /// record is for the item its movement leads to.
        /// </summary>
        public async Task<List<WorkflowItemHistory>> GetDefaultWorkflowItemHistories(
            string sourceTableName, int sourceTableId, string sourceTableUniqueId, int workflowId, int fromWorkflowItemId, List<WorkflowItem> workflowItems, 
            DatabaseValue.WorkflowDefaultFor? defaultFor, MvxGeoLocation location)
        {
            List<WorkflowItemHistory> ret = new List<WorkflowItemHistory>();

            if(defaultFor != null)
            {
                WorkflowDefault def = await _workflowDefaultRepository.FindAsync(wd => wd.Status == (int)DatabaseValue.Status.Active && wd.DefaultFor == (int)defaultFor && wd.WorkflowID == workflowId, default);
                if (def != null)
                {
                    List<WorkflowItemDefaultMovement> widms = await _workflowItemDefaultMovementRepository.WhereAsync(widm => widm.Status == (int)DatabaseValue.Status.Active && widm.WorkFlowDefaultID == def._id, default);

                    // If several movements leave the same item, the first one in the returned list
                    // is used, both here and inside the loop.
                    WorkflowItemDefaultMovement nextMovement = widms.FirstOrDefault(widm => widm.WorkflowItemFromID == fromWorkflowItemId);

                    if(nextMovement != null)
                    {
                        // Items are loaded only when the caller gave none, so a caller can pass a
                        // list it already has.
                        if (workflowItems == null)
                            workflowItems = await _workflowItemRepository.WhereAsync(wi => wi.WorkflowID == workflowId && wi.Status == (int)DatabaseValue.Status.Active, default);

                        WorkflowItem nextItem = workflowItems?.FirstOrDefault(wi => wi._id == nextMovement.WorkflowItemToID);
                        // The walk stops when a movement points to an item that is not in
                        // workflowItems, or when no movement leaves the current item. It also stops
                        // when a movement leads back to an item already visited in this walk.
                        HashSet<WorkflowItem> visitedItems = new HashSet<WorkflowItem>();
                        // Example: with movements A to B, B to C and C to B, starting from A gives
                        // records for B and then C; the move back to B stops the walk because B
                        // was already visited.
                        while (nextItem != null && visitedItems.Add(nextItem))
                        {
                            // Each record has _id 0 and a new GUID, so it describes a row not yet
                            // saved. The GPS fields are null when no location or coordinates are
                            // given.
                            ret.Add(new WorkflowItemHistory() { _id = 0, Status = (int)DatabaseValue.Status.Active, UniqueID = Guid.NewGuid().ToString(),
                                WorkflowItemID = nextItem._id, SourceTableName = sourceTableName, SourceTableID = sourceTableId,
                                StatusDate = DateTime.Now.ToLong(), Comment = null, ReferenceItemID = null,
                                GPSLat = (decimal?)location?.Coordinates?.Latitude, GPSLong = (decimal?)location?.Coordinates?.Longitude,
                                SourceTableUniqueID = sourceTableUniqueId
                            });
                            // The next step is taken from the item just recorded.
                            nextMovement = widms.FirstOrDefault(widm => widm.WorkflowItemFromID == nextItem._id);
                            if (nextMovement == null)
                                break;
                            else
                                nextItem = workflowItems.FirstOrDefault(wi => wi._id == nextMovement.WorkflowItemToID);
                        }
                    } 
                }
            }

            return ret;
        }

        public async Task<List<WorkflowItemHistoryWithItem>> GetWorkflowItemHistoryWithItem(string sourceTableName, List<int> sourceTableIds)
        {
            // Null or empty input returns an empty list without running a query.
            if (sourceTableName == null || sourceTableIds.IsNullOrEmpty())
                return new List<WorkflowItemHistoryWithItem>();

            // The table name is bound to the "?" parameter, while the ids are written into the in
            // list, e.g. [4, 9] gives "in (4,9)". Each column alias is prefixed with its table
            // name.
            string sql = $@"select WorkflowItemHistory._id as WorkflowItemHistoryID, WorkflowItemHistory.SourceTableName as WorkflowItemHistorySourceTableName, WorkflowItemHistory.SourceTableID as WorkflowItemHistorySourceTableID, WorkflowItemHistory.StatusDate as WorkflowItemHistoryStatusDate, WorkflowItem._id as WorkflowItemID, WorkflowItem.Name as WorkflowItemName, WorkflowItem.Code as WorkflowItemCode, WorkflowItem.Behaviour as WorkflowItemBehaviour from WorkflowItemHistory inner join WorkflowItem on WorkflowItemHistory.WorkflowItemID = WorkflowItem._id where WorkflowItemHistory.Status = {(int)DatabaseValue.Status.Active} and WorkflowItemHistory.SourceTableName=? and WorkflowItemHistory.SourceTableId in ({string.Join(",", sourceTableIds??new List<int>())}) ";

            return await _workflowItemHistoryWithItemRepository.ExecuteQuery(sql, sourceTableName);
        }

        public IWritableRepositoryAsync<WorkflowItemHistory> Repository { get; private set; }
    }
}
