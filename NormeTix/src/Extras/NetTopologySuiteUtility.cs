/*
 * Measures distances between WGS84 longitude/latitude geometries by projecting them into one UTM
 * zone and running NetTopologySuite's DistanceOp on the projected shapes. The zone comes from one
 * input's longitude, and both shapes go through that single transform, so the distance is planar
 * and in UTM metres. Line-string projection runs on a background task, logs the error and yields
 * null if it throws, and can be served from the cache service. Callers receive null whenever a
 * projection fails. A nested subclass of MapProjection makes its UTM zone calculation public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Services;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using MvvmCross;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using ProjNet.CoordinateSystems.Projections;

namespace NormeTix.Extras
{
    public static class NetTopologySuiteUtility
    {
        /// <summary>
        /// Projects only the point's X and Y through the transform, so no other ordinate reaches
        /// the new point.
        /// </summary>
        public static Point TransformPointIntoAnotherCoordinateSystem( this Point inputPoint, MathTransform transformer )
        {
            var (x, y) = transformer.Transform( inputPoint.X, inputPoint.Y );
            return new Point( x, y );
        }

        /// <summary>
        /// Projects every vertex on a thread-pool task. If the transform throws, it starts a
        /// critical log without awaiting it and returns null.
        /// </summary>
        public static async Task<LineString> TransformLineStringToCoordinateSystem( LineString inputLineString, MathTransform transformer )
        {
            return await Task.Run( () =>
            {
                try
                {
                    var coords = inputLineString.Coordinates.ToList();
                    // Vertices go to the transform as two-element X,Y arrays and null results are
                    // dropped, so the new line can have fewer vertices than the input.
                    return new LineString( transformer.TransformList( coords.ConvertAll( c => new[] { c.X, c.Y } ) ).ToList()
                        .Where( c => c != null ).ToList().ConvertAll( c => new Coordinate( c[ 0 ], c[ 1 ] ) ).ToArray() );
                }
                catch ( Exception ex )
                {
                    var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    // The log task is not awaited, so the null result returns at once.
                    Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog( LogLevel.Critical, "NetTopologySuiteUtility",
                        "Failed to transform a line string", ex, syncService.LastUsedHost, false ).DoNotAwait();

                    return null;
                }
            } );
        }

        /// <summary>
        /// Builds a WGS84 geographic to UTM transformation for the zone holding the longitude, for
        /// example zone 31 for longitude 1.5. False is passed as the library's zoneIsNorth flag.
        /// </summary>
        public static ICoordinateTransformation GetTransformationToUtmForLongitude( this double longitude )
        {
            GeographicCoordinateSystem cs = GeographicCoordinateSystem.WGS84;
            var projCs = ProjectedCoordinateSystem.WGS84_UTM( ( int ) MapProjectionExposer.CalcUtmZone( longitude ), false );
            return new CoordinateTransformationFactory().CreateFromCoordinateSystems( cs, projCs );
        }

        /// <summary>
        /// Builds the reverse transformation, from the caller's coordinate system back to WGS84
        /// geographic coordinates.
        /// </summary>
        public static ICoordinateTransformation GetTransformationFromUtm( this CoordinateSystem sourceCs )
        {
            var targetCs = GeographicCoordinateSystem.WGS84;
            return new CoordinateTransformationFactory().CreateFromCoordinateSystems( sourceCs, targetCs );
        }

        /// <summary>
        /// Gives the shortest distance from a point to a line string or a point. Any other geometry
        /// type, or a failed line projection, gives null.
        /// </summary>
        public static async Task<double?> GetDistanceToGeometry( Point point, Geometry geometry, ICacheService cacheService = null,
            CacheIdAndLinks cacheIdAndLinks = null )
        {
            // The zone comes from the query point's longitude, and both shapes use this one
            // transform.
            var transformer = GetTransformationToUtmForLongitude( point.X );
            Geometry transformedGeometry = null;
            if ( geometry is LineString lineString )
            {
                // The projected line is requested from the resolved cache service under the
                // caller's identifier and links, with the projection passed as the factory
                // delegate.
                cacheService = Mvx.IoCProvider.Resolve<ICacheService>();
                var result = await cacheService.GetByCustomKeyAsync( cacheIdAndLinks?.Identifier,
                    () => TransformLineStringToCoordinateSystem( lineString, transformer.MathTransform ), cacheIdAndLinks?.Links );
                transformedGeometry = result;
            }
            else if ( geometry is Point geometryPoint )
            {
                transformedGeometry = TransformPointIntoAnotherCoordinateSystem( geometryPoint, transformer.MathTransform );
            }

            // This also catches geometry types other than LineString and Point, which leave
            // transformedGeometry unset.
            if ( transformedGeometry == null )
            {
                return null;
            }

            var transformedPoint = TransformPointIntoAnotherCoordinateSystem( point, transformer.MathTransform );

            // DistanceOp runs on the thread pool and measures the two shapes in projected units.
            return await Task.Run( () => new DistanceOp( transformedGeometry, transformedPoint ).Distance() );
        }

        /// <summary>
        /// Gives the distance between two lines, both projected into the UTM zone of the second
        /// line's first vertex.
        /// </summary>
        public static async Task<double?> GetDistanceBetweenLines( LineString line1, LineString line2 )
        {
            // This comes first because StartPoint below needs line2 to have at least one vertex.
            if ( line1.NumPoints == 0 || line2.NumPoints == 0 )
            {
                return null;
            }

            var transformer = GetTransformationToUtmForLongitude( line2.StartPoint.X );

            var transformed = await Task.WhenAll( TransformLineStringToCoordinateSystem( line1, transformer.MathTransform ),
                TransformLineStringToCoordinateSystem( line2, transformer.MathTransform ) );

            // Each projection task yields null on failure, so both results are checked before
            // measuring.
            if ( transformed.IsNullOrEmpty() || transformed.Length != 2 || transformed[ 0 ] == null || transformed[ 1 ] == null )
            {
                return null;
            }

            return await Task.Run( () => new DistanceOp( transformed[ 0 ], transformed[ 1 ] ).Distance() );
        }

        /// <summary>
        /// Deriving from MapProjection gives access to its CalcUtmZone, which the new public static
        /// method re-exposes. The constructors only forward to the base.
        /// </summary>
        public abstract class MapProjectionExposer : MapProjection
        {
            public MapProjectionExposer( IEnumerable<ProjectionParameter> parameters )
                : base( parameters )
            {
            }

            public MapProjectionExposer( IEnumerable<ProjectionParameter> parameters, MapProjection inverse )
                : base( parameters, inverse )
            {
            }

            public new static long CalcUtmZone( double lon )
            {
                return MapProjection.CalcUtmZone( lon );
            }
        }
    }
}
