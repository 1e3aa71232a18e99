/*
 * Inverts a boolean in both directions, so a two-way binding through it writes back the original
 * value.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace NormeTix.Converters
{
    public class NotConverter : MvxValueConverter<Boolean, Boolean>
    {
        protected override Boolean Convert(Boolean value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }

        protected override Boolean ConvertBack(Boolean value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value; ;
        }
    }
}
