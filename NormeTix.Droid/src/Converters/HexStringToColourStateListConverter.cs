/*
 * Wraps a colour string in a ColorStateList that has the same single colour for every view state.
 */
using Android.Content.Res;
using Android.Graphics;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class HexStringToColourStateListConverter : MvxValueConverter<string, ColorStateList>
    {
        protected override ColorStateList Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty state array matches any state, so the list always resolves to its one
            // colour.
            int[][] states = new int[][]
            {
                  new int[]{}   
            };

            // The value is passed unchanged, so it must already be in a form ParseColor accepts,
            // such as "#RRGGBB".
            var textColor = Color.ParseColor(value);
            int[] colors = new int[]
            {
                (int)textColor
            };

            return new ColorStateList(states, colors);

        }
    }
}
