/*
 * Picks the carriageway arrow drawable for a toggle button. True loads the forward drawable and
 * false the reverse one, each freshly loaded on every conversion.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class UpAndDownToggleButtonConverter : MvxValueConverter<bool, Drawable>
    {
        protected override Drawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value ? ContextCompat.GetDrawable(Application.Context, Resource.Drawable.carriageway_reverse) : ContextCompat.GetDrawable(Application.Context, Resource.Drawable.carriageway_forward);
        }
    }
}
