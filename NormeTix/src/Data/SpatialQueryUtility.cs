using NetTopologySuite.Geometries;

namespace NormeTix.Data
{
    /// <summary>
    /// Spatialite expressions for hand-written SQL. Geometries go in as WKT in the database SRID.
    /// </summary>
    public static class SpatialQueryUtility
    {
        public static string GeometrySql(Geometry geometry)
        {
            return $"GeomFromText('{geometry.AsText()}', {DatabaseValue.SRID})";
        }

        /// <summary>
        /// The distance in metres (on the ellipsoid) between the column, or any spatial SQL
        /// expression, and the geometry.
        /// </summary>
        public static string Distance(string field, Geometry geometry)
        {
            return $"Distance({field}, {GeometrySql(geometry)}, 1)";
        }
    }
}
