/*
 * Works the opposite way to the invisible converter: a null string shows the view, and any
 * non-null string, even an empty one, hides it while keeping its space.
 */
using Android.Views;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class StringToAndroidVisibleConverter : MvxValueConverter<string, ViewStates>
    {
        protected override ViewStates Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
