/*
 * Parses a hex colour string into an Android colour, whether or not the string has a leading '#'.
 */
using System;
using System.Globalization;
using Android.Graphics;
using MvvmCross.Converters;

namespace NormeTix.Droid.Converters
{
    public class HexStringToColourConverter : MvxValueConverter<string, Color>
    {
        protected override Color Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                value = "000000";
            }
            // Leading hashes are stripped and one is added back, so "ff0000" and "#ff0000" both
            // parse as "#ff0000". Null becomes black.
            return Color.ParseColor("#" + value.TrimStart('#'));
        }
    }
}
