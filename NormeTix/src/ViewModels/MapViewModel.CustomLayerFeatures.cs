/*
 * Loads stored GeoJSON layer files into styled features for the map and for tracking, and finds
 * which tracked features lie near the device's current location. Loading fills
 * _customMapLayersForMap and _customMapLayersForTracking. Matching reads the tracking list and
 * replaces MatchingFeaturesObservable with what it finds. Each matching run cancels the previous
 * run's TaskCancel under a lock, so a superseded run stops at its next check instead of
 * publishing. Map loading adds to a shared element count that is checked against a limit, so the
 * order in which layers load decides which ones get left off.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NormeTix.LocalModels;
using Color = System.Drawing.Color;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        /// <summary>
        /// Matches the current location against every tracked layer and publishes the combined list
        /// once, after all layers have been checked.
        /// </summary>
        private async Task FindMatchingCustomLayerFeatures()
        {
            _crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(FindMatchingCustomLayerFeatures)}",
                new List<string> { nameof(MapViewModel), nameof(OnLocationMessage) });

            await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(FindMatchingCustomLayerFeatures)}", LogKeyList);

            // With nothing to track, clearing stops stale matches from an earlier run staying on
            // screen.
            if (_customMapLayersForTracking.IsNullOrEmpty())
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, no layers for tracking", LogKeyList);

                MatchingFeaturesObservable.Clear();

                return;
            }

            var taskCancel = new TaskCancel();

            // Swapping the token under the lock cancels whichever run is in flight, so two
            // overlapping calls cannot both keep running as the latest.
            lock (_findCustomLayersLocker)
            {
                _findCustomLayersCancel?.Cancel();
                _findCustomLayersCancel = taskCancel;
            }

            // Results build up in this local list and reach the bound collection only once, in a
            // single replace.
            var matches = new List<StyledFeatureViewModel>();

            // This return comes after the token swap, so an older run is still cancelled and the
            // list is emptied.
            if (_locationTrackingService.CurrentLocation?.Coordinates?.Longitude == null ||
                _locationTrackingService.CurrentLocation?.Coordinates?.Latitude == null)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, current location is null", LogKeyList);

                MatchingFeaturesObservable.Clear();

                return;
            }

            // NetTopologySuite points take X then Y, so longitude goes first.
            var currentPoint = new BufferedPoint(new Point(_locationTrackingService.CurrentLocation.Coordinates.Longitude,
                _locationTrackingService.CurrentLocation.Coordinates.Latitude), 8);

            if (App.LogLevel <= (int)LogLevel.Verbose)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, current point {currentPoint.Geometry}", LogKeyList);
            }

            // The per-layer matching runs off the calling thread.
            await Task.Run(async () =>
            {
                foreach (var customLayer in _customMapLayersForTracking)
                {
                    // Cancellation is only checked between layers, so the layer in progress always
                    // finishes its match first.
                    if (taskCancel.Cancelled)
                    {
                        await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                            $"FindMatchingCustomLayerFeatures, cancelled during loop for {customLayer.CustomMapLayer.Name}", LogKeyList);

                        return;
                    }

                    var matchingFeatures = await customLayer.MatchingFeatures(currentPoint);

                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"{nameof(FindMatchingCustomLayerFeatures)}, loop for {customLayer.CustomMapLayer.Name}, {matchingFeatures.Count} matching features found",
                        LogKeyList);

                    matches.AddRange(matchingFeatures);
                }

                // This second check stops a run that was cancelled during its last layer from
                // overwriting newer results.
                if (taskCancel.Cancelled)
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        "FindMatchingCustomLayerFeatures, cancelled after loop", LogKeyList);

                    return;
                }

                MatchingFeaturesObservable.ReplaceWith(matches);

                // ShowMatchingFeatures is raised explicitly after the replace so its bindings
                // re-read it.
                await RaisePropertyChanged(() => ShowMatchingFeatures);

                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, MatchingFeatures replaced with {matches.Count} matches found",
                    LogKeyList);
            });
        }

        /// <summary>
        /// Reads one stored GeoJSON layer file into styled features. The layer goes on the map when
        /// it is selected for it and fits within the element limit, and into tracking when it is
        /// selected for tracking.
        /// </summary>
        private async Task LoadCustomLayerForMapOrTracking(CustomMapLayer customLayer, List<CustomMapLayerConditionalStyling> customLayerStyling,
            bool selectedForMap, bool selectedForTracking, List<string> tooManyElementsList, TaskCancel taskCancel)
        {
            // The file is named after the layer id plus the extension of Source, so id "abc" with
            // source "x.geojson" reads "abc.geojson".
            var fullPath = _fileSystem.Path.Combine(_fileService.LayersFolder, $"{customLayer._id}{_fileSystem.Path.GetExtension(customLayer.Source)}");
            // If the file is missing, the layer is skipped and added to neither list.
            if (!_fileSystem.File.Exists(fullPath))
            {
                return;
            }

            var features = await Task.Run(() => new GeoJsonReader().Read<FeatureCollection>(_fileSystem.File.ReadAllText(fullPath)));
            // This check runs after parsing and before any shared list or counter is changed.
            if (taskCancel.Cancelled)
            {
                return;
            }

            var defaultColour = customLayer.FeatureColour != null ? ColorConverters.FromHex(customLayer.FeatureColour) : (Color?)null;
            // Each feature is given only the styling rows for this layer.
            var possibleStyling = customLayerStyling.Where(styling => styling.CustomMapLayerID == customLayer._id).ToList();
            var customLayerWithFeatures = new CustomMapLayerWithFeatures(_logService)
            {
                CustomMapLayer = customLayer,
                Features = features.Select(feature => new StyledFeatureViewModel(feature, customLayer, possibleStyling, defaultColour, _navigationService)).ToList()
            };

            // If the count were 4000 with a limit of 5000, a 2000-feature layer gives 6000, so it
            // is reported by name and left off the map.
            if (selectedForMap && _customMapLayerElementCount + features.Count > CustomMapLayerElementLimit)
            {
                tooManyElementsList.Add(customLayer.Name);
                selectedForMap = false;
            }

            if (selectedForMap)
            {
                _customMapLayerElementCount += features.Count;
                // All five range bands use the first feature's main colour, or NormeTixGreen when
                // the layer has no features.
                var colour = customLayerWithFeatures.Features.FirstOrDefault()?.MainStylingColour ?? Colour.NormeTixGreen;
                await AddItemsForKey($"{MapLayersKey}-{customLayer._id}-{MapName}", customLayerWithFeatures.Features, true, false,
                    new List<int> { 10, 20, CurrentAssetMaxRange, 100, 1000 },
                    new List<Color> { colour, colour, colour, colour, colour }, false, false, taskCancel);
                _customMapLayersForMap.Add(customLayerWithFeatures);
            }

            if (selectedForTracking)
            {
                // Tracking does not depend on the element limit, so a layer that was left off the
                // map can still be tracked.
                _customMapLayersForTracking.Add(customLayerWithFeatures);
            }
        }
    }
}
