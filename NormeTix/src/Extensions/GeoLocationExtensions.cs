using System;
using System.Globalization;
using MvvmCross.Plugin.Location;

namespace NormeTix.Extensions
{
    public static class GeoLocationExtensions
    {
        private const double EarthRadiusMetres = 6371000;

        /// <summary>
        /// Great-circle distance in metres.
        /// </summary>
        public static double DistanceTo(this MvxGeoLocation location, double latitude, double longitude)
        {
            var lat1 = location.Coordinates.Latitude * Math.PI / 180;
            var lat2 = latitude * Math.PI / 180;
            var dLat = lat2 - lat1;
            var dLon = (longitude - location.Coordinates.Longitude) * Math.PI / 180;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public static double DistanceTo(this MvxGeoLocation location, MvxGeoLocation other)
        {
            return location.DistanceTo(other.Coordinates.Latitude, other.Coordinates.Longitude);
        }

        /// <summary>
        /// The distance for display: metres under a kilometre, otherwise kilometres to one place.
        /// </summary>
        public static string DistanceToAbbreviated(this MvxGeoLocation location, double latitude, double longitude)
        {
            var metres = location.DistanceTo(latitude, longitude);
            return metres < 1000 ? $"{metres:0} m" : $"{metres / 1000:0.0} km";
        }

        /// <summary>
        /// The location as a Spatialite point in the database SRID, for hand-written SQL.
        /// </summary>
        public static string ForSql(this MvxGeoLocation location)
        {
            return string.Format(CultureInfo.InvariantCulture, "ST_PointFromText('POINT({0} {1})', {2})",
                location.Coordinates.Longitude, location.Coordinates.Latitude, DatabaseValue.SRID);
        }
    }
}
