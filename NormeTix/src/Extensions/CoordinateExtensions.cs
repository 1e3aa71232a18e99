using System;
using NetTopologySuite.Geometries;

namespace NormeTix.Extensions
{
    public static class CoordinateExtensions
    {
        private const double EarthRadiusMetres = 6371000;

        /// <summary>
        /// The coordinate reached from this longitude (X) and latitude (Y) by going the given
        /// metres on the given bearing (degrees clockwise from north), on a spherical earth.
        /// </summary>
        public static Coordinate CalculatePosition(this Coordinate start, double metres, double bearingDegrees)
        {
            var distance = metres / EarthRadiusMetres;
            var bearing = bearingDegrees * Math.PI / 180;
            var latitude = start.Y * Math.PI / 180;
            var longitude = start.X * Math.PI / 180;

            var newLatitude = Math.Asin(Math.Sin(latitude) * Math.Cos(distance) + Math.Cos(latitude) * Math.Sin(distance) * Math.Cos(bearing));
            var newLongitude = longitude + Math.Atan2(Math.Sin(bearing) * Math.Sin(distance) * Math.Cos(latitude), Math.Cos(distance) - Math.Sin(latitude) * Math.Sin(newLatitude));

            return new Coordinate(newLongitude * 180 / Math.PI, newLatitude * 180 / Math.PI);
        }
    }
}
