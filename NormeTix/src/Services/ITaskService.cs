/*
 * Validates task group view models into a TaskValidation; onlyCheckValidNumericValues defaults to
 * false.
 */
using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.ViewModels;

namespace NormeTix.Services
{
    public interface ITaskService
    {
        TaskValidation ValidateTasks(ICollection<TaskGroupViewModel> taskGroups, bool onlyCheckValidNumericValues = false);
    }

}
