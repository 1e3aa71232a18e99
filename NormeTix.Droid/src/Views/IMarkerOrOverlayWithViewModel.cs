using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using NormeTix.ViewModels;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// A marker or a shape on the map, with the view model it shows.
    /// </summary>
    interface IMarkerOrOverlayWithViewModel
    {
        IMapItemViewModel ViewModel { get; }
        Marker Marker { get; }
        GoogleMap Map { get; }
        string UniqueID { get; }
        void AddToMap(GoogleMap map);
        void Remove();
    }
}
