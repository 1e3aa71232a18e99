using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Runs when the timesheet screen closes after a save.
    /// </summary>
    public delegate Task TimesheetCloseCallback();
}
