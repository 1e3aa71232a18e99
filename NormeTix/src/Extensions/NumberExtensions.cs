using System;

namespace NormeTix.Extensions
{
    public static class NumberExtensions
    {
        public static double? ToRadians(this double? degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static decimal RoundUp(this decimal value, decimal increment)
        {
            return Math.Ceiling(value / increment) * increment;
        }

        /// <summary>
        /// Rounds down to a multiple of the increment, or up when that would fall under the minimum.
        /// </summary>
        public static decimal RoundDown(this decimal value, decimal increment, decimal? minimum = null)
        {
            var rounded = Math.Floor(value / increment) * increment;
            return rounded < minimum ? value.RoundUp(increment) : rounded;
        }

        /// <summary>
        /// Rounds to the nearest multiple of the increment, halves away from zero, or up when that
        /// would fall under the minimum.
        /// </summary>
        public static decimal RoundNearest(this decimal value, decimal increment, decimal? minimum = null)
        {
            var rounded = Math.Round(value / increment, MidpointRounding.AwayFromZero) * increment;
            return rounded < minimum ? value.RoundUp(increment) : rounded;
        }
    }
}
