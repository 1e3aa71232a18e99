/*
 * Command argument holding a dragged marker's view model and its new coordinate.
 */
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public class MarkerDraggedCommandArguments
    {
        public IMapItemViewModel ViewModel { get; set; }
        public Coordinate Coordinate { get; set; }
       
    }
}
