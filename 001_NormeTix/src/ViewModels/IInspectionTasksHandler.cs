using System;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// An inspection that owns task view models: they read its status and category to decide what may be edited.
    /// </summary>
    public interface IInspectionTasksHandler
    {
        event EventHandler<StatusChangedEventArgs> StatusChanged;
        InspectionStatus UIInspectionStatus { get; }
        DatabaseValue.InspectionTypeCategory? InspectionTypeCategory { get; set; }
    }
}
