/*
 * Drawable that draws a circle, filled or outlined, with a tinted icon inside for an inspection
 * status. The constructor maps the status to an icon resource; each Draw call rebuilds the circle
 * paint and the icon bitmap from the canvas width, then paints the circle and places the icon in
 * the centre. Only vector drawables are turned into bitmaps, so a non-vector icon, or a status
 * with no icon, leaves just the circle.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.Droid.CustomViews
{
    public class FilterStatusButton : Drawable
    {
        private Bitmap _imageBitmap;
        private Paint _circlePaint;

        private readonly int _imageResourceId;
        private readonly Color _circleColour;
        private readonly Color _imageColour;
        private readonly bool _fillCircle;
        private readonly int? _strokeWidth;

        public FilterStatusButton(Color circleColour, Color imageColour, InspectionStatus inspectionStatus, bool fillCircle = true, int? strokeWidth = null)
        {
            _circleColour = circleColour;
            _imageColour = imageColour;
            _fillCircle = fillCircle;
            _strokeWidth = strokeWidth;

            // Statuses with no case leave _imageResourceId at 0, and Draw then skips the icon.
            switch (inspectionStatus)
            {
                case InspectionStatus.Planned:
                    _imageResourceId = Resource.Drawable.icon_inspectionstatus_notstarted;
                    break;
                case InspectionStatus.Running:
                    _imageResourceId = Resource.Drawable.icon_inspectionstatus_inprogress;
                    break;
                case InspectionStatus.Paused:
                    _imageResourceId = Resource.Drawable.icon_inspectionstatus_onhold;
                    break;
                case InspectionStatus.Completed:
                    _imageResourceId = Resource.Drawable.icon_inspectionstatus_complete;
                    break;
            }
        }

        public Drawable Image { get; set; }

        public override int Opacity => -3; // Translucent constant

        public override void Draw(Canvas canvas)
        {
            // All sizes come from the canvas width. The canvas is treated as square, with its
            // centre at (radius, radius).
            int radius = canvas.Width / 2;

            SetupCirclePaint(radius, _circleColour, _fillCircle, _strokeWidth);

            // Half the stroke is removed so the outline stays inside the canvas. For example,
            // width 100 with no fill and no stroke width gives radius 50, stroke 10 and circle
            // radius 45; a filled circle uses the paint's default stroke width here.
            int circleRadius = (int)(radius - (_circlePaint.StrokeWidth / 2));

            int scaledImageRadius = 0;
            if (_imageResourceId > 0)
            {
                // The icon fills three quarters of the radius: for radius 50 this is 37, a 74×74
                // bitmap.
                scaledImageRadius = (int)(radius * 0.75f);

                SetupImagePaint(_imageResourceId, scaledImageRadius, _imageColour);
            }

            canvas.DrawCircle(radius, radius, circleRadius, _circlePaint);

            if (_imageBitmap != null)
            {
                // The bitmap's top-left corner is the same offset on both axes, which centres it;
                // for radius 50 that is 50 − 37 = 13.
                int x = radius - scaledImageRadius;
                canvas.DrawBitmap(_imageBitmap, x, x, null);
            }
        }

        private void SetupCirclePaint(int radius, Color colour, bool fill, int? strokeWidth)
        {
            _circlePaint = new Paint
            {
                Color = colour
            };

            if (fill)
                _circlePaint.SetStyle(Paint.Style.FillAndStroke);
            else
            {
                _circlePaint.SetStyle(Paint.Style.Stroke);
                // Without an explicit width the outline is a fifth of the radius, so it scales
                // with the drawable's size.
                _circlePaint.StrokeWidth = strokeWidth ?? radius * 0.2f;
            }
        }

        private void SetupImagePaint(int imageResource, int radius, Color colour)
        {
            _imageBitmap = GetBitmap(Android.App.Application.Context, imageResource, radius * 2, radius * 2, colour);
        }

        /// <summary>
        /// Mutate gives this drawable its own state, so setting the tint does not change other
        /// users of the same resource. The tinted vector is drawn onto a new ARGB bitmap of the
        /// requested size.
        /// </summary>
        private static Bitmap GetBitmap(Context context, int drawableId, int width, int height, Color colour)
        {
            Drawable drawable = ContextCompat.GetDrawable(context, drawableId);
            if (drawable is VectorDrawable vectorDrawable)
            {
                Drawable wrapDrawable = vectorDrawable.Mutate();
                wrapDrawable = DrawableCompat.Wrap(wrapDrawable);
                wrapDrawable.SetTint(colour.ToArgb());


                var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);

                wrapDrawable.SetBounds(0, 0, canvas.Width, canvas.Height);
                wrapDrawable.Draw(canvas);

                return bitmap;
            }

            return null;
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }
    }
}
