/*
 * Maps an inspection status to its action icon: a plus for a new inspection, play while running,
 * pause when paused and a tick when completed. Each call loads a fresh drawable.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class InspectionStatusToDrawableConverter : MvxValueConverter<InspectionStatus, Drawable>
    {
        protected override Drawable Convert(InspectionStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case InspectionStatus.NewInspection:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.action_unicon_plus);
                case InspectionStatus.Running:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.action_unicon_play);
                case InspectionStatus.Paused:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.action_unicon_pause);
                case InspectionStatus.Completed:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.action_unicon_tick);
            }
            // Any status without a case, such as Planned, gets null rather than a default icon.
            return null;
        }
    }
}
