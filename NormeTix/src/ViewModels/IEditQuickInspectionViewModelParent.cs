using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The inspection a quick inspection belongs to.
    /// </summary>
    public interface IEditQuickInspectionViewModelParent
    {
        Inspection Inspection { get; }
        bool InspectionCompleted { get; }
        InspectionStatus UIInspectionStatus { get; }
        DatabaseValue.Carriageway? Direction { get; }
    }
}
