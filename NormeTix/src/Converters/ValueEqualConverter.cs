/*
 * Returns true only when the binding parameter is of type T and equals the bound value. A null
 * parameter or one of another type, such as an int parameter for a long T, gives false.
 */
using System;
using MvvmCross.UI;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Converters;

namespace NormeTix.Converters
{
    public class ValueEqualConverter<T> : MvxValueConverter<T, Boolean>
    {
        protected override Boolean Convert(T value, Type targetType, object parameter, CultureInfo culture)
        {
            if(!(parameter is T))
            {
                return false;
            }
            return Object.Equals(value, (parameter));
        }
    }
}
