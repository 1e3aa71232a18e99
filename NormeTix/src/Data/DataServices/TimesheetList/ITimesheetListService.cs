/*
 * Declares paged retrieval of timesheet list rows matching a TimesheetFilter, given a page and
 * page size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetList
{
    public interface ITimesheetListService
    {
        Task<List<TimesheetListItem>> GetTimesheets(TimesheetFilter filter, int page, int pageSize);
    }
}
