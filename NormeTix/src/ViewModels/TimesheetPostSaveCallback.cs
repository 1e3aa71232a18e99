using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Runs after a timesheet has been saved.
    /// </summary>
    public delegate Task TimesheetPostSaveCallback();
}
