using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// A row of the dashboard's timesheet card: a section header or a count.
    /// </summary>
    public interface ITimesheetCountViewModel
    {
        ICommand TapAction { get; set; }
    }
}
