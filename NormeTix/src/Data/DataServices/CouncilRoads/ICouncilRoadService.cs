/*
 * Declares a service that offers council roads both as an awaited list and as a synchronous
 * property.
 */
using NormeTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CouncilRoads
{
	public interface ICouncilRoadService
	{
        Task<List<CouncilRoad>> GetAllCouncilRoads();
        List<CouncilRoad> AllCouncilRoads { get; }
	}
}
