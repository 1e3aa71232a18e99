/*
 * Converts between chainages (road distances in metres) and geographic positions on asset location
 * line strings. The line strings are loaded as WKB through raw SQL on the repository and parsed
 * into NetTopologySuite geometries. For measuring, each line is projected into a UTM zone chosen
 * by longitude, linear referencing runs on the projected copy, and extracted pieces are projected
 * back. Nearby survey points, which carry a recorded Forward or Reverse chainage and a GPS
 * position, correct the gap between a line's measured length and its recorded chainage range.
 * Parsed and projected geometries are shared through the cache service under keys tied to the
 * owning location. Failures are logged with the full sync host and turned into null results.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using ProjNet.CoordinateSystems.Transformations;
using MvvmCross;
using NetTopologySuite.IO;
using NetTopologySuite.LinearReferencing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LineString = NetTopologySuite.Geometries.LineString;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.Data.DataServices.AssetLocations
{
    /// <summary>
    /// Holds no state beyond the injected services. Asset location rows are fetched once and then
    /// passed between the overloads, which differ mainly in whether survey points come from the
    /// point service or from a list the caller has already loaded.
    /// </summary>
    public class AssetLocationService : IAssetLocationService
    {
        /// <summary>
        /// Holds parsed line strings keyed by the location id text, projected copies keyed by an
        /// identifier plus the target coordinate system name, and single asset locations keyed by
        /// id.
        /// </summary>
        private readonly ICacheService _cacheService;
        private readonly ILogService _logService;
        /// <summary>
        /// Supplies survey points: nearest to a coordinate through GetNearbyPoint and
        /// GetNearbyPointFromPoints, and through its Repository for lookups by chainage.
        /// </summary>
        private readonly Points.IPointService _pointService;
        /// <summary>
        /// Read only by GetRoadIdForAssetLocation, and only when an asset location has no RoadID
        /// from the road join.
        /// </summary>
        private readonly IReadableRepositoryAsync<Road> _roadRepository;

        public IReadableRepositoryAsync<AssetLocationWithWkb> Repository { get; }

        public AssetLocationService(
                IWritableRepositoryAsync<AssetLocationWithWkb> assetLocationRepository,
                ICacheService cacheService,
                ILogService logService,
                Points.IPointService pointService,
                IReadableRepositoryAsync<Road> roadRepository)
        {
            // The writable repository is kept behind the readable interface; this class only runs
            // queries (ExecuteQuery, ScalarAsync) and makes no writes.
            Repository = assetLocationRepository;
            _cacheService = cacheService;
            _logService = logService;
            _pointService = pointService;
            _roadRepository = roadRepository;
        }

        /// <summary>
        /// Returns active asset locations matching the filter in the filter's order, with RoadID
        /// filled from the joined road. The select list names Road._id, so filter.Joins() has to
        /// bring the Road table into the query. Any exception is logged as critical and null is
        /// returned, which callers can tell apart from an empty list.
        /// </summary>
        public async Task<List<AssetLocationWithWkb>> GetAssetLocations(IAssetLocationFilter filter, bool returnLocationWkb = true)
        {
            try
            {
                // AsBinary turns the stored geometry into WKB for WKBReader. With
                // returnLocationWkb false the column is left out and LocationWkb stays unset, so
                // callers that parse geometry must pass true.
                string substringQuery = returnLocationWkb ? ", AsBinary(AssetLocation.Location) as LocationWkb" : "";
                // The filter's Where() text is appended straight after the status test, so a
                // non-empty value has to begin with its own connective.
                string query = $"select AssetLocation.*{substringQuery}, Road._id as RoadID from AssetLocation {filter.Joins()} where AssetLocation.Status={(int)Status.Active} {filter.Where()} order by {filter.OrderBy()}";
                return await Repository.ExecuteQuery(query);
            }
            catch (Exception ex)
            {
                // Resolved only on failure, and used only for LastUsedHost in the log entry.
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"Unable to get asset locations", ex, fullSyncService.LastUsedHost, true);
                return null;
            }
        }

        /// <summary>
        /// Cached by id. The query left-joins Road on AssetID, so RoadID is null when no road
        /// shares the asset. Returns null when no row exists or the query throws; the error is
        /// logged in the latter case.
        /// </summary>
        private async Task<AssetLocationWithWkb> GetAssetLocation(int assetLocationId)
        {
            try
            {
                AssetLocationWithWkb assetLocation = await _cacheService.GetById(assetLocationId, async () =>
                {
                    string query = $"select AssetLocation.*, AsBinary(AssetLocation.Location) as LocationWkb, Road._id as RoadID from AssetLocation left outer join Road on AssetLocation.AssetID = Road.AssetID where AssetLocation._id={assetLocationId}";
                    List<AssetLocationWithWkb> assetLocations = await Repository.ExecuteQuery(query);
                    // When several roads share the AssetID the join yields several rows, and only
                    // the first is kept.
                    return assetLocations.IsNullOrEmpty() == true ? default : assetLocations[0];
                });
                return assetLocation;
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"Unable to get asset location with _id {assetLocationId}", ex, fullSyncService.LastUsedHost, true);
                return null;
            }
        }

        /// <summary>
        /// Snaps the point onto the line and returns its LinearLocation (segment index plus
        /// fraction) on the projected line, or null when no nearest point is found. Callers also
        /// apply the result to the unprojected line (GetPointForChainage), which relies on the
        /// projection keeping one vertex per input vertex.
        /// </summary>
        private async Task<LinearLocation> GetLinearLocationForPointOnLineString(LineString lineString, Point point, CacheIdAndLinks cacheIdAndLinks = null)
        {
            return await Task.Run(async () =>
            {
                // The UTM zone comes from the point's longitude. The cache key includes the target
                // system name, so projections into different zones are stored apart.
                ICoordinateTransformation transformer = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(point.Coordinate.X);
                // The key is the caller's identifier, a hyphen and the target system name, and the
                // links tie the entry to the owning location.
                LineString transformedGeometry = await _cacheService.GetByCustomKeyAsync(cacheIdAndLinks == null ? null : $"{cacheIdAndLinks?.Identifier}-{transformer.TargetCS.Name}", () => { return NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, transformer.MathTransform); }, cacheIdAndLinks?.Links);

                Point transformedPoint = NetTopologySuiteUtility.TransformPointIntoAnotherCoordinateSystem(point, transformer.MathTransform);
                // NearestPoints()[0] is the position on the first geometry (the projected line)
                // closest to the projected point.
                NetTopologySuite.Operation.Distance.DistanceOp locationFetcher = new NetTopologySuite.Operation.Distance.DistanceOp(transformedGeometry, transformedPoint);
                NetTopologySuite.Geometries.Coordinate[] nearestPoints = locationFetcher.NearestPoints();

                return nearestPoints == null || nearestPoints.Length == 0 ? null : LocationIndexOfPoint.IndexOf(transformedGeometry, nearestPoints[0]);
            });
        }

        /// <summary>
        /// Measures the projected length from the line's start to the location and rounds it to
        /// whole metres. The zone here comes from the line's first vertex. For example, 30% of the
        /// way along a 100 m second segment after a 250 m first segment gives 250 + 30 = 280.
        /// </summary>
        private async Task<int> GetMetresForLinearLocationOnLineString(LineString lineString, LinearLocation linearLocation, CacheIdAndLinks cacheIdAndLinks = null)
        {
            ICoordinateTransformation transformer = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(lineString.Coordinate.X);
            LineString transformedGeometry = await _cacheService.GetByCustomKeyAsync(cacheIdAndLinks == null ? null : $"{cacheIdAndLinks?.Identifier}-{transformer.TargetCS.Name}", () => { return NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, transformer.MathTransform); },
                cacheIdAndLinks?.Links);

            // Math.Round uses banker's rounding by default, so 12.5 becomes 12 and 13.5 becomes
            // 14.
            return await Task.Run(() => { return (int)Math.Round(LengthLocationMap.GetLength(transformedGeometry, linearLocation)); });
        }

        /// <summary>
        /// Turns a road chainage into metres along this line, using nearbyPoint as the correction
        /// point, and then into a LinearLocation on the projected line.
        /// </summary>
        private async Task<LinearLocation> GetLinearLocationForChainageOnLineString(AssetLocationWithWkb assetLocation, LineString lineString, int chainage, Models.Point nearbyPoint, CacheIdAndLinks cacheIdAndLinks = null)
        {
            // No point list is passed, so without a nearbyPoint the correction is skipped and the
            // chainage is offset only by ChainageFrom. A missing RoadID becomes 0.
            int lineStringChainage = await ConvertActualChainageToLineStringChainage(assetLocation, lineString, chainage, assetLocation.RoadID!.GetValueOrDefault(), null, nearbyPoint);

            ICoordinateTransformation transformer = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(lineString.Coordinate.X);
            LineString transformedGeometry = await _cacheService.GetByCustomKeyAsync(cacheIdAndLinks == null ? null : $"{cacheIdAndLinks?.Identifier}-{transformer.TargetCS.Name}", () => { return NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, transformer.MathTransform); },
                cacheIdAndLinks?.Links);

            return await Task.Run(() => { return LengthLocationMap.GetLocation(transformedGeometry, lineStringChainage); });
        }

        /// <summary>
        /// Returns the distance in whole metres from the line's start to the point's snapped
        /// position, or null when no snap is found. The same cache identifier is passed to both
        /// steps so the projected line is built once.
        /// </summary>
        public async Task<int?> GetMetresForPointOnLineString(LineString lineString, Point point, CacheIdAndLinks cacheIdAndLinks = null)
        {
            LinearLocation location = await GetLinearLocationForPointOnLineString(lineString, point, cacheIdAndLinks);
            if (location == null)
            {
                return default;
            }
            int metres = await GetMetresForLinearLocationOnLineString(lineString, location, cacheIdAndLinks);
            return metres;
        }

        /// <summary>
        /// Loads the asset location by id (cached), returns null when it is missing, and then
        /// delegates to the overload that takes the location.
        /// </summary>
        public async Task<int?> GetChainageForPoint(int assetLocationID, Point geoPoint, Models.Point nearbyPoint = null)
        {
            AssetLocationWithWkb assetLocation = await GetAssetLocation(assetLocationID);
            if (assetLocation == null)
            {
                return default;
            }
            return await GetChainageForPoint(assetLocation, geoPoint, nearbyPoint);
        }

        /// <summary>
        /// Result = measured metres + delta + ChainageFrom, where delta = survey point chainage −
        /// ChainageFrom − survey point's measured metres, capped at ChainageTo. Example:
        /// ChainageFrom 1000, ChainageTo 2000, geoPoint measured at 300 m, survey point Forward
        /// 1320 measured at 310 m gives delta 10 and a result of 1310. Returns null when the
        /// geometry is missing or the point cannot be snapped.
        /// </summary>
        public async Task<int?> GetChainageForPoint(AssetLocationWithWkb assetLocation, Point geoPoint, Models.Point nearbyPoint = null)
        {
            WKBReader reader = new WKBReader();
            // The plain id text is the cache key for the unprojected geometry, and the same key is
            // used by GetPointForChainage and GetSubstringsForChainage.
            LineString lineString = await _cacheService.GetByCustomKeyAsync(assetLocation._id.ToString(), () => { return Task.Run(() => { return reader.Read(assetLocation.LocationWkb) as LineString; }); },
                new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = assetLocation._id, LinkUniqueId = assetLocation.UniqueID } });

            if (lineString == null)
            {
                return null;
            }

            // True selects the "T"-prefixed identifier used for projected copies.
            CacheIdAndLinks cacheIdAndLinks = GeometryIdentifierForCache(assetLocation, true);

            int? plineStringMetres = await GetMetresForPointOnLineString(lineString, geoPoint, cacheIdAndLinks);
            if (plineStringMetres == null)
            {
                return default;
            }
            // Coordinate.Y is the latitude and X the longitude, matching the latitude, longitude
            // parameter order.
            nearbyPoint = nearbyPoint ?? await GetNearestPointForCoordinate(assetLocation, geoPoint.Coordinate.Y, geoPoint.Coordinate.X);
            int nearestPointDelta = 0;

            // Carriageway 0 reads Forward and 1 reads Reverse. Lifted comparisons with null are
            // false, so a null chainage, ChainageFrom or ChainageTo, or any other carriageway
            // value, leaves delta at 0.
            if (nearbyPoint?.GPSLat != null && nearbyPoint?.GPSLong != null &&
                (((assetLocation.Carriageway == 0 && nearbyPoint.Forward >= assetLocation.ChainageFrom && nearbyPoint.Forward <= assetLocation.ChainageTo) ||
                (assetLocation.Carriageway == 1 && nearbyPoint.Reverse >= assetLocation.ChainageFrom && nearbyPoint.Reverse <= assetLocation.ChainageTo))))
            {
                // GPSLong is passed as X and GPSLat as Y.
                int? nearestPointMetres = await GetMetresForPointOnLineString(lineString, new Point((double)nearbyPoint.GPSLong, (double)nearbyPoint.GPSLat), cacheIdAndLinks);
                if (nearestPointMetres != null)
                {
                    // A null operand makes the whole expression null, and ?? turns it into 0.
                    nearestPointDelta = (assetLocation.Carriageway == 0 ? nearbyPoint.Forward - assetLocation.ChainageFrom - nearestPointMetres :
                        nearbyPoint.Reverse - assetLocation.ChainageFrom - nearestPointMetres) ?? default;
                }
            }
            // A null ChainageFrom makes the sum null, which becomes 0.
            int DesireChainage = (plineStringMetres + nearestPointDelta + assetLocation.ChainageFrom) ?? default;
            // Only an upper bound is applied: when ChainageTo is null the cap is int.MaxValue. No
            // lower bound is applied.
            return Math.Min(DesireChainage, assetLocation.ChainageTo.HasValue ? assetLocation.ChainageTo.Value : int.MaxValue);
        }

        /// <summary>
        /// Same as the id overload, but with a preloaded point list and road id, so finding the
        /// nearby point needs no point query.
        /// </summary>
        public async Task<int?> GetChainageForPoint(int assetLocationID, List<Models.Point> points, int roadID, Point geoPoint, Models.Point nearbyPoint = null)
        {
            AssetLocationWithWkb assetLocation = await GetAssetLocation(assetLocationID);
            if (assetLocation == null)
            {
                return default;
            }
            return await GetChainageForPoint(assetLocation, points, roadID, geoPoint, nearbyPoint);
        }

        /// <summary>
        /// Works like the single-location overload above, except the nearby point comes from
        /// GetNearbyPointFromPoints over the supplied list and the result is not capped at
        /// ChainageTo.
        /// </summary>
        public async Task<int?> GetChainageForPoint(AssetLocationWithWkb assetLocation, List<Models.Point> points, int roadID, Point geoPoint, Models.Point nearbyPoint = null)
        {
            WKBReader reader = new WKBReader();
            LineString lineString = await _cacheService.GetByCustomKeyAsync(assetLocation._id.ToString(), () => { return Task.Run(() => { return reader.Read(assetLocation.LocationWkb) as LineString; }); },
                new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = assetLocation._id, LinkUniqueId = assetLocation.UniqueID } });

            if (lineString == null)
            {
                return null;
            }
            CacheIdAndLinks cacheIdAndLinks = GeometryIdentifierForCache(assetLocation, true);

            int? plineStringMetres = await GetMetresForPointOnLineString(lineString, geoPoint, cacheIdAndLinks);
            if (plineStringMetres == null)
            {
                return default;
            }
            nearbyPoint = nearbyPoint ?? await GetNearestPointForCoordinate(points, roadID, (Carriageway)assetLocation.Carriageway, geoPoint.Coordinate.Y, geoPoint.Coordinate.X);
            int nearestPointDelta = 0;

            if (nearbyPoint?.GPSLat != null && nearbyPoint?.GPSLong != null &&
                (((assetLocation.Carriageway == 0 && nearbyPoint.Forward >= assetLocation.ChainageFrom && nearbyPoint.Forward <= assetLocation.ChainageTo) ||
                (assetLocation.Carriageway == 1 && nearbyPoint.Reverse >= assetLocation.ChainageFrom && nearbyPoint.Reverse <= assetLocation.ChainageTo))))
            {
                int? nearestPointMetres = await GetMetresForPointOnLineString(lineString, new Point((double)nearbyPoint.GPSLong, (double)nearbyPoint.GPSLat), cacheIdAndLinks);
                if (nearestPointMetres != null)
                {
                    nearestPointDelta = (assetLocation.Carriageway == 0 ? nearbyPoint.Forward - assetLocation.ChainageFrom - nearestPointMetres :
                        nearbyPoint.Reverse - assetLocation.ChainageFrom - nearestPointMetres) ?? default;
                }
            }
            // Stays nullable: a null ChainageFrom yields null instead of 0.
            int? DesireChainage = plineStringMetres + nearestPointDelta + assetLocation.ChainageFrom;
            return DesireChainage;
        }

        /// <summary>
        /// Cuts the line between the positions where the two points snap onto it and returns the
        /// piece in geographic coordinates. If either point is null, the input line is returned
        /// unchanged.
        /// </summary>
        public async Task<LineString> TrimLineBetweenPoints(LineString lineString, Point startPoint, Point endPoint)
        {
            if (startPoint == null || endPoint == null)
            {
                return lineString;
            }
            // This projection, zoned by the start point's longitude, is used only for the fallback
            // length below.
            ICoordinateTransformation transformer = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(startPoint.Coordinate.X);
            LineString geometry = await NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, transformer.MathTransform);

            // Both measurements run at the same time. No cache identifier is given, so each one
            // projects the line itself.
            int?[] chainages = await Task.WhenAll(new Task<int?>[] {
                GetMetresForPointOnLineString(lineString, new Point(startPoint.X, startPoint.Y)),
                GetMetresForPointOnLineString(lineString, new Point(endPoint.X, endPoint.Y))
            });

            // If the start point cannot be snapped, the cut starts at 0.
            int startChainage = chainages[0] ?? default;
            // If the end point cannot be snapped, the cut ends at the projected length in whole
            // metres, and 0 if that projection is null.
            int lineLength = chainages[1] ?? (int)Math.Round(geometry?.Length ?? default);

            // Equal ends are widened into a 1 m span: 0 and 0 become 0 to 1, and 50 and 50 become
            // 49 to 50.
            if (startChainage == lineLength)
            {
                if (startChainage <= 0)
                {
                    lineLength = 1;
                }
                else
                {
                    startChainage = lineLength - 1;
                }
            }

            // The ends are not reordered when the start measures beyond the end.
            return await GetSubstringForLineStringChainages(lineString, startChainage, lineLength);
        }

        /// <summary>
        /// Prefers the RoadID from the join. Otherwise it takes the id of an active road with the
        /// same AssetID from the road repository, and null when there is none.
        /// </summary>
        private async Task<int?> GetRoadIdForAssetLocation(AssetLocationWithWkb assetLocation)
        {
            return assetLocation.RoadID ?? (await _roadRepository.FindAsync(road => road.AssetID == assetLocation.AssetID && road.Status == (int)Status.Active))?._id;
        }

        /// <summary>
        /// Runs the spatial distance expression from SpatialQueryUtility against the stored
        /// Location and reads the result as an int. This method has no catch, so query errors reach
        /// the caller.
        /// </summary>
        public async Task<int?> GetDistanceFromPoint(int assetLocationId, Point point)
        {
            int metres = await Repository.ScalarAsync<int>($"select {SpatialQueryUtility.Distance("Location", point)} from AssetLocation where _id={assetLocationId}");
            return metres;
        }

        /// <summary>
        /// A road id that cannot be resolved is passed on as 0. A null Carriageway makes the cast
        /// throw.
        /// </summary>
        private async Task<Models.Point> GetNearestPointForCoordinate(AssetLocationWithWkb assetLocation, double latitude, double longitude)
        {
            int? roadId = await GetRoadIdForAssetLocation(assetLocation);

            return await _pointService.GetNearbyPoint(roadId ?? default, latitude, longitude, (Carriageway)assetLocation.Carriageway!);
        }

        private async Task<Models.Point> GetNearestPointForCoordinate(List<Models.Point> points, int roadID, Carriageway carriageway, double latitude, double longitude)
        {
            return await _pointService.GetNearbyPointFromPoints(points, roadID, latitude, longitude, carriageway);
        }

        /// <summary>
        /// Loads every active point on the road that has a chainage for the carriageway and picks
        /// the one whose chainage is closest to the target. OrderBy is stable, so ties go to the
        /// first point in repository order. Returns null when the road or any such point is
        /// missing. Every carriageway other than Forward is treated as Reverse.
        /// </summary>
        private async Task<Models.Point> GetNearestPointForChainage(AssetLocationWithWkb assetLocation, Carriageway carriageway, int chainage)
        {
            int? roadId = await GetRoadIdForAssetLocation(assetLocation);
            if (roadId == null)
            {
                return null;
            }

            Models.Point nearbyPoint;
            if (carriageway == Carriageway.Forward)
            {
                nearbyPoint = (await _pointService.Repository.WhereAsync(p => p.RoadID == roadId && p.Forward != null && p.Status == (int)Status.Active)).OrderBy(p => Math.Abs((Int32)p.Forward! - chainage)).FirstOrDefault();
            }
            else
            {
                nearbyPoint =
                (await _pointService.Repository.WhereAsync(p => p.RoadID == roadId && p.Reverse != null && p.Status == (int)Status.Active)).OrderBy(p => Math.Abs((Int32)p.Reverse! - chainage)).FirstOrDefault();
            }
            return nearbyPoint;
        }

        /// <summary>
        /// Same choice as GetNearestPointForChainage, but over an in-memory list and without the
        /// Status filter. An empty or non-matching list gives null.
        /// </summary>
        private Models.Point GetNearestPointFromList(List<Models.Point> allPoints, int roadID, Carriageway carriageway, int chainage)
        {
            if (carriageway != Carriageway.Forward)
            {
                Models.Point nearbyPoint =
                    allPoints.Where(p => p.RoadID == roadID && p.Reverse != null).OrderBy(p => Math.Abs((Int32)p.Reverse! - chainage)).FirstOrDefault();
                    return nearbyPoint;
            }
            else
            {
                Models.Point nearbyPoint =
                    allPoints.Where(p => p.RoadID == roadID && p.Forward != null).OrderBy(p => Math.Abs((Int32)p.Forward! - chainage)).FirstOrDefault();
                    return nearbyPoint;
            }
        }

        /// <summary>
        /// Reads the geometry, turns the chainage into a LinearLocation with a survey point
        /// correction, and returns the coordinate at that location on the unprojected line, so the
        /// result is geographic. On failure it logs without waiting and returns null.
        /// </summary>
        public async Task<Point> GetPointForChainage(AssetLocationWithWkb assetLocation, int chainage, Models.Point nearbyPoint = null)
        {
            try
            {
                WKBReader reader = new WKBReader();
                LineString lineString = await _cacheService.GetByCustomKeyAsync(assetLocation._id.ToString(), () => { return Task.Run(() => { return reader.Read(assetLocation.LocationWkb) as LineString; }); },
                    new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = assetLocation._id, LinkUniqueId = assetLocation.UniqueID } });

                if (lineString == null)
                {
                    return null;
                }
                
                // When no nearbyPoint is given, the survey point with the closest chainage is
                // queried first. The location is measured on the projected line but resolved
                // against the unprojected one, so both must share vertex indices.
                NetTopologySuite.Geometries.Coordinate coordinate = (await GetLinearLocationForChainageOnLineString(assetLocation, lineString, chainage, nearbyPoint ?? await GetNearestPointForChainage(assetLocation, (Carriageway)assetLocation.Carriageway!, chainage))).GetCoordinate(lineString);

                return new Point(coordinate.X, coordinate.Y);
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                // Not awaited, so the method returns null at once while the log entry is written.
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"{nameof(GetPointForChainage)} called with asset location {assetLocation?._id}, chainage {chainage}, nearbyPoint {nearbyPoint?._id}.", ex, fullSyncService.LastUsedHost, true).DoNotAwait();
                return null;
            }
        }

        /// <summary>
        /// Same as the overload above, but the survey point is chosen from the supplied list
        /// without Status filtering, so no point query runs.
        /// </summary>
        public async Task<Point> GetPointForChainage(AssetLocationWithWkb assetLocation, List<Models.Point> allPoints, int roadID, int chainage, Models.Point nearbyPoint = null)
        {
            try
            {
                WKBReader reader = new WKBReader();
                LineString lineString = await _cacheService.GetByCustomKeyAsync(assetLocation._id.ToString(), () => { return Task.Run(() => { return reader.Read(assetLocation.LocationWkb) as LineString; }); },
                    new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = assetLocation._id, LinkUniqueId = assetLocation.UniqueID } });

                if (lineString == null)
                {
                    return null;
                }

                NetTopologySuite.Geometries.Coordinate coordinate = (await GetLinearLocationForChainageOnLineString(assetLocation, lineString, chainage, nearbyPoint ?? GetNearestPointFromList(allPoints, roadID, (Carriageway)assetLocation.Carriageway!, chainage)))
                    .GetCoordinate(lineString);

                return new Point(coordinate.X, coordinate.Y);
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"{nameof(GetPointForChainage)} called with asset location {assetLocation?._id}, chainage {chainage}, nearbyPoint {nearbyPoint?._id}.", ex, fullSyncService.LastUsedHost, true).DoNotAwait();
                return null;
            }
        }

        /// <summary>
        /// Returns metres along the line for a road chainage, never below 0. With a usable survey
        /// point, the result is the point's measured metres plus (target chainage − point
        /// chainage); otherwise it is target − ChainageFrom. Example: ChainageFrom 1000, target
        /// 1500, point Forward 1480 measured at 470 m gives 490, and without the point it gives
        /// 500.
        /// </summary>
        private async Task<int> ConvertActualChainageToLineStringChainage(ILocationWithWkb location, LineString lineString,
            int actualChainage, int roadID, List<Models.Point> allPoints, Models.Point nearbyPoint)
        {
            LinearLocation nearestPointLinearLocation = await GetLinearLocationForNearestPointToChainage(location, lineString, actualChainage, roadID, allPoints, nearbyPoint);

            if (nearestPointLinearLocation == null)
            {
                // If I can't find it then assume that there's no nearby point by actually assigning it to Point(0,0); 
                nearestPointLinearLocation = new LinearLocation(0, 0);
                // Clearing the point sends the method into the ChainageFrom fallback below.
                nearbyPoint = null;
            }
            // Uses the projected-copy cache identifier, so this shares the projected line with the
            // other measurements of the same location.
            int pLineStringMetres = await GetMetresForLinearLocationOnLineString(lineString, nearestPointLinearLocation, GeometryIdentifierForCache(location, true));

            if (nearbyPoint != null)
            {
                // A null Forward or Reverse gives a delta of 0, so the result is just the point's
                // measured metres.
                int nearestPointDelta = (location.Carriageway == 0 ? actualChainage - nearbyPoint.Forward : actualChainage - nearbyPoint.Reverse) ?? default;
                return Math.Max(0, pLineStringMetres + nearestPointDelta);
            }

            // A null ChainageFrom counts as 0, so the chainage is taken directly as metres.
            return Math.Max(0, actualChainage - (location?.ChainageFrom ?? default));
        }

        /// <summary>
        /// Returns the survey point's LinearLocation on the projected line when that point has a
        /// chainage for the location's carriageway within ChainageFrom to ChainageTo. Otherwise, or
        /// on any error, it returns null; errors are logged without waiting.
        /// </summary>
        private async Task<LinearLocation> GetLinearLocationForNearestPointToChainage(ILocationWithWkb location, LineString lineString,
            int actualChainage, int roadID, List<Models.Point> allPoints = null, Models.Point nearbyPoint = null)
        {
            try
            {
                if (location == null || location.Carriageway == null)
                {
                    IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"GetLinearLocationForNearestPointToChainage called with null assetLocation or null carriageway.",
                        fullSyncService.LastUsedHost, true).DoNotAwait();
                    return null;
                }

                // Without an explicit point and without a list, the search runs over an empty list
                // and yields null.
                Models.Point nearestPoint = nearbyPoint ?? GetNearestPointFromList(allPoints ?? new List<Models.Point>(), roadID, (Carriageway)location.Carriageway, actualChainage);
                if (nearestPoint != null && (
                    (location.Carriageway == 0 && nearestPoint.Forward >= location.ChainageFrom && nearestPoint.Forward <= location.ChainageTo)
                    || (location.Carriageway == 1 && nearestPoint.Reverse >= location.ChainageFrom && nearestPoint.Reverse <= location.ChainageTo)))
                {
                    // A null GPS value makes the cast throw, and the exception is logged and
                    // turned into null by the catch below.
                    return await GetLinearLocationForPointOnLineString(lineString, new Point((double)(Decimal)nearestPoint.GPSLong!, (double)(Decimal)nearestPoint.GPSLat!), GeometryIdentifierForCache(location, true));
                }
                return null;
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"{nameof(GetLinearLocationForNearestPointToChainage)} called with asset location {location?._id}, actual chainage {actualChainage}, nearbyPoint {nearbyPoint?._id}.", ex, fullSyncService.LastUsedHost, true).DoNotAwait();
                return null;
            }
        }

        /// <summary>
        /// Loads the asset location by id (cached) and returns null when it is missing.
        /// </summary>
        public async Task<LineString> GetSubstringForChainage(int assetLocationId, int chainageFrom, int chainageTo)
        {
            AssetLocationWithWkb assetLocation = await GetAssetLocation(assetLocationId);
            if (assetLocation == null)
            {
                return null;
            }
            return await GetSubstringForChainage(assetLocation, chainageFrom, chainageTo);
        }

        /// <summary>
        /// Finds the survey points closest to both chainages at the same time, querying the point
        /// repository once for each end.
        /// </summary>
        private async Task<LineString> GetSubstringForChainage(AssetLocationWithWkb assetLocation, int chainageFrom, int chainageTo)
        {
            Models.Point[] points = await Task.WhenAll(new Task<Models.Point>[] {
                    GetNearestPointForChainage(assetLocation, (Carriageway)assetLocation.Carriageway!, chainageFrom)
                ,   GetNearestPointForChainage(assetLocation, (Carriageway)assetLocation.Carriageway!, chainageTo) });

            Models.Point startPoint = points[0];
            Models.Point endPoint = points[1];

            return await GetSubstringForLineStringChainages(assetLocation, startPoint, chainageFrom, endPoint, chainageTo);
        }

        /// <summary>
        /// Uses survey points from the caller's list, with no Status filtering. A null RoadID
        /// becomes 0, which then matches only points whose RoadID is 0.
        /// </summary>
        public async Task<LineString> GetSubstringForChainage(ILocationWithWkb location, int chainageFrom, int chainageTo, List<Models.Point> allPoints)
        {
            Models.Point startPoint = GetNearestPointFromList(allPoints, location.RoadID.GetValueOrDefault(), (Carriageway)location.Carriageway!, chainageFrom);
            Models.Point endPoint = GetNearestPointFromList(allPoints, location.RoadID.GetValueOrDefault(), (Carriageway)location.Carriageway!, chainageTo);

            return await GetSubstringForLineStringChainages(location, startPoint, chainageFrom, endPoint, chainageTo);
        }

        /// <summary>
        /// Parses the location's geometry under its unprojected identifier, turns both road
        /// chainages into line metres using their own survey points, and cuts the piece between
        /// them. Returns null on a missing WKB or geometry, or on any exception after logging it.
        /// </summary>
        private async Task<LineString> GetSubstringForLineStringChainages(ILocationWithWkb location, Models.Point startPoint, int chainageFrom, Models.Point endPoint, int chainageTo)
        {
            try
            {
                WKBReader reader = new WKBReader();
                
                // Also covers a null location, so the catch below can use location._id.
                if (location?.LocationWkb == null)
                {
                    return null;
                }

                // False gives the identifier without "T" ("AL…" or "IL…"). An unsaved location
                // (_id 0) gets null, so the key and links are null.
                CacheIdAndLinks cacheIdAndLinks = GeometryIdentifierForCache(location, false);
                LineString lineString = await _cacheService.GetByCustomKeyAsync(cacheIdAndLinks?.Identifier, () => { return Task.Run(() => { return reader.Read(location.LocationWkb) as LineString; }); },
                    cacheIdAndLinks?.Links);

                if (lineString == null)
                {
                    return null;
                }

                // Both ends are converted at the same time, and only the passed start and end
                // points serve as correction points.
                int[] chainages = await Task.WhenAll(new Task<int>[] {
                        ConvertActualChainageToLineStringChainage(location, lineString, chainageFrom, location.RoadID.GetValueOrDefault(), null, startPoint)
                    ,   ConvertActualChainageToLineStringChainage(location, lineString, chainageTo, location.RoadID.GetValueOrDefault(), null, endPoint)
                });
                int convertedChainageFrom = chainages[0];
                int convertedChainageTo = chainages[1];

                return await GetSubstringForLineStringChainages(lineString, convertedChainageFrom, convertedChainageTo, GeometryIdentifierForCache(location, true));
            }
            catch (Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService),
                    $"Failed to GetSubstringForLineStringChainages, asset location {location._id}/{location.UniqueID}, start point {startPoint?._id}/{startPoint?.UniqueID}, end point {endPoint?._id}/{endPoint?.UniqueID}, chainage from {chainageFrom}, chainage to {chainageTo}", ex, fullSyncService.LastUsedHost).DoNotAwait();
                return null;
            }
        }

        /// <summary>
        /// Both chainages are metres from the line's start. The line is projected into the zone of
        /// its first vertex (cached under the identifier plus the zone name), cut between the two
        /// lengths and projected back with the inverse of the same zone. When the extracted piece
        /// is not a LineString, the as cast gives null and so does the method.
        /// </summary>
        private async Task<LineString> GetSubstringForLineStringChainages(LineString lineString, int chainageFrom, int chainageTo, CacheIdAndLinks cacheIdAndLinks = null)
        {
            ICoordinateTransformation coordinateSystem = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(lineString.Coordinate.X);
            LineString transformedGeometry = await _cacheService.GetByCustomKeyAsync(cacheIdAndLinks == null ? null : $"{cacheIdAndLinks?.Identifier}-{coordinateSystem.TargetCS.Name}", () => { return NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, coordinateSystem.MathTransform); }, cacheIdAndLinks?.Links);
            LineString backToGeo = await Task.Run(() =>
            {
                LengthLocationMap map = new LengthLocationMap(transformedGeometry);
                LinearLocation start = map.GetLocation(chainageFrom);
                LinearLocation end = map.GetLocation(chainageTo);
                LineString newGeometrySection = new ExtractLineByLocation(transformedGeometry).Extract(start, end) as LineString;
                return newGeometrySection;
            });
            if (backToGeo == null)
            {
                return null;
            }

            // Uses the same target system as the forward projection, so the output is back in the
            // input's coordinate system.
            ICoordinateTransformation transformBack = NetTopologySuiteUtility.GetTransformationFromUtm(coordinateSystem.TargetCS);                
            return await NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(backToGeo, transformBack.MathTransform);
        }

        /// <summary>
        /// Queries active asset locations for the asset and carriageway that the filter selects by
        /// chainage. Returns null if that query fails; otherwise it returns the pieces covering the
        /// range.
        /// </summary>
        public async Task<List<LineString>> GetSubstringsForChainage(int assetId, Carriageway carriageway, int chainageFrom, int chainageTo)
        {
            AssetLocationFilter filter = new AssetLocationFilter { AssetID = assetId, Carriageway = carriageway, ChainageFrom = chainageFrom, ChainageTo = chainageTo };
            List<AssetLocationWithWkb> assetLocations = await GetAssetLocations(filter, true);
            if (assetLocations == null)
            {
                return null;
            }
            return await GetSubstringsForChainage(assetLocations, chainageFrom, chainageTo);
        }

        /// <summary>
        /// Returns one line per location that overlaps the range, in input order. Locations fully
        /// inside give their whole line; those that partly overlap are cut to the overlap. For
        /// example, range 1000–1500 and a location 800–1200 give the 1000–1200 piece. Locations
        /// with a null ChainageFrom or ChainageTo fail both tests and are skipped, as are pieces
        /// that come back null.
        /// </summary>
        public async Task<List<LineString>> GetSubstringsForChainage(List<AssetLocationWithWkb> assetLocations, int chainageFrom, int chainageTo, string cacheKeyModifier = null)
        {
            List<LineString> geometries = new List<LineString>();

            WKBReader reader = new WKBReader();
            foreach (AssetLocationWithWkb assetLocation in assetLocations)
            {
                if (assetLocation.ChainageFrom >= chainageFrom && assetLocation.ChainageTo <= chainageTo)
                {
                    // cacheKeyModifier keeps this entry apart from the plain id key that other
                    // methods use.
                    LineString lineString = await _cacheService.GetByCustomKeyAsync($"{assetLocation._id}{cacheKeyModifier ?? ""}", () => { return Task.Run(() => { return reader.Read(assetLocation.LocationWkb) as LineString; }); },
                        new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = assetLocation._id, LinkUniqueId = assetLocation.UniqueID } });
                    if (lineString != null)
                    {
                        geometries.Add(lineString);
                    }
                }
                else if (assetLocation.ChainageFrom <= chainageTo && assetLocation.ChainageTo >= chainageFrom)
                {
                    // Goes through the repository-backed point lookup, so each partly overlapping
                    // location costs two point queries.
                    LineString lineString = await GetSubstringForChainage(assetLocation, Math.Max(assetLocation.ChainageFrom!.Value, chainageFrom), Math.Min(assetLocation.ChainageTo!.Value, chainageTo));
                    if (lineString != null)
                    {
                        geometries.Add(lineString);
                    }
                }
            }
            return geometries;
        }

        /// <summary>
        /// Returns a line offset by the given number of metres and projected back, or null after
        /// logging on any failure. The line is projected by the zone of its first vertex, cleared
        /// of repeated vertices and offset in metres; the sign of metres selects the side.
        /// </summary>
        public async Task<LineString> GetOffsetLineString(LineString lineString, int metres)
        {
            try
            {
                ICoordinateTransformation transformer = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(lineString.Coordinate.X);
                ICoordinateTransformation transformBack = NetTopologySuiteUtility.GetTransformationFromUtm(transformer.TargetCS);
                LineString geometry = await NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(lineString, transformer.MathTransform);

                if (geometry == null)
                {
                    return null;
                }
                // Repeated consecutive vertices are removed before the offset curve is built.
                geometry = MakeLineValid(geometry);
                // A curve that is not a LineString raises an exception, which the catch logs and
                // turns into null.
                LineString offsetLine = await NetTopologySuiteUtility.TransformLineStringToCoordinateSystem(
                    (new NetTopologySuite.Operation.Buffer.OffsetCurve(geometry, metres, new NetTopologySuite.Operation.Buffer.BufferParameters { SimplifyFactor = 0.01 }).GetCurve() as NetTopologySuite.Geometries.LineString) ?? throw new Exception("Curve was not a line string"),
                    transformBack.MathTransform);
                return offsetLine;
            }
            catch(Exception ex)
            {
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetLocationService), $"Failed to {nameof(GetOffsetLineString)} for {lineString?.Coordinate}... and {metres} metres", 
                    ex, fullSyncService.LastUsedHost);
                return null;
            }
        }

        /// <summary>
        /// Keeps the first vertex and every vertex whose X or Y differs from the last kept one; Z
        /// is ignored. For example, (0,0),(0,0),(5,0),(5,0),(5,3) becomes (0,0),(5,0),(5,3). Only
        /// consecutive repeats are dropped, so a later return to an earlier vertex is kept.
        /// </summary>
        public LineString MakeLineValid(LineString inputLine)
        {
            NetTopologySuite.Geometries.Geometry inputGeometry = inputLine;
            List<NetTopologySuite.Geometries.Coordinate> validCoords = new List<NetTopologySuite.Geometries.Coordinate>(inputGeometry.Coordinates.Length);

            bool first = true;
            NetTopologySuite.Geometries.Coordinate previousCoord = null;
            foreach (NetTopologySuite.Geometries.Coordinate coord in inputGeometry.Coordinates)
            {
                if (first)
                {
                    first = false;
                    previousCoord = coord;
                    validCoords.Add(coord);
                }
                else
                {
                    if (coord.X != previousCoord!.X || coord.Y != previousCoord.Y)
                    {
                        validCoords.Add(coord);
                        previousCoord = coord;
                    }
                }
            }
            return new LineString(validCoords.ToArray());
        }

        /// <summary>
        /// Identifiers are "AL{id}-{carriageway}" for asset locations (a location flipped onto the
        /// other carriageway is another geometry) and "IL{id}-{assetLocationId}" for inspection
        /// locations, prefixed with "T" when projected. For example, asset location 42 on carriageway
        /// 0 projected is "TAL42-0". An inspection entry is also linked to its asset location, so a
        /// change to either drops it.
        /// </summary>
        private static CacheIdAndLinks GeometryIdentifierForCache(ILocationWithWkb location, bool isTransformed)
        {
            // An unsaved location has no id to key on, so callers then pass a null key and null
            // links.
            if (location._id == 0)
            {
                return null;
            }
            else if (location is AssetLocationWithWkb assetLocation)
            {
                // The carriageway is part of the identifier, so one row keyed under two
                // carriageway values gets two entries, while the link to the row is shared.
                return new CacheIdAndLinks { Identifier = $"{(isTransformed ? "T" : "")}AL{location._id}-{assetLocation.Carriageway}", Links = new List<CacheLink> { new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = location._id, LinkUniqueId = location.UniqueID} } };
            }
            else if (location is InspectionLocation inspectionLocation)
            {
                // The asset location link carries only the id, with no unique id.
                return new CacheIdAndLinks { Identifier = $"{(isTransformed ? "T" : "")}IL{location._id}-{inspectionLocation.AssetLocationID}", 
                    Links = new List<CacheLink> {
                            new CacheLink { LinkType = typeof(Inspection), LinkId = location._id, LinkUniqueId = location.UniqueID},
                            new CacheLink { LinkType = typeof(AssetLocationWithWkb), LinkId = inspectionLocation.AssetLocationID, LinkUniqueId = null} 
                        }
                };
            }
            // Other ILocationWithWkb types get no identifier, and callers then use a null key and
            // null links.
            return null;
        }
    }
}
