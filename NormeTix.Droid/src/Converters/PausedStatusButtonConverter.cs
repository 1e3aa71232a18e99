/*
 * Builds the drawable for the paused-inspection filter button from its selected state. Each call
 * creates a new FilterStatusButton in the paused colour.
 */
using System;
using System.Globalization;
using NormeTix.Droid.Extensions;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Converters;

namespace NormeTix.Droid.Converters
{
    public class PausedStatusButtonConverter : MvxValueConverter<bool, Android.Graphics.Drawables.Drawable>
    {
        protected override Android.Graphics.Drawables.Drawable Convert(bool selected, Type targetType, object parameter, CultureInfo culture)
        {
            if (selected)
            {
                // When selected, the second colour is white and the flag is true.
                return new Droid.CustomViews.FilterStatusButton(Colour.InspectionPaused.ToAndroidColor(), Colour.White.ToAndroidColor(), InspectionStatus.Paused, true);
            }
            else
            {
                // When not selected, both colours are the paused colour, the flag is false and an
                // extra argument of 4 is passed.
                return new Droid.CustomViews.FilterStatusButton(Colour.InspectionPaused.ToAndroidColor(), Colour.InspectionPaused.ToAndroidColor(), InspectionStatus.Paused, false, 4);
            }
        }
    }
}
