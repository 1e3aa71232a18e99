/*
 * Part of the inspection map view model: turns an inspection's asset and chainage range into map
 * geometry, and opens the job editor to add a job to the current inspection.
 * GetLocationsForChainages either passes one carriageway and chainage range to
 * GetLocationsForAsset or reads the asset's stored locations and parses each WKB into a geometry.
 * ConvertInspectionToMapAssetLocations keeps the locations on one carriageway, asks the asset
 * location service to cut them to a chainage span, and wraps each piece as a map item. AddJob
 * builds the editor arguments from the inspection state, navigates, and hands the result to
 * HandleAddEditJobResult.
 */
using static NormeTix.Constants;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        private async Task<List<NormeTix.LocalModels.MapLocation>> GetLocationsForChainages(Inspection inspection)
        {
            // Clipping needs both a carriageway and a start chainage; ChainageTo may still be null
            // and is passed on unchanged as the upper bound.
            if (inspection?.Carriageway != null && inspection.ChainageFrom != null) {
                List<ChainageRange> chainageRanges = new List<ChainageRange>() {
                    new ChainageRange{ Carriageway = (Carriageway?)inspection.Carriageway, MinChainage = inspection.ChainageFrom, MaxChainage = inspection.ChainageTo} 
                };
                // An inspection without an AssetID is looked up as asset 0.
                return await GetLocationsForAsset(inspection.AssetID ?? 0, chainageRanges);
            }
            else {
                // Without a carriageway or start chainage, the asset's full stored geometry is
                // shown with no chainage clipping.
                List<NormeTix.Models.Composite.AssetLocationWithWkb> locations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter {AssetID = inspection.AssetID }, true);
                List<NormeTix.LocalModels.MapLocation> mapLocations = new List<MapLocation>();
                if (mapLocations != null) {
                    foreach (NormeTix.Models.Composite.AssetLocationWithWkb location in locations) {
                        WKBReader reader = new WKBReader();
                        // Each geometry gets a new GUID, so IDs differ on every call and cannot
                        // match the same location across calls.
                        NormeTix.LocalModels.MapLocation mapLocation = new MapLocation() {
                            Geometry = reader.Read(location.LocationWkb),
                            UniqueID = Guid.NewGuid().ToString()
                        };
                        mapLocations.Add(mapLocation);
                    }
                }
                return mapLocations;
            }
        }

        private async Task<List<BasicMapItemViewModel>> ConvertInspectionToMapAssetLocations(List<AssetLocationWithWkb> assetLocations, int? carriageway, int minChainageFrom, int maxChainageTo, bool highlightInspection, AssetType assetType)
        {
            // The carriageway match is exact, so a null carriageway keeps only locations whose
            // carriageway is also null.
            List<AssetLocationWithWkb> validLocations = assetLocations.Where(a => a.Carriageway == carriageway).ToList();

            IAssetLocationService assetLocationService =  MvvmCross.Mvx.IoCProvider.Resolve<IAssetLocationService>();
            List<BasicMapItemViewModel> assetLocationsForMap = new List<BasicMapItemViewModel>();
            List<NetTopologySuite.Geometries.LineString>  geometries = await _assetLocationService.GetSubstringsForChainage(validLocations, minChainageFrom, maxChainageTo);
            // A null or empty result from the service yields an empty list, never null.
            if (geometries != null && geometries.Count > 0) {
                var colour = Colour.Black;
                try {
                    colour = highlightInspection ? Colour.NormeTixGreen : (assetType?.BackgroundColour != null ? ColorConverters.FromHex(assetType.BackgroundColour) : Colour.Black);
                } catch (Exception) {
                }
                // Shapes are display only and cannot be tapped. A highlighted inspection draws in
                // NormeTixGreen, anything else in black.
                assetLocationsForMap.AddRange(geometries.ConvertAll(geometry => new BasicMapItemViewModel() {
                    LocationGeometry = geometry, TappableOnMap = false, Colour = highlightInspection ? Colour.NormeTixGreen : Colour.Black
                }));
            }
            return assetLocationsForMap;
        }

        private async Task<EditJobTabViewModelResult> AddJob(List<int> assetTypeIds, bool allowHazard = false, int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null)
        {
            // Falls back to road ID 0 when there is no inspection or its asset has no entry in
            // _assetIdsToRoadIds.
            int selectedRoadId = _assetIdsToRoadIds.ContainsKey(InspectionForJobs?.AssetID ?? 0) ? _assetIdsToRoadIds[InspectionForJobs?.AssetID ?? 0] : 0;
            Asset selectedRoadAsset = InspectionForJobs != null? await _assetRepository.FindAsync(a => a._id == InspectionForJobs.AssetID) : null;
            // CopyInspectionCarriageway is true only when no dual-carriageway section of the same
            // road and carriageway overlaps the inspection's span; the bounds are strict, so a
            // section 100–200 and an inspection 200–300 do not overlap (100 < 300 holds, 200 < 200
            // fails), and a null chainage makes the comparisons false.
            EditJobTabViewModelArguments arguments = new EditJobTabViewModelArguments() {
                AssetTypeIDs = assetTypeIds,
                InspectionRouteAssetIds = Inspections?.ConvertAll(i => i.AssetID ?? 0),
                AddToInspectionUniqueID = InspectionForJobs?.UniqueID,
                AddToInspectionID = InspectionForJobs?._id,
                InspectionContractRoadIds = InspectionContractRoadIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                AssetTypes = AssetTypes.ToList(),
                CopyInspectionCarriageway = InspectionForJobs != null && !_roadCarriagewaysForInspectionAssets.Any(rc => rc.RoadID == selectedRoadId && rc.Carriageway == InspectionForJobs.Carriageway && rc.StartTDI < InspectionForJobs.ChainageTo && InspectionForJobs.ChainageFrom < rc.EndTDI && rc.DualCarriageway)
            };
            // Waits until the job editor closes; its result is handled together with the same
            // arguments that opened it.
            EditJobTabViewModelResult result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            return await HandleAddEditJobResult(result, arguments);
        }
    }
}
