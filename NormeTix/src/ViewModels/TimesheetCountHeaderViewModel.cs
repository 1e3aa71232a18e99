/*
 * Holds a section header row's label and optional tap command for a timesheet count list.
 */
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class TimesheetCountHeaderViewModel : ITimesheetCountViewModel
    {
        public string Section { get; set; }

        public ICommand TapAction { get; set; }
    }
}
