/*
 * Shows a view when a string is bound and hides it, keeping its layout space, when the string is
 * null. An empty string still counts as present.
 */
using Android.Views;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class StringToAndroidInvisibleConverter : MvxValueConverter<string, ViewStates>
    {
        protected override ViewStates Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? ViewStates.Invisible : ViewStates.Visible;
        }
    }
}
