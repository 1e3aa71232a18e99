/*
 * Declares a service that loads capital work task list items: one by capital work ID with an
 * optional container inspection, lists through either of two filter types, and the tasks of one
 * capital work.
 */
using NormeTix.Data.DataServices.JobList;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CapitalWorkTasks
{
    public interface ICapitalWorkTaskService
    {
        Task<CapitalWorkTaskListItem> GetCapitalWorkTask(int capitalWorkID, int? containerInspectionID = null);

        Task<List<CapitalWorkTaskListItem>> GetCapitalWorkTasks(ICapitalWorkTasksFilter filter);

        Task<List<CapitalWorkTaskListItem>> GetCapitalWorkTasks(JobAndCapitalWorkFilter filter);

        Task<List<CapitalWorkTaskListItem>> GetTasksForCapitalWorkList(int capitalWorkID);
    }
}
