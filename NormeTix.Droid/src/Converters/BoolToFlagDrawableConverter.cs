/*
 * Picks an inventory flag drawable for a bound boolean. True loads the bad flag and false the good
 * one, and each call loads a fresh drawable from the application context.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class BoolToFlagDrawableConverter: MvxValueConverter<bool, Drawable>
    {
        protected override Drawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?
                ContextCompat.GetDrawable(Application.Context, Resource.Drawable.flag_inventory_bad)
                : ContextCompat.GetDrawable(Application.Context, Resource.Drawable.flag_inventory_good);
        }
    }
}
