/*
 * A plain data holder that the map draws for a job: identity, geometry and locations, marker and
 * activity styling, and drag, edit, visibility and disabled flags. It exposes all of these through
 * the two map item interfaces it implements.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using JobType = NormeTix.Models.JobType;

namespace NormeTix.ViewModels
{
    public class EditJobMapItemViewModel : IMapItemViewModel, ILinearMapItemViewModel
    {
        public string MapUniqueId { get; set; }
        public int? MapId { get; set; }
        public Geometry LocationGeometry { get; set; }
        public List<MapLocation> Locations { get; set; }

        /// <summary>
        /// Always reads false, and the setter discards its value, so these items can never be made
        /// tappable through this property.
        /// </summary>
        public bool TappableOnMap
        {
            get => false;
            set { }
        }

        public bool Draggable { get; set; }
        public bool EditMode { get; set; }
        public MapMarkerType MarkerType { get; set; }
        public Carriageway? Carriageway { get; set; }
        public DateTime? Date { get; set; }
        public float ZIndex { get; set; }
        public Func<Task> TapActionAsync { get; set; }
        public string ActivityMarkerText { get; set; }
        public string ActivityMarkerBackColour { get; set; }
        public string ActivityMarkerForeColour { get; set; }
        public JobActivityType? ActivityType { get; set; }
        public JobType JobType { get; set; }
        public bool IsDisabled { get; set; }
        public bool ShowMarkerOnMap { get; set; }
        public bool Hidden { get; set; }
    }
}
