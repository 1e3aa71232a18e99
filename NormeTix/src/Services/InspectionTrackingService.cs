/*
 * Adds map segments for a tracked stretch of an inspection to that inspection's map item.
 * AddInspectionTrackingToList finds the view model whose MapUniqueId matches the tracking record.
 * For each location of the same inspection that has WKB, it asks the asset location service for
 * the substring between the tracked chainages and appends it as a completed-inspection
 * MapLocation. An exception in this work is caught and logged locally and to the server instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;
using MvvmCross;

namespace NormeTix.Services
{
    public class InspectionTrackingService : IInspectionTrackingService
    {
        private readonly IAssetLocationService _assetLocationService;
        private readonly ILogService _logService;
        
        public InspectionTrackingService(IAssetLocationService assetLocationService, ILogService logService)
        {
            _assetLocationService = assetLocationService;
            _logService = logService;
        }
        
        public async Task AddInspectionTrackingToList(List<InspectionMapItemViewModel> inspectionViewModelList, List<InspectionLocation> inspectionLocations, InspectionTracking inspectionTracking, List<Point> allPoints)
        {
            try
            {
                // Sorted by asset, then carriageway, then start chainage, so segments are appended
                // to the map item in that order.
                var locations = inspectionLocations
                    .OrderBy(il => il.AssetID)
                    .ThenBy(il => il.Carriageway)
                    .ThenBy(il => il.ChainageFrom).ToList();
            
                // If no map item matches, the loop still runs but adds nothing.
                var foundInspection = inspectionViewModelList.Find(i => i.MapUniqueId == inspectionTracking.InspectionUniqueID);

                foreach (var inspectionLocation in locations)
                {
                    if (foundInspection != null && inspectionLocation.LocationWkb != null && inspectionLocation.InspectionID == inspectionTracking.InspectionID)
                    {
                        // The chainages are normalised so the lower one is passed first; a
                        // tracking record from 250 to 100 is cut as 100 to 250.
                        var lower = inspectionTracking.ChainageFrom < inspectionTracking.ChainageTo ? inspectionTracking.ChainageFrom : inspectionTracking.ChainageTo;
                        var higher = inspectionTracking.ChainageFrom < inspectionTracking.ChainageTo ? inspectionTracking.ChainageTo : inspectionTracking.ChainageFrom;
                        
                        var geometry = await _assetLocationService.GetSubstringForChainage(inspectionLocation, lower, higher, allPoints);

                        if (geometry != null)
                        {
                            // Locations is created on first use, so a map item that has no
                            // locations yet can still take the segment.
                            foundInspection.Locations ??= new List<MapLocation>();
                    
                            foundInspection.Locations.Add(new MapLocation
                            {
                                Geometry = geometry,
                                UniqueID = Guid.NewGuid().ToString(),
                                Colour = Colour.InspectionComplete
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The sync service is resolved only on failure, so that its last used host can be
                // passed to the logger.
                var synchronisationService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionViewModel), "Exception in AddInspectionLocationToList",
                    e, synchronisationService.LastUsedHost);
            }
        }
    }
}
