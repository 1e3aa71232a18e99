using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// A map item that lies along a road on one carriageway.
    /// </summary>
    public interface ILinearMapItemViewModel
    {
        Carriageway? Carriageway { get; }
        Geometry LocationGeometry { get; }
    }
}
