/*
 * Plain settable data holder for IMapItemViewModel. It carries identifiers, colour, a geometry or
 * a location list, marker type, z-order and an optional async tap callback.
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
    public class BasicMapItemViewModel : IMapItemViewModel
    {
        public string MapUniqueId { get; set; }

        public int? MapId { get; set; }

        public Color? Colour { get; set; }

        public Geometry LocationGeometry { get; set; }

        public List<MapLocation> Locations { get; set; }

        public bool Draggable { get; set; }

        public DateTime? Date { get; set; }

        public MapMarkerType MarkerType { get; set; }

        public float ZIndex { get; set; }

        /// <summary>
        /// Optional callback, left null unless assigned.
        /// </summary>
        public Func<Task> TapActionAsync { get; set; }

        public bool ShowMarkerOnMap { get; set; }

        /// <summary>
        /// Unlike every other member, this starts true, so items are tappable unless told
        /// otherwise.
        /// </summary>
        public bool TappableOnMap { get; set; } = true;

        public bool Hidden { get; set; }
    }
}
