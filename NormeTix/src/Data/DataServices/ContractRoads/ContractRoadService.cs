/*
 * Runs a filtered query over active ContractRoad rows and returns them ordered by _id. The
 * filter's Joins are spliced in before the where clause, and its and-prefixed Where fragments
 * after the status test.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.ContractRoads
{
    public class ContractRoadService : IContractRoadService
    {
        public ContractRoadService(IWritableRepositoryAsync<ContractRoadWithWkb> repository)
        {
            Repository = repository;
        }

        public async Task<List<ContractRoadWithWkb>> GetContractRoads(IContractRoadFilter filter, bool fillLocationWkb = true)
        {
            // When fillLocationWkb is false, both location columns are selected as null, so no
            // geometry is converted with AsBinary. The distinct keyword collapses repeated rows
            // that the filter's joins may produce.
            var sql = $@"select distinct ContractRoad.*,
                              {(fillLocationWkb ? "AsBinary(ForwardLocation)" : "null")} as ForwardLocationWkb,
                              {(fillLocationWkb ? "AsBinary(ReverseLocation)" : "null")} as ReverseLocationWkb
                              from ContractRoad
                              {filter.Joins()}
                              where ContractRoad.Status={(int) DatabaseValue.Status.Active}
                              {filter.Where()}
                              order by ContractRoad._id";

            return await Repository.ExecuteQuery(sql);
        }

        public IWritableRepositoryAsync<ContractRoadWithWkb> Repository { get; }
    }
}
