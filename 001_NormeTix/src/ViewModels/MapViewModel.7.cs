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

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        /// <summary>
        /// Collects the tracked features near the current position from every tracking layer and
        /// publishes them together.
        /// </summary>
        private async Task FindMatchingCustomLayerFeatures()
        {
            _crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(FindMatchingCustomLayerFeatures)}",
                new List<string> { nameof(MapViewModel), nameof(OnLocationMessage) });

            await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(FindMatchingCustomLayerFeatures)}", LogKeyList);

            // With no tracked layers any earlier matches are stale, so the list is emptied before
            // returning.
            if (_customMapLayersForTracking.IsNullOrEmpty())
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, no layers for tracking", LogKeyList);

                MatchingFeaturesObservable.Clear();

                return;
            }

            // Each call makes its own token and cancels the one before it under the lock, so when
            // location updates overlap only the newest search publishes its results.
            var taskCancel = new TaskCancel();

            lock (_findCustomLayersLocker)
            {
                _findCustomLayersCancel?.Cancel();
                _findCustomLayersCancel = taskCancel;
            }

            var matches = new List<StyledFeatureViewModel>();

            // Without a current position there is nothing to measure against, so the list is
            // cleared rather than left showing matches for an earlier location.
            if (_locationTrackingService.CurrentLocation?.Coordinates?.Longitude == null ||
                _locationTrackingService.CurrentLocation?.Coordinates?.Latitude == null)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, current location is null", LogKeyList);

                MatchingFeaturesObservable.Clear();

                return;
            }

            // The position is passed as longitude then latitude, which is the X then Y order the
            // point expects; 8 is the buffer size handed to BufferedPoint.
            var currentPoint = new BufferedPoint(new Point(_locationTrackingService.CurrentLocation.Coordinates.Longitude,
                _locationTrackingService.CurrentLocation.Coordinates.Latitude), 8);

            // The point is only written out when the log level is at Trivial or lower, which keeps
            // routine logs smaller.
            if (App.LogLevel <= Severity.Trivial)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, current point {currentPoint.Geometry}", LogKeyList);
            }

            await Task.Run(async () =>
            {
                foreach (var customLayer in _customMapLayersForTracking)
                {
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

                // Cancellation is checked again after the loop because a newer search may have
                // started while the last layer was being matched.
                if (taskCancel.Cancelled)
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        "FindMatchingCustomLayerFeatures, cancelled after loop", LogKeyList);

                    return;
                }

                // The cancellation check just above keeps a run that has been superseded from
                // overwriting the newer results.
                MatchingFeaturesObservable.ReplaceWith(matches);

                await RaisePropertyChanged(() => ShowMatchingFeatures);

                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(FindMatchingCustomLayerFeatures)}, MatchingFeatures replaced with {matches.Count} matches found",
                    LogKeyList);
            });
        }

        /// <summary>
        /// Reads one stored layer file and turns each feature into a styled pin. The layer is then
        /// added to the map when it fits within the element limit, and to tracking when it is
        /// selected for tracking.
        /// </summary>
        private async Task LoadCustomLayers(CustomMapLayer customLayer,
            List<CustomMapLayerConditionalStyling> customLayerPossibleStyling, TaskCancel taskCancel,
            bool selectedForMap, List<string> tooManyElementsList, bool selectedForTracking)
        {
            var customLayerKey = $"{MapLayersKey}-{customLayer._id}-{MapName}";

            var customLayerWithFeatures = new CustomMapLayerWithFeatures(_logService) { CustomMapLayer = customLayer };

            // The file is stored under the layer's id, using the extension of its original source.
            var fullPath = _fileSystem.Path.Combine(_fileService.LayersFolder,
                $"{customLayer._id}{_fileSystem.Path.GetExtension(customLayer.Source)}");

            if (taskCancel.Cancelled)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} cancelled during loop before file read", LogKeyList);

                return;
            }

            GeoJsonCollection featureCollection = null;
            List<GeoJsonShape> features = null;

            await Task.Run(() =>
            {
                featureCollection = _geoJsonSerialisationService.DeserializeJsonFile<GeoJsonCollection>(fullPath);
                features = featureCollection.Features;
            });

            await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                $"{nameof(LoadCustomLayers)} {customLayer.Name} file is read, {features.Count} features found", LogKeyList);

            if (taskCancel.Cancelled)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} cancelled during loop after file read", LogKeyList);

                return;
            }

            // The whole layer is checked against the limit. For example, with a limit of 1000 and
            // 900 elements already on the map, a 200-feature layer is turned away even though some
            // of its features would fit. It can still be added to tracking.
            if (selectedForMap && _customMapLayerElementCount + features.Count > CustomMapLayerElementLimit)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} {customLayer.Name} has too many elements to add to the map", LogKeyList);

                tooManyElementsList.Add(customLayer.Name);

                // Only the map step is switched off here; the features are still built below so
                // that tracking can use them.
                selectedForMap = false;
            }

            var defaultColour = customLayer.FeatureColour != null ? ColorConverters.FromHex(customLayer.FeatureColour) : (Color?)null;

            await Task.Run(() =>
            {
                _geoJsonSerialisationService.TransformToCurrentProjection(featureCollection);

                foreach (var feature in features)
                {
                    // Stopping here leaves only part of the layer's features built; the
                    // cancellation check after the loop keeps that partial layer from being added.
                    if (taskCancel.Cancelled)
                    {
                        break;
                    }

                    var geoJsonFeature = feature as GeoJsonFeature;

                    // Keys matching UkRegex are removed from the properties used for merging and
                    // condition evaluation, while Populate is still given the full attribute set.
                    var properties = geoJsonFeature?.Attributes.Where(a => !(a.Key is string key && Constants.UkRegex.IsMatch(key)))
                        .ToDictionary(p => p.Key,
                            p =>
                                p.Value.ConvertJsonSpecialIdTypes()) ?? new Dictionary<string, object>();

                    var additional = _questionnaireValueMergeService.MergeAdditionalData(typeof(GeoJsonFeatureForMap).FullName, properties, null) ?? new List<QuestionnaireValueMergeReference>();

                    var conditionalStylingInfo = new CustomMapLayerConditionalStyling { StylingColour = defaultColour };

                    // The rules are tried in list order and the first one whose conditions all
                    // hold decides the style, so the order of the rules decides the outcome.
                    var firstMatchingRule = customLayerPossibleStyling?
                        .FirstOrDefault(c =>
                            c.ConditionalWrappers.All(d => EvaluateCondition(properties, additional, d))
                        );

                    // Make sure that the colour (of the pin on the map) is not NormeTix Green - as it would blend in!
                    var systemColourOfPin = GetSystemColorOfPin(firstMatchingRule);
                    // The colours are compared as RGB strings, so a rule colour that is visually
                    // identical to the green is caught even if it is a different Color value.
                    if (systemColourOfPin.ToRGBString()
                        .Equals(Colour.NormeTixGreen.ToRGBString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // This log call is not awaited because the enclosing lambda is
                        // synchronous.
                        _logService.AddLog(LogLevel.Warning, nameof(MapViewModel), $"{nameof(LoadCustomLayers)} - a feature for custom map layer '{customLayer.Name}' has the same colour as the NormeTix Green pin ({Colour.NormeTixGreen.ToRGBString()}), changed to Teal Blue", LogKeyList);

                        systemColourOfPin = Colour.DarkCyan;
                    }

                    var styledFeatureViewModel =
                        new StyledFeatureViewModelCustomGeoJsonFeature(_fileSystem, _mapInformation,
                            _userDialogs, _geoJsonSerialisationService, _questionnaireValueMergeService, _questionnaireCacheService,
                            _stringReplacementService, _segregationService, _fileService, _dataService, _fileValueConverter,
                            _settingsService, _syncService, _logService, _networkService, Mvx.IoCProvider.Resolve<IMvxNavigationService>())
                            .Populate(customLayer, geoJsonFeature.Attributes, geoJsonFeature.Geometry, additional, systemColourOfPin, conditionalStylingInfo, out _);

                    // Each pin gets its own single-feature collection holding a clone, so its
                    // layer info does not share the feature with the layer collection that was
                    // just reprojected.
                    var singleFeatureCollection = new GeoJsonCollection { geoJsonFeature.Clone() as GeoJsonShape };

                    styledFeatureViewModel.MapLayerInfo = _mapInformation.AddLayerInfo(styledFeatureViewModel.MapName, styledFeatureViewModel, null, singleFeatureCollection, null);

                    customLayerWithFeatures.Features.Add(styledFeatureViewModel);
                }
            });

            await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                $"{nameof(LoadCustomLayers)} {customLayer.Name} converted to styled feature view models, {customLayerWithFeatures.Features.Count} of them", LogKeyList);

            if (taskCancel.Cancelled)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} cancelled during loop after features set", LogKeyList);

                return;
            }

            if (selectedForMap)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} {customLayer.Name} selected for map, adding items now", LogKeyList);

                // The count goes up by the number of features read from the file, not the number
                // built, so a load cancelled partway can never push the map past the limit.
                _customMapLayerElementCount = _customMapLayerElementCount + features.Count;

                if (!customLayerWithFeatures.Features.IsNullOrEmpty())
                {
                    // The band colours come from the first pin only, so every pin in the layer
                    // shares the first feature's colour at every range; NormeTix Green is the
                    // fallback.
                    var mainStylingColour = customLayerWithFeatures.Features[0].MainStylingColour ??
                                            Colour.NormeTixGreen;

                    await AddItemsForKey(customLayerKey,
                        customLayerWithFeatures.Features,
                        true, false,
                        new List<int>
                        { 10, 20, CurrentAssetMaxRange, 100, 1000 },
                        new List<Color>
                        {
                            mainStylingColour, mainStylingColour, mainStylingColour, mainStylingColour,
                            mainStylingColour
                        }, false, false, _loadCustomLayersCancel);
                }

                _customMapLayersForMap.Add(customLayerWithFeatures);
            }

            if (selectedForTracking)
            {
                await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                    $"{nameof(LoadCustomLayers)} {customLayer.Name} selected for tracking, adding to list now", LogKeyList);

                _customMapLayersForTracking.Add(customLayerWithFeatures);
            }
        }
    }
}
