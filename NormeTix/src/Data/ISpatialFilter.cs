/*
 * Pairs a geometry and an integer radius with three methods that each take a field name and return
 * a string.
 */
using NetTopologySuite.Geometries;

namespace NormeTix.Data
{
    public interface ISpatialFilter
    {
        Geometry Geometry { get; set; }
        int Radius { get; set; }

        string Intersects(string field);
        string Contains(string field);
        string Distance(string field);
    }
}
