/*
 * Turns a point into an axis-aligned square polygon around it, so callers can test intersection
 * with a small area instead of an exact point.
 */
using NormeTix.Extensions;
using NetTopologySuite.Geometries;

namespace NormeTix.LocalModels
{
    public class BufferedPoint
    {
        public BufferedPoint(Point point, int bufferMetres)
        {
            // The two CalculatePosition calls use angles 180 apart, giving corners on opposite
            // sides of the point; Envelope sorts them into min and max itself.
            var envelope = new Envelope(
                point.Coordinate.CalculatePosition(bufferMetres, -45),
                point.Coordinate.CalculatePosition(bufferMetres, 135));

            // The first coordinate is repeated at the end because a LinearRing must be closed.
            Geometry = new Polygon(new LinearRing(new[]
            {
                new Coordinate(envelope.MinX, envelope.MinY),
                new Coordinate(envelope.MaxX, envelope.MinY),
                new Coordinate(envelope.MaxX, envelope.MaxY),
                new Coordinate(envelope.MinX, envelope.MaxY),
                new Coordinate(envelope.MinX, envelope.MinY),
            }));
        }

        public Geometry Geometry { get; private set; }
    }
}
