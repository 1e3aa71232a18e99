/*
 * Reads capital work tasks as list items. Each task is joined with its assigned user and that
 * user's company, its asset and asset type, its unit, its hold-point user, its parent capital
 * work, the contract and the work type, plus two timesheet subqueries. Three query builders share
 * nearly the same select list and join chain. They differ only in how rows are picked: one task by
 * id, a task filter object, or a combined job-and-capital-work filter. When a container inspection
 * id is present, each adds a left join to active CustomModuleLink rows for the task and returns
 * that link's SortOrder as ContainerSortOrder.
 */
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CapitalWorkTasks
{
    public class CapitalWorkTaskService : ICapitalWorkTaskService
    {
        /// <summary>
        /// Only read access is needed, because every method here runs raw SQL through ExecuteQuery.
        /// </summary>
        private readonly IReadableRepositoryAsync<CapitalWorkTaskListItem> _capitalWorkTaskListItemRepository;

        public CapitalWorkTaskService(IReadableRepositoryAsync<CapitalWorkTaskListItem> capitalWorkTaskListItemRepository)
        {
            _capitalWorkTaskListItemRepository = capitalWorkTaskListItemRepository;
        }

        /// <summary>
        /// Returns the task with the given id, or null when no row matches, through FirstOrDefault.
        /// The optional inspection id only adds the ContainerSortOrder column. Because the link is
        /// a left outer join, the task is still returned when it has no link to that inspection,
        /// and ContainerSortOrder is then null.
        /// </summary>
        public async Task<CapitalWorkTaskListItem> GetCapitalWorkTask(int capitalWorkTaskID, int? containerInspectionID=null)
        {
            // The task id is an int, so it is written straight into the SQL text, while the
            // inspection id goes in through the single ? placeholder. AssignedUserName and
            // HoldPointPassedUserName are built with the || operator, so each is null when its
            // joined user row is missing. Asset.Code is selected twice, as AssetCode and
            // MaterialAssetCode. AsBinary returns the Location geometry as well-known binary in
            // LocationWkb.
            var query = string.Format(
                "select CapitalWorkTask.*,\n" +
                              "AssignedCompany.Abbreviation as AssignedCompanyAbbreviation,\n" +
                              "AssignedUser.FirstName || ' ' || AssignedUser.LastName as AssignedUserName,\n" +
                              "AssignedUser.CompanyID as AssignedCompanyID,\n" +
                              "Asset.Code as AssetCode,\n" +
                              "Asset.Code as MaterialAssetCode,\n" +
                              "Asset.Name as AssetName,\n" +
                              "CapitalWork.Name as CapitalWorkName,\n" +
                              "AssetType.Prefix as AssetTypePrefix,\n" +
                              "AssetType.ForegroundColour as AssetTypeForegroundColour,\n" +
                              "AssetType.BackgroundColour as AssetTypeBackgroundColour,\n" +
                              "Unit.Name as UnitName,\n" +
                              "HoldPointPassedUser.FirstName || ' ' || HoldPointPassedUser.LastName as HoldPointPassedUserName,\n" +
                              "CapitalWorkTask.Carriageway,\n" +
                              "CapitalWorkTask.FromTDI,\n" +
                              "CapitalWorkTask.ToTDI,\n" +
                              "AsBinary(CapitalWorkTask.Location) as LocationWkb,\n" +
                              $"(select sum(ifNull(TimesheetItem.Quantity, 0)) \n" +
                                  "from TimesheetItem \n" +
                                  "inner join Timesheet on TimesheetItem.TimesheetID = Timesheet._id \n" +
                                  "inner join TimesheetType on TimesheetItem.TimesheetTypeID=TimesheetType._id\n" +
                                  $"where Timesheet.Status={(int) DatabaseValue.Status.Active} and Timesheet.SourceTableName='CapitalWorkTask' and Timesheet.SourceTableID=CapitalWorkTask._id and TimesheetType.Type={(int) DatabaseValue.TimesheetTypeType.Quantity}) as CompletedQuantity,\n" +
                              $"(select exists(select TimesheetType._id from TimesheetType where Status={(int) DatabaseValue.Status.Active} and Type={(int) DatabaseValue.TimesheetTypeType.Quantity} and Display & {(int)DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask} != 0 and CompanyID=CapitalWorkType.CompanyID)) as TimesheetHasQuantity,\n" +
                              "CapitalWork.ContractID,\n" +
                              "Contract.RegionID\n" +
                              $"{(containerInspectionID.HasValue ? ", CustomModuleLink.SortOrder ContainerSortOrder" : "")} " + 
                              "from CapitalWorkTask\n" +
                              "left outer join SystemUser AssignedUser on CapitalWorkTask.AssignedUserID=AssignedUser._id  \n" +
                              "left outer join Company AssignedCompany on AssignedUser.CompanyID=AssignedCompany._id  \n" +
                              "left outer join Asset on CapitalWorkTask.AssetID=Asset._id\n" +
                              "left outer join AssetType on Asset.AssetTypeID=AssetType._id\n" +
                              "left outer join Unit on CapitalWorkTask.UnitID=Unit._id\n" +
                              "left outer join SystemUser HoldPointPassedUser on CapitalWorkTask.HoldPointPassedUserID=HoldPointPassedUser._id\n" +
                              "left outer join CapitalWork on CapitalWorkTask.CapitalWorkID=CapitalWork._id\n" +
                              "left outer join Contract on CapitalWork.ContractID=Contract._id\n" +
                              "left outer join CapitalWorkType on CapitalWork.CapitalWorkTypeID=CapitalWorkType._id\n" +
                              $"{(containerInspectionID.HasValue ? $"left outer join CustomModuleLink on CustomModuleLink.SourceTableName = 'CapitalWorkTask' and CustomModuleLink.SourceTableID = CapitalWorkTask._id and CustomModuleLink.Status={(int) DatabaseValue.Status.Active} and CustomModuleLink.InspectionID = ?" : "")} \n" +
                              $"where CapitalWorkTask._id = {capitalWorkTaskID}");
            // The argument array must match the placeholders. It holds one value exactly when the
            // CustomModuleLink join, the only part containing a ?, was added, and is otherwise
            // empty.
            return (await _capitalWorkTaskListItemRepository.ExecuteQuery(query, containerInspectionID.HasValue ? new object[] { containerInspectionID.Value } : new object[0])).FirstOrDefault();
        }

        /// <summary>
        /// Lists non-deleted tasks that match the filter. Rows are ordered by SortOrder, with _id
        /// as a tiebreak, so tasks that share a SortOrder come back in a stable order.
        /// </summary>
        public async Task<List<CapitalWorkTaskListItem>> GetCapitalWorkTasks(ICapitalWorkTasksFilter filter)
        {
            // CompletedQuantity totals the items of active timesheets whose source is this task
            // and whose timesheet type is Quantity. ifNull counts a missing item quantity as 0,
            // but when no items match at all the sum itself is NULL. TimesheetHasQuantity is 1 or
            // 0 from exists: it tests whether the work type's company has an active Quantity
            // timesheet type whose Display bit mask includes the capital work task flag. Here the
            // CustomModuleLink join carries no inspection condition. In CapitalWorkTasksFilter,
            // Where() supplies the InspectionID or InspectionUniqueID test, and Joins() adds the
            // SupervisorUser alias that its exclusions use.
            var query = string.Format(
                "select CapitalWorkTask.*,\n" +
                              "AssignedCompany.Abbreviation as AssignedCompanyAbbreviation,\n" +
                              "AssignedUser.FirstName || ' ' || AssignedUser.LastName as AssignedUserName,\n" +
                              "AssignedUser.CompanyID as AssignedCompanyID,\n" +
                              "Asset.Code as AssetCode,\n" +
                              "Asset.Code as MaterialAssetCode,\n" +
                              "Asset.Name as AssetName,\n" +
                              "CapitalWork.Name as CapitalWorkName,\n" +
                              "AssetType.Prefix as AssetTypePrefix,\n" +
                              "AssetType.ForegroundColour as AssetTypeForegroundColour,\n" +
                              "AssetType.BackgroundColour as AssetTypeBackgroundColour,\n" +
                              "Unit.Name as UnitName,\n" +
                              "HoldPointPassedUser.FirstName || ' ' || HoldPointPassedUser.LastName as HoldPointPassedUserName,\n" +
                              "CapitalWorkTask.Carriageway,\n" +
                              "CapitalWorkTask.FromTDI,\n" +
                              "CapitalWorkTask.ToTDI,\n" +
                              "AsBinary(CapitalWorkTask.Location) as LocationWkb,\n" +
                              $"(select sum(ifNull(TimesheetItem.Quantity, 0)) \n" +
                                  "from TimesheetItem \n" +
                                  "inner join Timesheet on TimesheetItem.TimesheetID = Timesheet._id \n" +
                                  "inner join TimesheetType on TimesheetItem.TimesheetTypeID=TimesheetType._id\n" +
                                  $"where Timesheet.Status={(int) DatabaseValue.Status.Active} and Timesheet.SourceTableName='CapitalWorkTask' and Timesheet.SourceTableID=CapitalWorkTask._id and TimesheetType.Type={(int) DatabaseValue.TimesheetTypeType.Quantity}) as CompletedQuantity,\n" +
                              $"(select exists(select TimesheetType._id from TimesheetType where Status={(int) DatabaseValue.Status.Active} and Type={(int) DatabaseValue.TimesheetTypeType.Quantity} and Display & {(int) DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask} != 0 and CompanyID=CapitalWorkType.CompanyID)) as TimesheetHasQuantity,\n" +
                              "CapitalWork.ContractID,\n" +
                              "Contract.RegionID\n" +
                              $"{(filter.ContainerInspectionID.HasValue ? ", CustomModuleLink.SortOrder ContainerSortOrder" : "")} " + 
                              "from CapitalWorkTask\n" +
                              "left outer join SystemUser AssignedUser on CapitalWorkTask.AssignedUserID=AssignedUser._id  \n" +
                              "left outer join Company AssignedCompany on AssignedUser.CompanyID=AssignedCompany._id  \n" +
                              "left outer join Asset on CapitalWorkTask.AssetID=Asset._id\n" +
                              "left outer join AssetType on Asset.AssetTypeID=AssetType._id\n" +
                              "left outer join Unit on CapitalWorkTask.UnitID=Unit._id\n" +
                              "left outer join SystemUser HoldPointPassedUser on CapitalWorkTask.HoldPointPassedUserID=HoldPointPassedUser._id\n" +
                              "left outer join CapitalWork on CapitalWorkTask.CapitalWorkID=CapitalWork._id\n" +
                              "left outer join Contract on CapitalWork.ContractID=Contract._id\n" +
                              "left outer join CapitalWorkType on CapitalWork.CapitalWorkTypeID=CapitalWorkType._id\n" +
                              $"{(filter.ContainerInspectionID.HasValue ? $"left outer join CustomModuleLink on CustomModuleLink.SourceTableName = 'CapitalWorkTask' and CustomModuleLink.SourceTableID = CapitalWorkTask._id and CustomModuleLink.Status={(int) DatabaseValue.Status.Active}" : "")} \n" +
                              $"{filter.Joins()}\n" +
                              $"where CapitalWorkTask.Status<>{(int) DatabaseValue.Status.Deleted}\n" +
                              $"{filter.Where()}\n" +
                              "order by CapitalWorkTask.SortOrder asc, CapitalWorkTask._id asc");
            // No arguments are passed, so every filter value has to be written into the SQL text
            // by Joins() and Where().
            return await _capitalWorkTaskListItemRepository.ExecuteQuery(query);
        }

        /// <summary>
        /// Uses the same select list and fixed joins as the ICapitalWorkTasksFilter overload, but
        /// picks rows with the job-and-capital-work filter.
        /// </summary>
        public async Task<List<CapitalWorkTaskListItem>> GetCapitalWorkTasks(DataServices.JobList.JobAndCapitalWorkFilter filter)
        {
            // BuildCapitalWorkJoins() comes after the fixed joins, so it can refer to their
            // aliases, such as CapitalWork. BuildCapitalWorksWhereClause(true) is placed straight
            // after the literal 'and', so its result is used as a single condition combined with
            // the deleted-status test.
            var query = string.Format(
                "select CapitalWorkTask.*,\n" +
                              "AssignedCompany.Abbreviation as AssignedCompanyAbbreviation,\n" +
                              "AssignedUser.FirstName || ' ' || AssignedUser.LastName as AssignedUserName,\n" +
                              "AssignedUser.CompanyID as AssignedCompanyID,\n" +
                              "Asset.Code as AssetCode,\n" +
                              "Asset.Code as MaterialAssetCode,\n" +
                              "Asset.Name as AssetName,\n" +
                              "CapitalWork.Name as CapitalWorkName,\n" +
                              "AssetType.Prefix as AssetTypePrefix,\n" +
                              "AssetType.ForegroundColour as AssetTypeForegroundColour,\n" +
                              "AssetType.BackgroundColour as AssetTypeBackgroundColour,\n" +
                              "Unit.Name as UnitName,\n" +
                              "HoldPointPassedUser.FirstName || ' ' || HoldPointPassedUser.LastName as HoldPointPassedUserName,\n" +
                              "CapitalWorkTask.Carriageway,\n" +
                              "CapitalWorkTask.FromTDI,\n" +
                              "CapitalWorkTask.ToTDI,\n" +
                              "AsBinary(CapitalWorkTask.Location) as LocationWkb,\n" +
                              $"(select sum(ifNull(TimesheetItem.Quantity, 0)) \n" +
                                  "from TimesheetItem \n" +
                                  "inner join Timesheet on TimesheetItem.TimesheetID = Timesheet._id \n" +
                                  "inner join TimesheetType on TimesheetItem.TimesheetTypeID=TimesheetType._id\n" +
                                  $"where Timesheet.Status={(int) DatabaseValue.Status.Active} and Timesheet.SourceTableName='CapitalWorkTask' and Timesheet.SourceTableID=CapitalWorkTask._id and TimesheetType.Type={(int) DatabaseValue.TimesheetTypeType.Quantity}) as CompletedQuantity,\n" +
                              $"(select exists(select TimesheetType._id from TimesheetType where Status={(int) DatabaseValue.Status.Active} " +
                                        $"and Type={(int) DatabaseValue.TimesheetTypeType.Quantity} and Display & {(int) DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask} != 0 and CompanyID=CapitalWorkType.CompanyID)) " +
                                   "as TimesheetHasQuantity,\n" +
                              "CapitalWork.ContractID,\n" +
                              "Contract.RegionID\n" +
                              $"{(filter.ContainerInspectionID.HasValue ? ", CustomModuleLink.SortOrder ContainerSortOrder" : "")} " + 
                              "from CapitalWorkTask\n" +
                              "left outer join SystemUser AssignedUser on CapitalWorkTask.AssignedUserID=AssignedUser._id  \n" +
                              "left outer join Company AssignedCompany on AssignedUser.CompanyID=AssignedCompany._id  \n" +
                              "left outer join Asset on CapitalWorkTask.AssetID=Asset._id\n" +
                              "left outer join AssetType on Asset.AssetTypeID=AssetType._id\n" +
                              "left outer join Unit on CapitalWorkTask.UnitID=Unit._id\n" +
                              "left outer join SystemUser HoldPointPassedUser on CapitalWorkTask.HoldPointPassedUserID=HoldPointPassedUser._id\n" +
                              "left outer join CapitalWork on CapitalWorkTask.CapitalWorkID=CapitalWork._id\n" +
                              "left outer join Contract on CapitalWork.ContractID=Contract._id\n" +
                              "left outer join CapitalWorkType on CapitalWork.CapitalWorkTypeID=CapitalWorkType._id\n" +
                              $"{(filter.ContainerInspectionID.HasValue ? $"left outer join CustomModuleLink on CustomModuleLink.SourceTableName = 'CapitalWorkTask' and CustomModuleLink.SourceTableID = CapitalWorkTask._id and CustomModuleLink.Status={(int) DatabaseValue.Status.Active}" : "")} \n" +
                              $"{filter.BuildCapitalWorkJoins()}\n" +
                              $"where CapitalWorkTask.Status<>{(int) DatabaseValue.Status.Deleted}\n" +
                              $"and {filter.BuildCapitalWorksWhereClause(true)}\n" +
                              "order by CapitalWorkTask.SortOrder asc, CapitalWorkTask._id asc");
                              
            // As in the other filter overload, no arguments are passed, so every value must
            // already be written into the SQL text.
            return await _capitalWorkTaskListItemRepository.ExecuteQuery(query);
        }

        /// <summary>
        /// Shortcut for all non-deleted tasks of one capital work. Only CapitalWorkId is set, so no
        /// container join, supervisor join or exclusion condition is added.
        /// </summary>
        public async Task<List<CapitalWorkTaskListItem>> GetTasksForCapitalWorkList(int capitalWorkID)
        {
            return await GetCapitalWorkTasks(new CapitalWorkTasksFilter(){CapitalWorkId = capitalWorkID});
        }
    }
}
