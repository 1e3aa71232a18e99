/*
 * Drawable that paints a circle of the given radius with text centred inside it, sized so the
 * text's bounding box fits within the circle. The constructor sets up the circle paint and stroke
 * first, because the inner radius derived from them drives the text scaling; Draw then only
 * translates and paints.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;

namespace NormeTix.Droid.CustomViews
{
    public class CircledText : Drawable
    {
        private TextPaint _textPaint;
        private Paint _circlePaint;
        private int _radius;

        public CircledText(int radius, Android.Graphics.Color circleColour, Android.Graphics.Color textColour, string text, bool fillCircle = true, int? strokeWidth = null, int textPadding = 4, bool bold = false)
        {
            _radius = radius;
            SetupCirclePaint(radius, circleColour, fillCircle, strokeWidth);
            // Half the stroke is subtracted so an outlined circle stays inside the 2×radius
            // square; radius 20 with stroke 4 gives 18. A filled circle keeps the paint's default
            // stroke width of 0, so its radius is unchanged.
            _adjustedRadius = (int)(radius - (_circlePaint.StrokeWidth / 2f));
            _textPadding = textPadding;
            SetupTextPaint(text, _adjustedRadius, textColour, bold);
        }

        private readonly int _adjustedRadius;
        private Rect _textBounds;
        private int _textPadding;

        public string Text { get; set; }

        public override int Opacity
        {
            get { return (int) (Format.Translucent); }
        }

        private void SetupCirclePaint(int radius, Android.Graphics.Color colour, bool fill, int? strokeWidth)
        {
            _circlePaint = new Paint { Color = colour };

            if (fill)
            {
                _circlePaint.SetStyle(Paint.Style.FillAndStroke);
            }
            else
            {
                _circlePaint.SetStyle(Paint.Style.Stroke);
                // The default outline is a fifth of the radius, e.g. 4 for radius 20.
                _circlePaint.StrokeWidth = strokeWidth ?? (radius * 0.2f);
            }
        }

        private void SetupTextPaint(string text, int radius, Android.Graphics.Color colour, bool bold)
        {
            Text = text;
            // The text is first measured at size 100 and then scaled linearly to fit.
            _textPaint = new Android.Text.TextPaint { Color = colour, TextSize = 100, AntiAlias = true, TextAlign = Paint.Align.Center, FakeBoldText = bold };
            _textPaint.SetStyle(Paint.Style.Fill);
            var bounds = new Rect();
            _textPaint.GetTextBounds(text, 0, text.Length, bounds);

            // Half the diagonal of the text box is the distance from its centre to a corner, which
            // must fit within the inner radius less the padding on both sides.
            double hypotenuse = Math.Sqrt((bounds.Width() * bounds.Width()) + (bounds.Height() * bounds.Height())) / 2;

            // E.g. inner radius 18 with padding 4 gives a target of 10; a 120×70 box has a
            // half-diagonal of about 69.5, so size 100 becomes about 14.4.
            var scaling = (_adjustedRadius - _textPadding * 2) / hypotenuse;
            _textPaint.TextSize *= (float)scaling;

            _textPaint.GetTextBounds(text, 0, text.Length, bounds);
            _textBounds = bounds;

        }

        /// <summary>
        /// Moves the origin to the circle centre; the text baseline sits half the text height below
        /// it, which roughly centres the glyphs vertically.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            canvas.Translate(_radius, _radius);
            canvas.DrawCircle(0, 0, _adjustedRadius, _circlePaint);
            canvas.DrawText(Text, 0, _textBounds.Height() / 2 + 0, _textPaint);
        }

        /// <summary>
        /// Alpha and the colour filter reach only the text paint; the circle is drawn unchanged.
        /// </summary>
        public override void SetAlpha(int alpha)
        {
            _textPaint.Alpha = alpha;
        }

        public override void SetColorFilter(Android.Graphics.ColorFilter colorFilter)
        {
            _textPaint.SetColorFilter(colorFilter);
        }
    }
}
