/*
 * Lists active items of active workflows whose id is stored as the value of an active contract
 * setting, optionally only for settings whose name starts with one of the given prefixes.
 */
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;
using System.Linq;

namespace NormeTix.Data.DataServices
{
    public class WorkflowItemService: IWorkflowItemService
    {
        public WorkflowItemService(IWritableRepositoryAsync<WorkflowItem> repository)
        {
            Repository = repository;
        }
        public async Task<List<WorkflowItem>> GetWorkflowItems(List<string> contractSettingPrefixes)
        {
            // Each prefix adds one "Name like ? || '%'" test, and the prefixes are bound to the
            // placeholders in the same order. For example, ["A", "B"] gives "and (Name like ? ||
            // '%' or Name like ? || '%')". An empty list adds no name test, so any active setting
            // whose value matches counts.
            string extraWhere = string.Join(" or ", contractSettingPrefixes.Select(str => "Name like ? || '%'")??new List<string>());
            if(!string.IsNullOrWhiteSpace(extraWhere))
                extraWhere = $"and ({extraWhere})";
            string sql = $"select WorkflowItem.* from WorkflowItem " +
                "inner join Workflow on WorkflowItem.WorkflowID = Workflow._id " +
                $"where Workflow.Status = {(int)DatabaseValue.Status.Active} and WorkflowItem.Status = {(int)DatabaseValue.Status.Active} " +
                $"and exists (select _id from ContractSetting where Status={(int)DatabaseValue.Status.Active} and cast(Value as int)=Workflow._id {extraWhere}) " +
                "order by WorkflowItem.Name";
            return await Repository.ExecuteQuery(sql, contractSettingPrefixes.Cast<object>().ToArray());
        }


        public IWritableRepositoryAsync<WorkflowItem> Repository { get; set; }
    }
}
