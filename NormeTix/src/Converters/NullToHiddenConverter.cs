/*
 * Gives Collapsed for a null bound value and Visible otherwise. For a non-nullable value type T
 * the value can never be null, so the result is always Visible.
 */
using System;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using System.Globalization;


namespace NormeTix.Converters
{
    public class NullToHiddenConverter<T> : MvxBaseVisibilityValueConverter<T>, IMvxValueConverter
    {
        protected override MvxVisibility Convert(T value, object parameter, CultureInfo culture)
        {
            return value == null ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
