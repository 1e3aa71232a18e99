// Stands in for MvvmCross's Android platform: the colour plugin's conversion to an Android colour.
namespace MvvmCross.Plugin.Color.Platforms.Android
{
    public static class MvxColorExtensions
    {
        public static global::Android.Graphics.Color ToNativeColor(this System.Drawing.Color color) =>
            new global::Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
