/*
 * Builds the drawable for the running-inspection filter button from its selected state. Each call
 * creates a new FilterStatusButton in the in-progress colour.
 */
using System;
using System.Globalization;
using NormeTix.Droid.Extensions;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Converters;

namespace NormeTix.Droid.Converters
{
    public class RunningStatusButtonConverter : MvxValueConverter<bool, Android.Graphics.Drawables.Drawable>
    {
        protected override Android.Graphics.Drawables.Drawable Convert(bool selected, Type targetType, object parameter, CultureInfo culture)
        {
            if (selected)
            {
                // When selected, the second colour is white and the flag is true.
                return new Droid.CustomViews.FilterStatusButton(Colour.InspectionInProgress.ToAndroidColor(), Colour.White.ToAndroidColor(), InspectionStatus.Running, true);
            }
            else
            {
                // When not selected, both colours are the in-progress colour, the flag is false
                // and an extra argument of 4 is passed.
                return new Droid.CustomViews.FilterStatusButton(Colour.InspectionInProgress.ToAndroidColor(), Colour.InspectionInProgress.ToAndroidColor(), InspectionStatus.Running, false, 4);
            }
        }
    }
}
