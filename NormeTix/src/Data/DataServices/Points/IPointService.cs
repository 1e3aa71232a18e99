/*
 * Declares point access. It has a writable Point repository, expression and PointFilter queries,
 * and start and end point lookups on a road and carriageway within optional chainage bounds and
 * ranges. It also covers a point after a dual carriageway, a usable point near a chainage, and a
 * nearby point from coordinates, taken either from the database or from a given list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Data.DataServices.Points
{
    public interface IPointService
    {
        IWritableRepositoryAsync<Point> Repository { get; }

        Task<List<Point>> WhereAsync(System.Linq.Expressions.Expression<System.Func<Point, bool>> predicate = null);

        /// <summary>
        /// This takes the concrete PointFilter class, not IPointFilter.
        /// </summary>
        Task<List<Point>> GetPoints(PointFilter filter);

        /// <summary>
        /// GetEndPoint takes the same parameters; everything after carriageway is optional and
        /// defaults to null.
        /// </summary>
        Task<Point> GetStartPoint(int roadID, DatabaseValue.Carriageway carriageway, int? chainageFrom = null, int? chainageTo = null, List<ChainageRange> applicableCouncilChainageRanges = null, List<ChainageRange> applicableContractChainageRanges = null, int? contractID = null);

        Task<Point> GetEndPoint(int roadID, DatabaseValue.Carriageway carriageway, int? chainageFrom = null, int? chainageTo = null, List<ChainageRange> applicableCouncilChainageRanges = null, List<ChainageRange> applicableContractChainageRanges = null, int? contractID = null);

        /// <summary>
        /// Here both range lists are required, unlike in GetStartPoint and GetEndPoint.
        /// </summary>
        Task<Point> GetPointAfterDualCarriageway(int roadID, int chainage, DatabaseValue.Carriageway carriageway, List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges);

        /// <summary>
        /// allowedBefore, allowedAfter and allowedOtherType all default to true, and
        /// applicableRange, contractID and preferredPointTypeIds default to null. The minimal call
        /// is therefore road, chainage and carriageway.
        /// </summary>
        Task<Point> GetUsablePoint(int roadID, int chainage, DatabaseValue.Carriageway carriageway, bool allowedBefore = true, bool allowedAfter = true, ChainageRange applicableRange = null, bool allowedOtherType = true, int? contractID = null, List<int> preferredPointTypeIds = null);

        /// <summary>
        /// preferredPointTypeContractID defaults to null.
        /// </summary>
        Task<Point> GetNearbyPoint(int roadID, double latitude, double longitude, DatabaseValue.Carriageway carriageway, int? preferredPointTypeContractID = null);

        /// <summary>
        /// Same coordinates and road as GetNearbyPoint, but it searches a list the caller supplies.
        /// </summary>
        Task<Point> GetNearbyPointFromPoints(List<Point> points, int roadID, double latitude, double longitude, DatabaseValue.Carriageway carriageway);
    }
}
