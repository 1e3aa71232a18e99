/*
 * Exposes the council road list from an injected writable async repository, both as an awaitable
 * read and as a synchronous property that wraps that same read, so each property access runs a
 * fresh query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.CouncilRoads
{
    public class CouncilRoadService : ICouncilRoadService
    {
        private readonly IWritableRepositoryAsync<CouncilRoad> _repository;

        public CouncilRoadService(IWritableRepositoryAsync<CouncilRoad> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Blocks the calling thread on the async read through .Result.
        /// </summary>
        public List<CouncilRoad> AllCouncilRoads => GetAllCouncilRoads().Result;

        /// <summary>
        /// Passes straight through to the repository's GetAllAsync, with no filter or ordering
        /// added here.
        /// </summary>
        public async Task<List<CouncilRoad>> GetAllCouncilRoads()
        {
            return await _repository.GetAllAsync();
        }
    }
}
