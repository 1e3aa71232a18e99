/*
 * Mirrors the equality converter with a negated result. A parameter that is null or not of type T
 * counts as not equal and gives true.
 */
using System;
using MvvmCross.UI;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Converters;

namespace NormeTix.Converters
{
    public class ValueNotEqualConverter<T> : MvxValueConverter<T, Boolean>
    {
        protected override Boolean Convert(T value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is T))
            {
                return true;
            }
            return !Object.Equals(value, (parameter));
        }
    }
}
