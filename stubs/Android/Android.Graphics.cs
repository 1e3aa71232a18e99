// Stands in for the Android platform: Android.Graphics and its drawables. Colours compute; nothing is drawn.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = (a << 24) | (r << 16) | (g << 8) | b; }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0);

        public int ToArgb() => _argb;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        /// <summary>Reads #RRGGBB or #AARRGGBB, as Android does.</summary>
        public static Color ParseColor(string colorString)
        {
            // Android also takes colour names such as red or gray; here any string not in hex form
            // throws.
            if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color");
            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
        }

        public static implicit operator int(Color color) => color._argb;
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public bool AntiAlias { get; set; }
        public bool FakeBoldText { get; set; }
        public Align TextAlign { get; set; }
        public int Alpha { get; set; } = 255;
        public Style PaintStyle { get; private set; }
        public ColorFilter ColorFilter { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;

        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;

        /// <summary>No font is measured: the bounds are empty and text has no width.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds) { }

        public float MeasureText(string text) => 0;

        /// <summary>
        /// Top and Bottom stay 0; Android fills them from the font.
        /// </summary>
        public FontMetrics GetFontMetrics() => new FontMetrics();

        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }
            public float Bottom { get; set; }
        }

        public enum Style { Fill, Stroke, FillAndStroke }

        public enum Align { Left, Center, Right }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        /// <summary>
        /// The colour and mode are dropped; Android's filter keeps and applies them.
        /// </summary>
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcAtop, SrcIn, Multiply }
    }

    public enum Format { Translucent = -3, Transparent = -2, Opaque = -1 }

    /// <summary>Pixels are held in a SkiaSharp bitmap, so images really decode, scale and encode.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Pixels { get; }

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        /// <summary>
        /// The config is ignored, so Alpha8 still gives a full colour bitmap, unlike Android's
        /// alpha-only one.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height));

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(SKFilterMode.Linear)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Pixels))
            using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
                data.SaveTo(stream);
            return true;
        }

        public enum Config { Alpha8, Argb8888 }

        public enum CompressFormat { Jpeg, Png }
    }

    public static class BitmapFactory
    {
        public static Task<Bitmap> DecodeFileAsync(string pathName) => DecodeFileAsync(pathName, new Options());

        /// <summary>Null for a missing or unreadable file; with InJustDecodeBounds only the size is read.</summary>
        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts)
        {
            // Runs on the calling thread and returns a finished task; Android's async decode runs
            // off the calling thread.
            using (var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null)
            {
                if (codec == null)
                    return Task.FromResult<Bitmap>(null);
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                if (opts.InJustDecodeBounds)
                    return Task.FromResult<Bitmap>(null);
                var bitmap = SKBitmap.Decode(codec);
                // The sample size is used as given, where Android rounds it down to a power of
                // two: InSampleSize 3 on a 300 by 200 image gives 100 by 66 here, but 150 by 100
                // on Android.
                var sample = Math.Max(1, opts.InSampleSize);
                if (sample > 1)
                    bitmap = bitmap.Resize(new SKImageInfo(bitmap.Width / sample, bitmap.Height / sample), new SKSamplingOptions(SKFilterMode.Linear));
                return Task.FromResult(new Bitmap(bitmap));
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var pixels = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap bitmap) { SetBitmap(bitmap); }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetBitmap(Bitmap bitmap)
        {
            Width = bitmap?.Width ?? 0;
            Height = bitmap?.Height ?? 0;
        }
        public void Translate(float dx, float dy) { }
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
    }

    public class Path : Java.Lang.Object
    {
        public void MoveTo(float x, float y) { }
        public void LineTo(float x, float y) { }
        public void Close() { }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource the drawable was made from, or 0.</summary>
        public int ResourceId { get; set; }

        public Rect Bounds { get; set; } = new Rect();

        public virtual int Opacity => (int)Format.Opaque;

        public virtual void Draw(Canvas canvas) { }
        public virtual void SetAlpha(int alpha) { }
        public virtual void SetColorFilter(ColorFilter colorFilter) { }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public Drawable Mutate() => this;

        public void SetTint(int tintColor) => SetColorFilter(new PorterDuffColorFilter(new Color(tintColor), PorterDuff.Mode.SrcIn));

        public static Drawable CreateFromPath(string pathName)
        {
            var bitmap = BitmapFactory.DecodeFileAsync(pathName).Result;
            return bitmap == null ? null : new BitmapDrawable(null, bitmap);
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
    }

    public class VectorDrawable : Drawable { }
}
