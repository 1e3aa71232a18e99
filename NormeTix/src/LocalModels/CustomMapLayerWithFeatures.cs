/*
 * Pairs a custom map layer with its feature view models and finds the features touched by a
 * buffered point. A feature matches if its single LocationGeometry intersects the buffer or any
 * entry in its Locations does. Only matching features have LoadDetails(false) called on them
 * before the list is returned. Any exception is logged as critical, with the buffer WKT, layer ID,
 * feature count and last sync host, and the result is an empty list.
 */
using NormeTix.Models;
using NormeTix.ViewModels;
using NormeTix.Extensions;
using MvvmCross;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Services;

namespace NormeTix.LocalModels
{
    public class CustomMapLayerWithFeatures
    {
        private readonly ILogService _logService;

        public CustomMapLayerWithFeatures(ILogService logService)
        {
            _logService = logService;
        }

        public CustomMapLayer CustomMapLayer { get; set; }
        public List<StyledFeatureViewModel> Features { get; set; }

        public async Task<List<StyledFeatureViewModel>> MatchingFeatures(BufferedPoint point)
        {
            try
            {
                // Features must be set before this runs; a null list throws here and ends in the
                // catch, which returns an empty list.
                var matchingFeatures = 
                    Features
                        .Where(feature =>
                            (feature.LocationGeometry != null && feature.LocationGeometry.Intersects(point.Geometry))
                            || (!feature.Locations.IsNullOrEmpty() && feature.Locations.Any(location => location.Geometry.Intersects(point.Geometry))))
                        .ToList();
                // Details are loaded only for the matches, not for every feature in the layer.
                matchingFeatures.ForEach(feature => feature.LoadDetails(false));
                return matchingFeatures;
            }
            catch (Exception e)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, $"CustomMapLayerWithFeatures", $"Unable to get matching features, geometry {point.Geometry?.AsText()}, CustomMapLayer {CustomMapLayer?._id}, {Features?.Count} features", e, fullSyncService.LastUsedHost);
                return new List<StyledFeatureViewModel>();
            }
        }
    }
}
