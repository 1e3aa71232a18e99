/*
 * Fills the map's current-location details from the nearby asset list. It takes the first entry of
 * _nearbyAssets and checks it lies within CurrentAssetMaxRange of the given point. It then sets
 * the asset name, the forward and reverse chainage texts and the distance past the last reference
 * point. Data comes through the asset location, road carriageway, point and chainage fields, and
 * each step is logged under LogKeyList. _nearbyAssets must be filled before the call, and
 * _currentLocationAsset is overwritten as shared state. The result is false when no usable asset
 * is in range and true otherwise.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Plugin.Media;
using Xamarin.Essentials;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {

        /// <summary>
        /// Update the location page elements to current based on the nearby assets
        /// </summary>
        public async Task<bool> UpdateCurrentLocationDetailsFromNearbyAssets(Point currentPoint)
        {
            await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                $"{nameof(UpdateCurrentLocationDetailsFromNearbyAssets)}", LogKeyList);
            // With a null or empty list nothing is changed and the method returns false, so the
            // previously shown details stay as they were.
            if (_nearbyAssets != null && _nearbyAssets.Any())
            {
                // Whatever order _nearbyAssets has decides which asset is treated as the current
                // one.
                _currentLocationAsset = _nearbyAssets[0];

                if (_currentLocationAsset == null)
                    return false;

                var distanceAssetFromPoint = await _assetLocationService.GetDistanceFromPoint(_currentLocationAsset?.AssetLocationId ?? 0, currentPoint);
                
                // A missing distance is treated like one that is too far: the name and details are
                // cleared before returning false.
                if (distanceAssetFromPoint == null || distanceAssetFromPoint > CurrentAssetMaxRange)
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"{nameof(UpdateCurrentLocationDetailsFromNearbyAssets)}; bailing as distance too far, {distanceAssetFromPoint}",
                        LogKeyList);
                    CurrentLocationAssetName = null;
                    ClearCurrentLocationDetails();
                    return false;
                }

                // A null asset name shows as an empty string rather than null.
                CurrentLocationAssetName = _currentLocationAsset?.AssetName??"";
                // get current chainage
                var chainage = await _assetLocationService.GetChainageForPoint(_currentLocationAsset?.AssetLocationId ?? 0, currentPoint);
                // The carriageway row is only looked up when a chainage exists; it must match the
                // road, be active, be on the asset's carriageway and have StartTDI to EndTDI span
                // the chainage, both ends inclusive.
                var road = chainage == null? null: await _roadCarriagewayRepository.FindAsync(
                    rc => rc.RoadID == _currentLocationAsset.RoadId && rc.Status == (int)DatabaseValue.Status.Active &&
                        rc.Carriageway == _currentLocationAsset.AssetLocationCarriageway &&
                        rc.StartTDI <= chainage && rc.EndTDI >= chainage);

                // After clearing, the method does not return; it still runs the point lookup below
                // and ends by returning true.
                if (chainage == null || _currentLocationAsset == null)
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"{nameof(UpdateCurrentLocationDetailsFromNearbyAssets)} chainage is null {chainage} or _currentLocationAsset is null {_currentLocationAsset}",
                        LogKeyList);
                    ClearCurrentLocationDetails();
                }
                else
                {
                    // Carriageway 0 is the forward carriageway
                    if (_currentLocationAsset?.AssetLocationCarriageway == (short)0)
                    {
                        // For example, a chainage of 1250 gives the chainage term followed by
                        // "1250m".
                        CurrentLocationChainageForward =
                            $"{_termService.GetTerminology(TerminologyKey.Chainage)} {chainage}m";

                        // On a dual carriageway only this carriageway's direction is shown, so the
                        // opposite text is blanked.
                        if (road?.DualCarriageway == true)
                        {
                            CurrentLocationChainageReverse = null;
                        }
                    }
                    else
                    {
                        CurrentLocationChainageReverse =
                            $"{_termService.GetTerminology(TerminologyKey.Chainage)} {chainage}m";
                        if (road?.DualCarriageway == true)
                        {
                            CurrentLocationChainageForward = null;
                        }
                    }
                    
                    // If it is not a dual carriageway, then need to update the opposite direction - reverse or forward depending on the asset's carriageway
                    if (road?.DualCarriageway != true)
                      {
                          var oppositeChainage = await _pointAndChainageService.GetOppositeCarriagewayChainage(
                              _currentLocationAsset?.RoadId ?? 0,
                              (Carriageway)(_currentLocationAsset?.AssetLocationCarriageway ?? 0),
                              chainage.Value);
                          // When no opposite chainage is found, that side's text becomes null.
                          var oppositeChainageText = oppositeChainage == null
                              ? null
                              : $"{_termService.GetTerminology(TerminologyKey.Chainage)} {oppositeChainage}m";
                          if (_currentLocationAsset.AssetLocationCarriageway == 0)
                              CurrentLocationChainageReverse = oppositeChainageText;
                          else
                              CurrentLocationChainageForward = oppositeChainageText;
                    }

                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"UpdateCurrentLocationDetailsFromNearbyAssets CurrentLocationChainageForward {CurrentLocationChainageForward}, CurrentLocationChainageReverse {CurrentLocationChainageReverse}",
                        LogKeyList);
                }

                var roadId = _currentLocationAsset?.RoadId??0;

                // This picks the reference point just behind the position: points on the road
                // whose Forward (or Reverse, off carriageway 0) offset is strictly below the
                // chainage, highest first, keeping one; a point exactly at the chainage is not
                // chosen.
                var points = _currentLocationAsset?.AssetLocationCarriageway == (short)0
                    ? (await _pointRepository.WhereAsync(p => p.RoadID == roadId && p.Forward < chainage))
                    .OrderByDescending(p => p.Forward).Take(1).ToList()
                    : (await _pointRepository.WhereAsync(
                        p => p.RoadID == roadId && p.Reverse < chainage)).OrderByDescending(p => p.Reverse).Take(1)
                    .ToList();

                if (!points.IsNullOrEmpty())
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"{nameof(UpdateCurrentLocationDetailsFromNearbyAssets)} there are {points.Count} points",
                        LogKeyList);
                    // For example, a chainage of 1250 and a point at Forward 1000 gives "250m
                    // from" followed by the point's name.
                    CurrentLocationDistancePastPoint = _currentLocationAsset?.AssetLocationCarriageway == (short)0
                        ? $"{(chainage - points[0].Forward)}m from {points[0].Name}"
                        : $"{(chainage - points[0].Reverse)}m from {points[0].Name}";
                }
                else
                {
                    await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel),
                        $"{nameof(UpdateCurrentLocationDetailsFromNearbyAssets)} points is null or empty",
                        LogKeyList);
                    // With no earlier point, an empty string is shown rather than null.
                    CurrentLocationDistancePastPoint = "";
                }

                
                // True means an asset in range was found, even if its chainage could not be
                // determined.
                return true;
            }

            return false;
        }
    }
}
