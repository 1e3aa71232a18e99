using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Threading.Tasks;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.Data.DataServices.AssetLocations
{
    /// <summary>
    /// Queries asset locations and converts between chainage and map points along their lines.
    /// </summary>
    public interface IAssetLocationService
    {
        IReadableRepositoryAsync<AssetLocationWithWkb> Repository { get; }

        /// <summary>
        /// Pass false for returnLocationWkb to skip loading the geometry when only the row fields
        /// are needed.
        /// </summary>
        Task<List<AssetLocationWithWkb>> GetAssetLocations(IAssetLocationFilter filter, bool returnLocationWkb = true);

        // Overloads with AssetLocation param, so don't need to go fetching it again for each function
        // Will fetch polyine, NTS LineString
        Task<int?> GetChainageForPoint(int assetLocationID, Point geoPoint, Models.Point nearbyPoint = null);
        /// <summary>
        /// Takes an already loaded location so repeated calls skip fetching it again; the result is
        /// null when no chainage can be found.
        /// </summary>
        Task<int?> GetChainageForPoint(AssetLocationWithWkb assetLocation, Point geoPoint, Models.Point nearbyPoint = null);
        // Will fetch contract/road/asset points + polyine, NTS LineString
        Task<int?> GetChainageForPoint(int assetLocationID, List<Models.Point> points, int roadID, Point geoPoint, Models.Point nearbyPoint = null);
        /// <summary>
        /// The points list and roadID let the chainage be matched against known contract, road and
        /// asset points on that road.
        /// </summary>
        Task<int?> GetChainageForPoint(AssetLocationWithWkb assetLocation, List<Models.Point> points, int roadID, Point geoPoint, Models.Point nearbyPoint = null);
        // Will fetch reverse length of asset location, NTS Point
        Task<Point> GetPointForChainage(AssetLocationWithWkb assetLocation, int chainage, Models.Point nearbyPoint = null);
        /// <summary>
        /// Reverse of the chainage lookup: it returns the map point that lies at the given chainage
        /// on the location's line.
        /// </summary>
        Task<Point> GetPointForChainage(AssetLocationWithWkb assetLocation, List<Models.Point> allPoints, int roadID, int chainage, Models.Point nearbyPoint = null);

        /// <summary>
        /// Distance in whole metres between the asset location and the point, or null when none can
        /// be worked out.
        /// </summary>
        Task<int?> GetDistanceFromPoint(int assetLocationId, Point point);

        /// <summary>
        /// Cuts out the part of the location's line from chainageFrom to chainageTo.
        /// </summary>
        Task<LineString> GetSubstringForChainage(int assetLocationId, int chainageFrom, int chainageTo);
        Task<LineString> GetSubstringForChainage(ILocationWithWkb location, int chainageFrom, int chainageTo, List<Models.Point> allPoints);
        /// <summary>
        /// One asset can have several locations on a carriageway, so this returns one line piece
        /// for each.
        /// </summary>
        Task<List<LineString>> GetSubstringsForChainage(int assetId, Carriageway carriageway, int chainageFrom, int chainageTo);
        /// <summary>
        /// The cacheKeyModifier keeps cached results for the same locations and range apart when
        /// callers need different variants.
        /// </summary>
        Task<List<LineString>> GetSubstringsForChainage(List<AssetLocationWithWkb> assetLocations, int chainageFrom, int chainageTo, string cacheKeyModifier = null);
        /// <summary>
        /// Returns the part of the line between the two points.
        /// </summary>
        Task<LineString> TrimLineBetweenPoints(LineString lineString, Point startPoint, Point endPoint);

        /// <summary>
        /// Metres from LineString.StartPoint returning nullable Ints and passing null if the points parameters are null to make it easier to use
        /// </summary>
        /// <param name="lineString"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        Task<int?> GetMetresForPointOnLineString(LineString lineString, Point point, CacheIdAndLinks cacheIdAndLinks = null);
        /// <summary>
        /// Returns a copy of the line shifted sideways by the given number of metres.
        /// </summary>
        Task<LineString> GetOffsetLineString(LineString lineString, int metres);
    }
}
