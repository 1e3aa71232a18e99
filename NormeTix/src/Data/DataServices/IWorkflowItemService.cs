/*
 * Declares a writable repository for workflow items and a lookup of items from a list of setting
 * prefixes.
 */
using System.Collections.Generic;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices
{
    public interface IWorkflowItemService
    {
        IWritableRepositoryAsync<WorkflowItem> Repository { get; set; }
        Task<List<WorkflowItem>> GetWorkflowItems(List<string> contractSettingPrefixes);
    }
}
