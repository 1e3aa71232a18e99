/*
 * Event data for a map selection, carrying the tapped coordinates and the selected map item view
 * model.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using NormeTix.Models;
using MvvmCross.Plugin.Location;

namespace NormeTix.ViewModels
{
    public class MapItemSelectedEventArgs : System.EventArgs
    {
        public MvxCoordinates CoordinatesTapped { get; set; }
        public IMapItemViewModel SelectedMapItem { get; set; }
    }
}
