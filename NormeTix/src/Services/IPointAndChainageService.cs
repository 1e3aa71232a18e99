/*
 * Opposite-direction chainage contract. It gives three ways to get points and chainage for the
 * other carriageway: from a contract road, from a whole road, or from a start and end point pair.
 * Two more calls look up a single opposite chainage or opposite values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    public interface IPointAndChainageService
    {
        Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingContractRoad(Carriageway carriageway, ContractRoad contractRoad,
            List<int> preferredPointTypeIds = null);

        Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingFullRoad(int roadId, Carriageway carriageway, int? contractId);

        /// <summary>
        /// Chainage bounds are nullable; the council and contract ranges and the allowed id lists
        /// are required, and allPoints may be left null.
        /// </summary>
        Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingPoints(int startPointId, int endPointId,
            int? chainageFrom, int? chainageTo, Carriageway c, ContractRoad contractRoad,
            List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges,
            List<int> allowedCouncilIds, List<int> allowedContractIds, List<Point> allPoints = null);


        /// <summary>
        /// Returns int?, so a null chainage is a possible result.
        /// </summary>
        Task<int?> GetOppositeCarriagewayChainage(int roadId, Carriageway carriageway, int chainage, List<Point> allPoints = null);

        Task<PointAndChainage> GetOppositeCarriagewayValues(int roadID, Carriageway carriageway, Point point, int chainage,
            List<ChainageRange> applicableCouncilChainageRanges = null, List<ChainageRange> applicableContractChainageRanges = null,
            List<int> councilIds = null, List<int> contractIds = null, List<Point> allPoints = null);
    }
}
