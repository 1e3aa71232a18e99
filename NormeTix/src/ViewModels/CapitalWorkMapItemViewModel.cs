/*
 * Carries everything a map needs to show one capital work item: ids, name, colour, geometry and
 * locations, marker settings and an async tap handler, all as plain settable properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.ViewLogic.Enumerations;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public class CapitalWorkMapItemViewModel : IMapItemViewModel, IJobMapItemViewModel
    {
        public string MapUniqueId { get; set; }
        public int? MapId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Alias of Colour; reading or setting either one uses the same value.
        /// </summary>
        public Color? CapitalWorkBackColour
        {
            get { return Colour; }
            set { Colour = value; }
        }

        public Color? Colour { get; set; }
        public Geometry LocationGeometry { get; set; }

        public List<MapLocation> Locations { get; set; }
        public bool Draggable { get; set; }
        public DateTime? Date { get; set; }

        public MapMarkerType MarkerType { get; set; }
        public float ZIndex { get; set; }
        public Func<Task> TapActionAsync { get; set; }

        public bool ShowMarkerOnMap { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Items respond to taps unless this is set to false.
        /// </summary>
        public bool TappableOnMap { get; set; } = true;

        /// <summary>
        /// Returns Name, so an item without a name gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
