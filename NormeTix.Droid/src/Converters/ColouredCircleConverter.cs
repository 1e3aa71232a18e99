using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.Droid.Extensions;
using MvvmCross.Converters;
using System;
using System.Drawing;
using System.Globalization;
using Color = System.Drawing.Color;

namespace NormeTix.Droid.Converters
{
    /// <summary>
    /// Tints a mutated copy of the other-marker drawable with the given colour to show a coloured circle.
    /// </summary>
    public class ColouredCircleConverter : MvxValueConverter<Color, Drawable>
    {
        protected override Drawable Convert(Color value, Type targetType, object parameter, CultureInfo culture)
        {
            var drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.marker_other).Mutate();
            // SrcAtop keeps the marker's shape and replaces its colour.
            drawable.SetColorFilter(value.ToAndroidColor(), PorterDuff.Mode.SrcAtop);
            return drawable;
        }
    }
}
