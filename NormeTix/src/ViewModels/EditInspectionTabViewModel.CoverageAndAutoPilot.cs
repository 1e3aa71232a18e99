/*
 * Drives inspection tracking from location updates and takes auto-pilot photos for the running
 * inspection. Each location message can populate the map, find a nearby incomplete linear
 * inspection, start it, compute coverage, and refresh its tracking lines. If no such inspection is
 * near, the running one is paused and completed instead. Overlapping location calls are dropped by
 * a lock-guarded flag, while photo captures wait their turn on a semaphore. Fields such as
 * _allInspectionsInGroup, _allAssetLocations and _completeOnPause carry state from one call to the
 * next.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.Services.LocationTrackingService;
using NormeTix.ViewLogic.Enumerations;
using ExifLib;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        #region Location Handling

        /// <summary>
        /// The steps run in a fixed order: the map is populated before the nearby-inspection
        /// lookup, and inspections and points are loaded before asset locations and coverage are
        /// computed.
        /// </summary>
        private async Task StartOrPauseAndDetermineCoverage(LocationTrackingService.LocationMessage locationMessage)
        {
            // A call that arrives while another is still running returns at once, so location
            // messages received during the long awaits are dropped rather than queued.
            lock (_determiningProximityLocker)
            {
                if (_determiningProximity)
                {
                    return;
                }

                _determiningProximity = true;
            }

            try
            {
                // If either coordinate is missing, the whole update is skipped, but the finally
                // block still clears the flag.
                var latitude = locationMessage?.Location?.Coordinates?.Latitude;
                var longitude = locationMessage?.Location?.Coordinates?.Longitude;

                if (latitude != null && longitude != null)
                {
                    // The map is only populated when the group has a route with a positive id, or
                    // when its first inspection has a selected asset.
                    if ((EditInspectionGroupViewModel?.SelectedRoute != null && EditInspectionGroupViewModel.SelectedRoute._id > 0)
                        || EditInspectionGroupViewModel?.Inspections?.Any() == true && EditInspectionGroupViewModel.Inspections[0].SelectedAsset != null)
                    {
                        // Comparing with false means a null InspectionMapViewModel skips
                        // population, because null is not equal to false. The loading dialog is
                        // disposed whether population finishes or throws.
                        if (InspectionMapViewModel?.MapIsPopulated == false)
                        {
                            using (var loadingDialog = _userDialogService.LoadingWithCatch("Populating Map..."))
                            {
                                await PopulateMapAndCreateOtherDirectionInspections(false);
                            }
                        }
                    }

                    if (InspectionMapViewModel?.PopulationComplete == true)
                    {
                        // InspectionMapViewModel is known to be non-null here, because
                        // PopulationComplete returned true just above.
                        var nearbyInspection = await InspectionMapViewModel?.GetNearbyIncompleteLinearInspection(locationMessage?.Location?.Coordinates, 20);
                        if (nearbyInspection != null)
                        {
                            // Only paused, completed or planned inspections are restarted; a
                            // running one is left as it is. A null InspectionID is passed as 0.
                            if (nearbyInspection.InspectionStatus == InspectionStatus.Paused ||
                                nearbyInspection.InspectionStatus == InspectionStatus.Completed ||
                                nearbyInspection.InspectionStatus == InspectionStatus.Planned)
                            {
                                await StartInspection(nearbyInspection.InspectionUniqueID,
                                    nearbyInspection.InspectionID ?? 0,
                                    nearbyInspection.Carriageway);
                            }

                            await PopulateAllInspectionsLocationAndPoints();

                            // Asset locations are fetched once and then cached: only while the
                            // field is null and the group has inspections. Only inspections with
                            // an AssetID contribute ids to the filter.
                            if (!_allInspectionsInGroup.IsNullOrEmpty() && _allAssetLocations == null)
                            {
                                _allAssetLocations = await _assetLocationService.GetAssetLocations(
                                        new AssetLocationFilter
                                        {
                                            AssetIDs = _allInspectionsInGroup
                                                .Where(i => i.AssetID != null)
                                                .Select(i => i.AssetID.Value)
                                                .ToList()
                                        }, true
                                    );
                            }

                            // The shared chainage and tracking collections are passed on every
                            // call. A true result marks this location as completing the
                            // inspection.
                            var identifyLocationAsInspectionBeingCompleted = await _locationTrackingService.CalculateInspectionCoverage(
                                nearbyInspection.InspectionUniqueID,
                                InspectionMapViewModel?.InspectionViewModelList,
                                latitude.Value,
                                longitude.Value,
                                _previousChainages,
                                _inspectionTracking,
                                EditInspectionGroupViewModel?.InspectionHeaders,
                                EditInspectionGroupViewModel?.Inspections,
                                _allInspectionsInGroup,
                                _allAssetLocations
                            );

                            if (identifyLocationAsInspectionBeingCompleted)
                            {
                                // The target defaults to the nearby inspection itself. It is
                                // replaced by the other-direction inspection, and then by the
                                // quick-inspection parent. If both ids are set, the parent wins
                                // because it is checked last.
                                var inspectionCompletingLinearInspection = nearbyInspection.Inspection;
                                if (nearbyInspection.OtherDirectionInspectionID != null)
                                {
                                    inspectionCompletingLinearInspection = _allInspectionsInGroup.Find(e => e._id == nearbyInspection.Inspection.OtherDirectionInspectionID);
                                }

                                if (nearbyInspection.QuickInspectionParentID != null)
                                {
                                    inspectionCompletingLinearInspection =
                                        _allInspectionsInGroup.Find(e => e._id == nearbyInspection.Inspection.QuickInspectionParentID);
                                }

                                // The flag is keyed by UniqueID, so repeated completing locations
                                // just set the same entry to true again.
                                _completeOnPause[inspectionCompletingLinearInspection.UniqueID] = true;
                            }

                            await RefreshTrackingLinesForInspection(_allInspectionsInGroup, _allPointsInRoute, nearbyInspection.InspectionUniqueID, nearbyInspection.InspectionID ?? 0);
                        }
                        else
                        {
                            // No incomplete linear inspection is near this location, so any
                            // running inspection is paused and completed.
                            await PauseAndCompleteRunningInspection();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Intermittent log that prevents spamming offline logs when lines not loading into a route
                if (_lastStartOrPauseException == null || _lastStartOrPauseException < DateTime.UtcNow.AddMinutes(-5))
                {
                    // The timestamp only moves when a log is written. With an error at minute 0,
                    // it is logged; an error at minute 3 is silently dropped; one at minute 6 is
                    // logged again.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(StartOrPauseAndDetermineCoverage), $"Failed in {nameof(StartOrPauseAndDetermineCoverage)}", ex, _fullSyncService.LastUsedHost);
                    _lastStartOrPauseException = DateTime.UtcNow;
                }
            }
            finally
            {
                lock (_determiningProximityLocker)
                {
                    // Clearing the flag in finally means a failed update never blocks the updates
                    // that follow.
                    _determiningProximity = false;
                }
            }
        }

        #endregion

        #region Auto Pilot

        /// <summary>
        /// Unlike the location handler, concurrent triggers are not dropped here: each caller waits
        /// on the semaphore, so captures run one after another.
        /// </summary>
        private async Task TakeAutoPilotPhoto()
        {
            await _autoPilotCaptureSemaphore.WaitAsync();
            try
            {
                // Without a running inspection, or one that has no UniqueID, AutoPilotStarted is
                // set back to false and no photo is taken.
                Inspection runningInspection = GetRunningInspection();

                if (runningInspection != null)
                {
                    var inspectionUniqueId = runningInspection?.UniqueID;

                    if (inspectionUniqueId != null)
                    {
                        if (!AutoPilotStarted)
                        {
                            AutoPilotStarted = true;
                        }
                        // Position comes from the camera overlay, while speed comes from the
                        // tracking service's current location.
                        var currentLocation = CameraOverlayViewModel.CurrentLocation;
                        var chainage = await GetNearestChainage(inspectionUniqueId, currentLocation);
                        var speed = _locationTrackingService.CurrentLocation.Coordinates.Speed;
                        // The speed is treated as metres per second and converted to km/h: 10 m/s
                        // gives 10 * 3600 / 1000 = 36. A null speed stays null.
                        var speedKm = speed * 60 * 60 / 1000;
                        var chainageString = chainage?.ToString();
                        var latitude = currentLocation?.Latitude.ToString();
                        var longitude = currentLocation?.Longitude.ToString();
                        
                        // Each photo gets a fresh GUID, stored under "id" in its metadata.
                        var mediaID = Guid.NewGuid().ToString();

                        // Chainage, altitude, heading, accuracy and speed may be null when
                        // location data is missing. Date uses local time in
                        // Constants.IsoDateFormat.
                        var additionalData = new Dictionary<string, string> {
                            { "InspectionUniqueID", inspectionUniqueId }
                            , { "UserID", App.UserID.ToString() }
                            , { "DeviceID", Constants.DeviceInfo.DeviceId }
                            , { "Chainage", chainageString }
                            , { "Altitude", currentLocation?.Altitude?.ToString() }
                            , { "Latitude", latitude }
                            , { "Longitude", longitude }
                            , { "Date", DateTime.Now.ToString(Constants.IsoDateFormat) }
                            , { "Speed", speedKm?.ToString() }
                            , { "Heading", currentLocation?.Heading?.ToString() }
                            , { "Accuracy", currentLocation?.Accuracy?.ToString() }
                            , { "id",  mediaID}
                        };


                        // The callback's task is not awaited, so the semaphore is released without
                        // waiting for the taken pictures to be processed.
                        CameraOverlayViewModel?.TakePhoto(additionalData, false, 1, pictures => CameraOverlayViewModel_AutoPilotPhotosTaken(pictures).DoNotAwait());

                        // The inspection is persisted only on the first auto-pilot photo; the test
                        // catches both null and false.
                        if (runningInspection.AutoPilot != true)
                        {
                            runningInspection.AutoPilot = true;
                            await _inspectionService.Repository.UpdateAsync(runningInspection);
                        }
                    }
                    else
                    {
                        AutoPilotStarted = false;
                    }
                }
                else
                {
                    AutoPilotStarted = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Debug level and not rethrown. The finally block still
                // releases the semaphore, so later captures can proceed.
                await _logService.AddLog(LogLevel.Debug, nameof(EditInspectionViewModel), $"{nameof(TakeAutoPilotPhoto)} failed, inspection {GetRunningInspection()?.UniqueID}", ex, LogKeyList);
            }
            finally
            {
                _autoPilotCaptureSemaphore.Release();
            }
        }

        #endregion
    }
}
