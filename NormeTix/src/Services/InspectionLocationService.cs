/*
 * Resolves the map geometry for an inspection location. When both inspection chainages are set,
 * the asset location service cuts the matching stretch out of the location, with helperPoints
 * passed through. Otherwise the stored WKB is parsed with NetTopologySuite's WKBReader, and when
 * neither is available, null is returned.
 */
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Models.Composite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Point = NormeTix.Models.Point;
using static NormeTix.DatabaseValue;
using NormeTix.Models;
using System.Collections.Generic;

namespace NormeTix.Services
{
    public class InspectionLocationService : IInspectionLocationService
    {
        private readonly IAssetLocationService _assetLocationService;

        public InspectionLocationService(IAssetLocationService assetLocationService)
        {
            _assetLocationService = assetLocationService;
        }

        public async Task<Geometry?> GetGeometry(InspectionLocation inspectionLocation, List<Point> helperPoints)
        {
            var reader = new WKBReader();
            Geometry? geometry = null;

            // Chainage takes priority over the stored WKB. Both ends must be present, because a
            // single chainage falls through to the WKB branch.
            if (inspectionLocation.InspectionChainageFrom != null && inspectionLocation.InspectionChainageTo != null)
            {
                geometry = await _assetLocationService.GetSubstringForChainage(inspectionLocation, inspectionLocation.InspectionChainageFrom.GetValueOrDefault(), inspectionLocation.InspectionChainageTo.GetValueOrDefault(), helperPoints);
            }
            else if (inspectionLocation.LocationWkb != null)
            {
                geometry = reader.Read(inspectionLocation.LocationWkb!);
            }
            
            return geometry;
        }
    }
}
