/*
 * Loads the inspection-type rows attached to the roads of one inspection route, joining each row
 * to its InspectionRouteRoad to filter by route. A row is excluded only when it or its route road
 * has the Deleted status, so any other status, not just Active, is returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.InspectionRouteRoadInspectionTypes
{
    public class InspectionRouteRoadInspectionTypeService : IInspectionRouteRoadInspectionTypeService
    {
        private IReadableRepositoryAsync<InspectionRouteRoadInspectionType> _repository;
     
        public InspectionRouteRoadInspectionTypeService(IReadableRepositoryAsync<InspectionRouteRoadInspectionType>
            repository)
        {
            _repository = repository;
        }
        
        public async Task<List<InspectionRouteRoadInspectionType>> GetInspectionRouteRoadInspectionTypesForRoute(int inspectionRouteId)
        {
            // Both status tests are needed: a non-deleted type row under a deleted route road is
            // left out, and so is a deleted type row under a live road.
            var sql = $@"select InspectionRouteRoadInspectionType.* 
                        from InspectionRouteRoadInspectionType
                        inner join InspectionRouteRoad on InspectionRouteRoadInspectionType.InspectionRouteRoadID=InspectionRouteRoad._id
                        where InspectionRouteRoad.InspectionRouteID={inspectionRouteId}
                        and InspectionRouteRoadInspectionType.Status<>{(int) DatabaseValue.Status.Deleted}
                        and InspectionRouteRoad.Status<>{(int) DatabaseValue.Status.Deleted}";

            return await _repository.ExecuteQuery(sql);
        }
    }
}
