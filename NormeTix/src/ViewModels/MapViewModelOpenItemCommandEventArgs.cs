/*
 * Event data naming the map item view model to open.
 */
using System;

namespace NormeTix.ViewModels
{
    public class MapViewModelOpenItemCommandEventArgs : EventArgs
    {
        public IMapItemViewModel ViewModel { get; set; }
    }
}
