/*
 * Exposes the Road repository as a public property and lists all roads by awaiting its
 * GetAllAsync, with no filtering or ordering here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Roads
{
    public class RoadService : IRoadService
    {
        public IWritableRepositoryAsync<Road> Repository { get; }

        public RoadService(IWritableRepositoryAsync<Road> repository)
        {
            Repository = repository;
        }

        public async Task<List<Road>> GetAllRoads()
        {
            return await Repository.GetAllAsync();
        }

    }
}
