// Stand-in for Xamarin.Essentials: colours from hex strings (computed for real).
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class ColorConverters
    {
        /// <summary>
        /// Reads #RGB, #ARGB, #RRGGBB or #AARRGGBB (the # is optional); anything else gives Color.Empty.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex?.TrimStart('#') ?? "";
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(digit => new string(digit, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
                return Color.Empty;
            return Color.FromArgb((int)(hex.Length == 6 ? argb | 0xFF000000 : argb));
        }
    }
}
