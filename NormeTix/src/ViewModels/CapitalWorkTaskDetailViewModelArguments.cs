/*
 * Carries the values handed to the capital work task detail view model when navigating to it.
 */
using System.Collections.Generic;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskDetailViewModelArguments
    {
        /// <summary>
        /// Stored separately from CapitalWorkTask; nothing here keeps the two consistent.
        /// </summary>
        public int CapitalWorkTaskID { get; set; }
        public CapitalWorkTaskWithWkb CapitalWorkTask { get; set; }
        public CapitalWorkWithWkb CapitalWork { get; set; }
        public List<TimesheetTypeWithCompany> TimesheetTypes { get; set; }
    }
}
