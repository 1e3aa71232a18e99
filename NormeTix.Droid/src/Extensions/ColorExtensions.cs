/*
 * Converts System.Drawing colours, plain or nullable, to Android colours. Null stays null, and
 * only red, green and blue are copied, so the result is opaque.
 */
using Android.Graphics;

namespace NormeTix.Droid.Extensions
{
	public static class ColorExtensions
	{
		public static Color? ToAndroidColor(this System.Drawing.Color? colour)
		{
			if (colour == null) return null;

		    return ToAndroidColor(colour.GetValueOrDefault());
		}

	    public static Color ToAndroidColor(this System.Drawing.Color colour)
	    {
	        return Color.Rgb(colour.R, colour.G, colour.B);
	    }
	}
}
