/*
 * Gives the Android colour for an optional carriageway direction. Forward and Reverse each map to
 * a colour built once, when the class loads, from the shared palette's RGB components, and
 * everything else maps to white.
 */
using Android.Graphics;
using NormeTix.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;
using Carriageway = NormeTix.DatabaseValue.Carriageway;

namespace NormeTix.Droid.Converters
{
    public class CarriagewayToColourConverter : MvxValueConverter<Carriageway?, Color>
    {
        //converted from System.Drawing.Color to Android.Graphics.Color to avoid unnecessary casting
        private static readonly Color ForwardColour = Color.Rgb(Colour.Forward.R, Colour.Forward.G, Colour.Forward.B);
        /// <summary>
        /// Both fields are static, so every conversion returns the same cached colour values
        /// instead of rebuilding them.
        /// </summary>
        private static readonly Color ReverseColour = Color.Rgb(Colour.Reverse.R, Colour.Reverse.G, Colour.Reverse.B);
        protected override Color Convert(Carriageway? value, Type targetType, object parameter, CultureInfo culture)
        {
            // When no carriageway is set, the result is white, the same as for an unmatched enum
            // value below.
            if (!value.HasValue)
            {
                return Color.White;
            }
            switch(value.Value)
            {
                case Carriageway.Forward:
                    return ForwardColour;
                case Carriageway.Reverse:
                    return ReverseColour;
                // Any value other than Forward or Reverse falls back to white.
                default:
                    return Color.White;
            }
        }
    }
}
