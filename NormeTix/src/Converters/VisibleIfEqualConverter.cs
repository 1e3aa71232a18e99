/*
 * Shows the element only when the binding parameter is of type T and equals the bound value by
 * Object.Equals. A null parameter, one of another type (an int parameter where T is long), or an
 * unequal value all give Collapsed.
 */
using System;
using MvvmCross.UI;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Converters;

namespace NormeTix.Converters
{
    public class VisibleIfEqualConverter<T> : MvxBaseVisibilityValueConverter<T>
    {
        protected override MvxVisibility Convert(T value, object parameter, CultureInfo culture)
        {
            if (!(parameter is T))
            {
                return MvxVisibility.Collapsed;
            }

            if (!Object.Equals(value, (parameter)))
            {
                return MvxVisibility.Collapsed;
            }
            return MvxVisibility.Visible;
        }
    }

}
