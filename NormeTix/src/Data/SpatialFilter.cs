using NetTopologySuite.Geometries;

namespace NormeTix.Data
{
    /// <summary>
    /// Matches what lies within Radius metres of Geometry.
    /// </summary>
    public class SpatialFilter : ISpatialFilter, IDeepClonable
    {
        public SpatialFilter(Geometry geometry, int radius)
        {
            Geometry = geometry;
            Radius = radius;
        }

        public Geometry Geometry { get; set; }
        public int Radius { get; set; }

        /// <summary>
        /// With a radius the geometry is widened by it, which is the same as Distance.
        /// </summary>
        public string Intersects(string field)
        {
            return Radius > 0 ? Distance(field) : $"ST_Intersects({field}, {SpatialQueryUtility.GeometrySql(Geometry)}) = 1";
        }

        public string Contains(string field)
        {
            return $"ST_Contains({field}, {SpatialQueryUtility.GeometrySql(Geometry)}) = 1";
        }

        public string Distance(string field)
        {
            return $"{SpatialQueryUtility.Distance(field, Geometry)} <= {Radius}";
        }

        public IDeepClonable ShallowClone()
        {
            return MemberwiseClone() as SpatialFilter;
        }

        public IDeepClonable DeepClone()
        {
            var clone = (SpatialFilter)ShallowClone();
            clone.Geometry = Geometry?.Copy();
            return clone;
        }
    }
}
