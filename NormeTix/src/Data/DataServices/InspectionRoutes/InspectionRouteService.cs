/*
 * Queries inspection routes using the and-prefixed conditions from an InspectionRouteFilter,
 * always limited to active routes, or passes predicates and keys straight to the repository.
 * Because the filter contributes only a where fragment, its conditions follow the status test with
 * no join. GetRoutesWithAssetTypes reads through a second repository whose row type carries the
 * route ID, the route name and a concatenated asset type string.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InspectionRoutes
{
    public class InspectionRouteService : IInspectionRouteService
    {
        private readonly IWritableRepositoryAsync<InspectionRoute> _repository;
        private readonly IReadableRepositoryAsync<InspectionRouteWithAssetTypes> _inspectionRouteWithAssetTypesRepository;
        
        public InspectionRouteService(IWritableRepositoryAsync<InspectionRoute> repository, 
            IReadableRepositoryAsync<InspectionRouteWithAssetTypes> inspectionRoutesWithAssetTypesRepository)
        {
            _repository = repository;
            _inspectionRouteWithAssetTypesRepository = inspectionRoutesWithAssetTypesRepository;
        }
        
        public async Task<List<InspectionRoute>> GetRoutes(IInspectionRouteFilter filter)
        {
            var sql = $@"select InspectionRoute.* from InspectionRoute 
                where InspectionRoute.Status={(int) DatabaseValue.Status.Active} 
                    {filter.Where()} 
                order by InspectionRoute.Name";
            
            return await _repository.ExecuteQuery(sql);
        }
        
        public async Task<List<InspectionRouteWithAssetTypes>> GetRoutesWithAssetTypes(IInspectionRouteFilter filter)
        {
            // A correlated subquery uses group_concat to gather the AssetTypeID of every active
            // asset on the route's active roads into one comma-separated string. A type used by
            // several roads appears once per road, so three roads of type 4 give "4,4,4". A route
            // with no such roads gets null.
            var sql = 
                $@"select distinct InspectionRoute._id as InspectionRouteID, InspectionRoute.Name as InspectionRouteName, " +
                $"(select group_concat(AssetTypeID) from Asset inner join InspectionRouteRoad on InspectionRouteRoad.AssetID=Asset._id where InspectionRouteRoad.InspectionRouteID=InspectionRoute._id and InspectionRouteRoad.Status={(int)DatabaseValue.Status.Active} and Asset.Status={(int)DatabaseValue.Status.Active}) as AssetTypeIDString " +
                "from InspectionRoute " +
                $"where InspectionRoute.Status={(int) DatabaseValue.Status.Active} {filter.Where()} " +
                "order by InspectionRoute.Name";
             
            return await _inspectionRouteWithAssetTypesRepository.ExecuteQuery(sql);
        }
        
        public async Task<bool> AnyRoutes(IInspectionRouteFilter filter)
        {
            // Counts the matching active routes and returns true only when the count is above
            // zero.
            var sql = $"select count(*) from InspectionRoute where InspectionRoute.Status={(int) DatabaseValue.Status.Active} {filter.Where()}";
            return await _repository.ExecuteScalarAsync<int>(sql) > 0;
        }

        public async Task<List<InspectionRoute>> WhereAsync(Expression<System.Func<InspectionRoute, bool>> predicate = null)
        {
            return await _repository.WhereAsync(predicate);
        }
        

        public async Task<InspectionRoute> FindAsync(Expression<System.Func<InspectionRoute, bool>> predicate = null)
        {
            return await _repository.FindAsync(predicate);
        }

        public async Task<InspectionRoute> FindAsync(object id)
        {
            return await _repository.FindAsync(id);
        }
    }
}
