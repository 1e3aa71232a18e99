/*
 * Declares timesheet-item reads that all take the same ITimesheetItemFilter: a list, the most
 * recent item, a decimal quantity sum and TimesheetItemSum rows. Writes go through the get-only
 * Repository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetItems
{
    public interface ITimesheetItemService
    {
        IWritableRepositoryAsync<TimesheetItem> Repository { get; }
        Task<List<TimesheetItem>> GetList(ITimesheetItemFilter filter);
        Task<TimesheetItem> GetMostRecent(ITimesheetItemFilter filter);
        Task<decimal> GetQuantitySum(ITimesheetItemFilter filter);
        Task<List<TimesheetItemSum>> GetTimesheetItemSums(ITimesheetItemFilter filter);
    }
}
