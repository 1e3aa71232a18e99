/*
 * Loads the roads of one inspection route, optionally narrowed to one asset type and always
 * excluding deleted route roads. Each row also carries the road ID of the linked contract road and
 * the ID and spatial type of the asset's type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InspectionRouteRoads
{
    public class InspectionRouteRoadService : IInspectionRouteRoadService
    {
        private readonly IReadableRepositoryAsync<InspectionRouteRoadWithRoadID> _repository;
        
        public InspectionRouteRoadService(IReadableRepositoryAsync<InspectionRouteRoadWithRoadID> repository)
        {
            _repository = repository;
        }
        
        public async Task<List<InspectionRouteRoadWithRoadID>> GetInspectionRouteRoads(int inspectionRouteId, int? assetTypeId)
        {
            // Asset and AssetType are inner joins, so a route road without a matching asset row is
            // dropped. ContractRoad is a left join, so RoadID comes back null when no contract
            // road is linked. With route 5 and asset type 2, the tail reads "InspectionRouteID=5
            // and Asset.AssetTypeID=2 and InspectionRouteRoad.Status<>..."; with no asset type,
            // that clause is empty.
            var sql = $@"select InspectionRouteRoad.*, ContractRoad.RoadID, AssetType._id as AssetTypeID, AssetType.SpatialType as AssetTypeSpatialType 
                        from InspectionRouteRoad
                        inner join Asset on InspectionRouteRoad.AssetID = Asset._id
                        inner join AssetType on Asset.AssetTypeID = AssetType._id
                        left outer join ContractRoad on InspectionRouteRoad.ContractRoadID=ContractRoad._id
                        where InspectionRouteRoad.InspectionRouteID={inspectionRouteId} " +
                              (!assetTypeId.HasValue ? "" : $"and Asset.AssetTypeID={assetTypeId}") + $@" " +
                              $"and InspectionRouteRoad.Status<>{(int) DatabaseValue.Status.Deleted}";

            return await _repository.ExecuteQuery(sql);
        }
    }
}
