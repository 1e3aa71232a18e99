/*
 * Groups four lists (timesheets, their items, timesheet type view models and company rates) into
 * one result object.
 */
using NormeTix.Models;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class TimesheetSaveResult
    {
        public List<Timesheet> Timesheets { get; } = new List<Timesheet>();
        public List<TimesheetItem> TimesheetItems { get; } = new List<TimesheetItem>();
        public List<TimesheetTypeViewModel> TimesheetTypes { get; } = new List<TimesheetTypeViewModel>();

        /// <summary>
        /// Unlike the other three lists, this one has a setter, so the whole list can be replaced.
        /// </summary>
        public List<CompanyRate> CompanyRates { get; set; } = new List<CompanyRate>();
    }
}
