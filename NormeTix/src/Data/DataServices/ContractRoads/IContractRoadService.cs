/*
 * Declares a service that lists contract roads with WKB geometry by filter and exposes a writable
 * repository. fillLocationWkb defaults to true.
 */
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.ContractRoads
{
    public interface IContractRoadService
    {
        Task<List<ContractRoadWithWkb>> GetContractRoads(IContractRoadFilter filter, bool fillLocationWkb = true);
        IWritableRepositoryAsync<ContractRoadWithWkb> Repository { get; }

    }
}
