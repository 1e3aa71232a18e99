/*
 * Maps a bound boolean to a view alpha: true gives fully opaque (1) and false gives half
 * transparent (0.5).
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class BoolToAlphaConverter : MvxValueConverter<bool, float>
    {
        protected override float Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? 1f : .5f;
        }
    }
}
