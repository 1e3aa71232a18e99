/*
 * Walks a collection of task groups and reports where the first invalid task is and why. Groups
 * are scanned in order and hidden ones are skipped. Each task is checked before its child tasks,
 * and a failing child is reported at its parent's index. GetInvalidMessage first checks the
 * numeric text and then whether a required task has a value, and HasValue picks the property to
 * test from the field type.
 */
using System.Collections.Generic;
using System.Linq;
using NormeTix.Models;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    /// <summary>
    /// Checks the visible tasks, and their child tasks, in order and reports the first one whose
    /// number does not parse or, unless only numbers are checked, that is required but empty.
    /// </summary>
    public class TaskService : ITaskService
    {
        public TaskValidation ValidateTasks(ICollection<TaskGroupViewModel> taskGroups, bool onlyCheckValidNumericValues = false)
        {
            // Every group is counted, hidden ones included, so the reported index matches the
            // position in the caller's collection. Every task in a visible group is counted too,
            // hidden tasks included.
            var groupIndex = 0;
            // A null collection is treated as empty and gives a valid result.
            foreach (var taskGroup in taskGroups ?? new List<TaskGroupViewModel>())
            {
                if (taskGroup.GroupVisible)
                {
                    var taskIndex = 0;
                    foreach (var task in taskGroup.Tasks)
                    {
                        // Children are checked only when the parent passes, and FirstOrDefault
                        // stops at the first failing child. A null ChildTasks gives null, which
                        // means no error.
                        var invalidMessage = GetInvalidMessage(task, onlyCheckValidNumericValues)
                            ?? task.ChildTasks?.Select(child => GetInvalidMessage(child, onlyCheckValidNumericValues)).FirstOrDefault(message => message != null);

                        if (invalidMessage != null)
                        {
                            return new TaskValidation
                            {
                                Valid = false,
                                InvalidGroupIndex = groupIndex,
                                InvalidTaskIndex = taskIndex,
                                InvalidMessage = invalidMessage
                            };
                        }

                        taskIndex++;
                    }
                }

                groupIndex++;
            }

            return new TaskValidation { Valid = true };
        }

        private static string GetInvalidMessage(TaskViewModel task, bool onlyCheckValidNumericValues)
        {
            if (!task.TaskVisible)
                return null;

            // Text such as "1.2.3" leaves CustomNumber at its last good value, so the text itself
            // is checked.
            if (task.FieldType == TaskFieldType.Number && !string.IsNullOrWhiteSpace(task.CustomNumberString)
                && task.CustomNumberString.Trim() != "-" && !decimal.TryParse(task.CustomNumberString, out _))
                return $"Please enter a valid number for {task.TaskName}";

            // Blank text or a lone "-" passes the number check above and reaches this test, where
            // a required Number task still fails unless CustomNumber has a value. decimal.TryParse
            // follows the current culture's number format.
            if (onlyCheckValidNumericValues || !task.Required || HasValue(task))
                return null;

            return $"Please complete {task.TaskName}";
        }

        private static bool HasValue(TaskViewModel task)
        {
            // Each field type reads its own property. Types not listed here count as filled, so a
            // required task of another type never fails.
            switch (task.FieldType)
            {
                case TaskFieldType.Bit:
                    return task.CustomBit.HasValue;
                case TaskFieldType.BitNullable:
                    // BitNullable reads the Action's CustomNumber rather than CustomBit, and a
                    // missing Action counts as empty.
                    return task.Action?.CustomNumber != null;
                case TaskFieldType.Datetime:
                    return task.CustomDate.HasValue;
                case TaskFieldType.Number:
                    return task.CustomNumber.HasValue;
                case TaskFieldType.String:
                case TaskFieldType.Location:
                    return !string.IsNullOrWhiteSpace(task.CustomText);
                case TaskFieldType.SingleSelectDropDown:
                case TaskFieldType.SingleSelectDropdownWithText:
                    return task.SelectedReferenceItem != null;
                case TaskFieldType.MultiSelectDropDown:
                    // A multi-select counts as filled when at least one item is checked. A null
                    // list counts as empty.
                    return task.ReferenceItems?.Any(ri => ri.Checked) ?? false;
                default:
                    return true;
            }
        }
    }
}
