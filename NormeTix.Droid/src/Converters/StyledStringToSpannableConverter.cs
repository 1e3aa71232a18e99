/*
 * Builds an Android spannable from a styled string. Each listed range of text gets a foreground
 * span in that range's colour, converted to a native colour.
 */
using Android.Text;
using Android.Text.Style;
using NormeTix.LocalModels;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class StyledStringToSpannableConverter : MvxValueConverter<StyledString, ISpannable>
    {
        protected override ISpannable Convert(StyledString value, Type targetType, object parameter, CultureInfo culture)
        {
            var fullString = new SpannableString(value.String);
            value.ColouredRanges.ForEach(highlightRange =>
            {
                // The end index is exclusive, so a range from 0 to 5 colours the first five
                // characters. ExclusiveExclusive leaves text inserted at either edge uncoloured.
                fullString.SetSpan(new ForegroundColorSpan(highlightRange.Colour.ToNativeColor()), highlightRange.StartIndex, highlightRange.EndIndex, SpanTypes.ExclusiveExclusive);
            });
            return fullString;
        }
    }
}
