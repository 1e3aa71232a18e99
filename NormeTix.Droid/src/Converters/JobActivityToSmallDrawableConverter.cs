/*
 * Gives the small icon for a job type. With no job type it returns the generic inspection icon;
 * otherwise it returns the shared marker drawable tinted with the job type's hex colour.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using NormeTix.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;
using Color = Android.Graphics.Color;

namespace NormeTix.Droid.Converters
{
    public class JobActivityToSmallDrawableConverter : MvxValueConverter<JobType, Drawable>
    {
        protected override Drawable Convert(JobType jobType, Type targetType, object parameter, CultureInfo culture)
        {
            if (jobType == null)
            {
                return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_other_inspection);
            }

            // One icon for every activity type of this app, tinted below.
            var drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.marker_other);

            // Mutate gives this drawable its own state, so the tint does not reach other copies of
            // the marker loaded from the same resource. SrcAtop colours only the marker's opaque
            // pixels. Both "3366CC" and "#3366CC" parse as "#3366CC".
            drawable.Mutate().SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Color.ParseColor("#" + jobType.Colour.TrimStart('#')), BlendModeCompat.SrcAtop));

            return drawable;
        }
    }
}
