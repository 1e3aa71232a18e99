using System.Drawing;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// An inspection shown on the map; the map view colours and labels its marker from these.
    /// </summary>
    public interface IInspectionMapItemViewModel
    {
        int? InspectionID { get; }
        int InspectionGroupID { get; }
        InspectionStatus InspectionStatus { get; }
        Color StatusColour { get; }
        string AssetTypePrefix { get; }
        bool Draggable { get; }
        MapMarkerType MarkerType { get; }
    }
}
