// Stands in for the Android platform: the Android-only parts of other libraries that the app calls
// (ZXing.Mobile's camera scanner, Firebase analytics and crash reporting, SkiaSharp's Android canvas view).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    /// <summary>This device has no camera to scan with: a scan ends as if cancelled.</summary>
    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Task.FromResult<Result>(null);
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();

        public string UserId { get; private set; }

        public static FirebaseAnalytics GetInstance(Context context) => _instance;

        public void SetUserId(string id) => UserId = id;
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public Dictionary<string, string> CustomKeys { get; } = new Dictionary<string, string>();
        public List<string> Logs { get; } = new List<string>();

        public void SetCustomKey(string key, string value) => CustomKeys[key] = value;
        public void SetCustomKey(string key, int value) => CustomKeys[key] = value.ToString();
        public void Log(string message) => Logs.Add(message);
    }
}

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : global::Android.Views.View
    {
        /// <summary>With no layout pass, a canvas fills the phone's screen, 1080 by 1920 pixels.</summary>
        public SKCanvasView(Context context) : base(context)
        {
            Width = 1080;
            Height = 1920;
        }

        public SKCanvasView(Context context, IAttributeSet attrs) : this(context) { }

        public SKSize CanvasSize => new SKSize(Width, Height);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Paints the view onto a raster surface of its size, raising PaintSurface.</summary>
        public void Invalidate()
        {
            var info = new SKImageInfo(Math.Max(Width, 1), Math.Max(Height, 1));
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
