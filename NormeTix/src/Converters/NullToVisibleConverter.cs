/*
 * Gives Visible for a null bound value and Collapsed otherwise, the opposite of the null-to-hidden
 * converter.
 */
using System;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using System.Globalization;


namespace NormeTix.Converters
{
    public class NullToVisibleConverter<T> : MvxBaseVisibilityValueConverter<T>, IMvxValueConverter
    {
        protected override MvxVisibility Convert(T value, object parameter, CultureInfo culture)
        {
            return value == null ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
