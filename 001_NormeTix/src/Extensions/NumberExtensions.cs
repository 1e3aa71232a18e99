using System;

namespace NormeTix.Extensions
{
    public static class NumberExtensions
    {
        public static double? ToRadians(this double? degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
