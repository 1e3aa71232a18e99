/*
 * Builds scaled bitmaps from drawable resources, using a shared multiplier applied to the
 * requested size.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Graphics.Drawable;
using Java.IO;
using Java.Lang;

namespace NormeTix.Droid
{
    public static class DisplayHelper
    {
        /// <summary>
        /// Starts at 0 and must be assigned before ResizeDrawable is used, since both dimensions
        /// are multiplied by it.
        /// </summary>
        public static int DpiMultiplier { get; set; }

        public static Bitmap ResizeDrawable(Context context, int resourceId, int width, int height)
        {
            BitmapDrawable bitmapDrawable = AndroidX.Core.Content.ContextCompat.GetDrawable(context, resourceId) as BitmapDrawable;
            // Resources that are not bitmap drawables also land here and yield null.
            if (bitmapDrawable == null)
            {
                return null;
            }

            // For example, 24x24 with a multiplier of 3 gives a 72x72 bitmap; false turns off
            // filtering.
            return Bitmap.CreateScaledBitmap(bitmapDrawable.Bitmap, DpiMultiplier * width, DpiMultiplier * height, false);
        }
    }
}
