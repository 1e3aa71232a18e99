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
        int? MapId { get; }
        Geometry LocationGeometry { get; }
        List<MapLocation> Locations { get; }
        MapMarkerType MarkerType { get; }
        DateTime? Date { get; }
        Func<Task> TapActionAsync { get; }
        bool ShowMarkerOnMap { get; }
        bool TappableOnMap { get; }
    }
}
