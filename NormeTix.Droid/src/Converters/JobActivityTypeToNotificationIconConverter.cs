/*
 * Gives the notification icon for a job type. With no job type it falls back to the generic flag;
 * otherwise it tints the shared marker drawable with the job type's colour.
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
    public class JobActivityTypeToNotificationIconConverter : MvxValueConverter<JobType, Drawable>
    {
        protected override Drawable Convert(JobType jobType, Type targetType, object parameter, CultureInfo culture)
        {
            if (jobType == null)
            {
                return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.flag_other);
            }

            // One icon for every activity type of this app, tinted below.
            var drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.marker_other);

            // The colour is read as hex: any leading '#' is trimmed and one is added back.
            // Mutating first keeps the colour filter off other drawables loaded from the same
            // resource.
            drawable.Mutate().SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Color.ParseColor("#" + jobType.Colour.TrimStart('#')), BlendModeCompat.SrcAtop));

            return drawable;
        }
    }
}
