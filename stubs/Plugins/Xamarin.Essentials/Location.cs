// Stand-in for Xamarin.Essentials: a place on the earth, and the distance between two in kilometres
// (computed for real, along a great circle).
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        private const double EarthRadiusKilometers = 6371;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            return CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);
        }

        /// <summary>
        /// In this stub, units is ignored and the result is always in kilometres, unlike
        /// Xamarin.Essentials, which gives miles when they are asked for.
        /// </summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            double sinLatitude = Math.Sin(Radians(latitudeEnd - latitudeStart) / 2);
            double sinLongitude = Math.Sin(Radians(longitudeEnd - longitudeStart) / 2);
            double a = sinLatitude * sinLatitude + Math.Cos(Radians(latitudeStart)) * Math.Cos(Radians(latitudeEnd)) * sinLongitude * sinLongitude;
            return 2 * EarthRadiusKilometers * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
