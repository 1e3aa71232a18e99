/*
 * Declares road access: a writable Road repository and a query for all roads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Roads
{
    public interface IRoadService
    {
        IWritableRepositoryAsync<Road> Repository { get; }
        Task<List<Road>> GetAllRoads();
    }
}
