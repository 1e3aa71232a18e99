using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Runs before a timesheet is saved and returns the records it is saved against; an empty list cancels the save.
    /// </summary>
    public delegate Task<List<ITableUploadable>> TimesheetPreSaveCallback();
}
