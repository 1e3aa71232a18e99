/*
 * Event data naming a changed map item view model and its list key.
 */
using System;

namespace NormeTix.ViewModels
{
    public class MapItemUpdatedEventArgs : System.EventArgs
    {
        public string ListKey { get; set; }
        public IMapItemViewModel ViewModel { get; set; }
    }
}
