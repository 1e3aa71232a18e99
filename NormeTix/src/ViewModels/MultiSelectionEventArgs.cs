/*
 * Event data saying whether a map item is now selected or deselected.
 */
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class MultiSelectionEventArgs : System.EventArgs
    {
        public IMapItemViewModel SelectedMapItem { get; set; }
        public bool Selected { get; set; }
    }
}
