/*
 * Turns a bound boolean into an Android view state. False gives Invisible, which hides the view
 * but keeps its layout space, rather than Gone.
 */
using Android.Views;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class BoolToAndroidVisibleConverter: MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value ? ViewStates.Invisible : ViewStates.Visible;
        }
    }
}
