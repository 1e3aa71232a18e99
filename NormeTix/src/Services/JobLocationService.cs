/*
 * Resolves the map geometry for a job location. When both job chainages are set, the asset
 * location service cuts the stretch between them from the asset location, using helperPoints.
 * Otherwise the stored WKB is parsed, and when neither is available, null is returned.
 */
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Point = NormeTix.Models.Point;
using System.Collections.Generic;

namespace NormeTix.Services
{
    public class JobLocationService : IJobLocationService
    {
        private readonly IAssetLocationService _assetLocationService;

        public JobLocationService(IAssetLocationService assetLocationService)
        {
            _assetLocationService = assetLocationService;
        }

        public async Task<Geometry?> GetGeometry(JobLocation jobLocation, List<Point> helperPoints)
        {
            var reader = new WKBReader();
            Geometry? geometry = null;

            if (jobLocation.JobChainageFrom != null && jobLocation.JobChainageTo != null)
            {
                // The job's asset location fields are copied into an AssetLocationWithWkb so the
                // substring call receives them in asset location form. Carriageway is cast to a
                // nullable int to fit that type, and both job chainages must be set, or the WKB
                // branch is used instead.
                var loc = new AssetLocationWithWkb
                {
                    _id = jobLocation.AssetLocationID,
                    RoadID = jobLocation.RoadID,
                    AssetID = jobLocation.AssetID, 
                    Carriageway = (int?)jobLocation.Carriageway,
                    ChainageFrom = jobLocation.ChainageFrom,
                    ChainageTo = jobLocation.ChainageTo,
                    LocationWkb = jobLocation.LocationWkb
                };
                
                geometry = await _assetLocationService.GetSubstringForChainage(loc,
                    jobLocation.JobChainageFrom.GetValueOrDefault(), jobLocation.JobChainageTo.GetValueOrDefault(), helperPoints);
            }
            else if (jobLocation.LocationWkb != null)
            {
                geometry = reader.Read(jobLocation.LocationWkb!);
            }

            return geometry;
        }
    }
}
