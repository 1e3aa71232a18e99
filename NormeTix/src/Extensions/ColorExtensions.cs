/*
 * Formats a colour as eight hex digits, alpha first, then red, green and blue.
 */
using System.Drawing;

namespace NormeTix.Extensions
{
    public static class ColorExtensions
    {
        public static string ToHexString(this Color colour)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", colour.A, colour.R, colour.G, colour.B);
        }
    }
}
