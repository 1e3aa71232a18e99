using System;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// An inspection screen that holds tasks; its tasks follow its status.
    /// </summary>
    public interface IInspectionTasksHandler
    {
        event EventHandler<StatusChangedEventArgs> StatusChanged;
        InspectionStatus UIInspectionStatus { get; }
        DatabaseValue.InspectionTypeCategory? InspectionTypeCategory { get; }
    }
}
