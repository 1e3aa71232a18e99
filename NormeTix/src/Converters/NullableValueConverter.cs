/*
 * Passes values to the view unchanged. On the way back, null or any value whose ToString is empty
 * becomes null, so clearing a text field stores null rather than an empty string.
 */
using System;
using MvvmCross.UI;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Converters;

namespace NormeTix.Converters
{
    public class NullableValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || String.IsNullOrEmpty(value.ToString()))
            {
                return null;
            }
            return value;
        }
    }
}
