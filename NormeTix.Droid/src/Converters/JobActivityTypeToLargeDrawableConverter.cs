/*
 * Gives the large marker for a job type by tinting the shared marker drawable with the job type's
 * hex colour. With no job type it returns null instead of a fallback image.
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
    public class JobActivityTypeToLargeDrawableConverter : MvxValueConverter<JobType, Drawable>
    {
        protected override Drawable Convert(JobType jobType, Type targetType, object parameter, CultureInfo culture)
        {
            if (jobType == null)
            {
                return null;
            }

            // One marker for every activity type of this app, tinted below.
            var drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.marker_other);

            // SrcAtop paints the colour over the marker's opaque pixels only, so its shape is
            // kept. Mutating first keeps the tint off other drawables loaded from the same
            // resource.
            drawable.Mutate().SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Color.ParseColor("#" + jobType.Colour.TrimStart('#')), BlendModeCompat.SrcAtop));

            return drawable;
        }
    }
}
