/*
 * Contract for anything drawn on the map: where it sits, as a geometry or a list of locations,
 * which marker it uses, its stacking order, whether it is shown or tappable, and what a tap runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.ViewLogic.Enumerations;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Anything the map draws.
    /// </summary>
    public interface IMapItemViewModel
    {
        string MapUniqueId { get; }
        int? MapId { get; set; }
        Geometry LocationGeometry { get; set; }
        List<MapLocation> Locations { get; set; }
        MapMarkerType MarkerType { get; }
        DateTime? Date { get; }
        Func<Task> TapActionAsync { get; set; }
        bool ShowMarkerOnMap { get; set; }
        bool TappableOnMap { get; }
        float ZIndex { get; }
        bool Hidden { get; }
    }
}
