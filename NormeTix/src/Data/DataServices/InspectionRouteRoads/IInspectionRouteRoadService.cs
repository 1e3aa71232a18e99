/*
 * Declares a service that returns a route's roads with their road IDs, optionally narrowed by an
 * asset type ID.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.InspectionRouteRoads
{
    public interface IInspectionRouteRoadService
    {
        Task<List<InspectionRouteRoadWithRoadID>> GetInspectionRouteRoads(int inspectionRouteId, int? assetTypeId);
    }
}
