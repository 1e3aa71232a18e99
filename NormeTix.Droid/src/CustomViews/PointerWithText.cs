/*
 * Drawable for a map pointer: a circle at the top with a triangular tail running down to the
 * bottom of the height. It can also hold text fitted inside the circle and a label drawn to the
 * right. The constructor sets up a paint only for the parts that are present, and Draw checks the
 * same conditions, so absent parts are not painted. The label is word-wrapped to a given width and
 * cut off after three lines.
 */
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Text;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.TextField;
using System.Linq;
using Android.Graphics;

namespace NormeTix.Droid.CustomViews
{
    public class PointerWithText : Drawable
    {
        private TextPaint _textPaint;
        private TextPaint _outerTextPaint;
        private Paint _pointerPaint;
        private float _lineHeight;

        private readonly int _width;
        private readonly int _height;
        private readonly int _adjustedRadius;
        private readonly int _textPadding;
        private Rect _textBounds;

        public string Text { get; set; }

        public string OuterText { get; set; }

        public override int Opacity => (int)Format.Translucent;

        public PointerWithText(int width, int height, Android.Graphics.Color pointerColour, Android.Graphics.Color textColour, string text, int textPadding = 4,
            bool bold = true, string outerText = null, int? textWidth = null)
        {
            _width = width;
            _height = height;
            SetupPointerPaint(pointerColour);
            // The pointer paint keeps the default stroke width of 0, so this is half the width;
            // width 40 gives radius 20.
            _adjustedRadius = (int)((width - _pointerPaint.StrokeWidth) / 2f);
            _textPadding = textPadding;

            // Blank text leaves _textPaint null and Text unset, and Draw then skips the inner
            // text.
            if (!string.IsNullOrWhiteSpace(text))
                SetupTextPaint(text, textColour, bold);

            _textWidth = 0;
            // The label needs both a non-blank string and a wrap width; otherwise _textWidth stays
            // 0 and no label paint is created.
            if (!string.IsNullOrWhiteSpace(outerText) && textWidth != null)
            {
                _textWidth = textWidth.Value;
                SetupLabelPaint(outerText, Android.Graphics.Color.Black, bold);
            }
        }

        void SetupPointerPaint(Android.Graphics.Color colour)
        {
            _pointerPaint = new Paint { Color = colour };
            _pointerPaint.SetStyle(Paint.Style.FillAndStroke);
        }

        void SetupTextPaint(string text, Android.Graphics.Color colour, bool bold)
        {
            Text = text;
            // Measured at size 15 and then scaled, so the starting size affects only the rounding
            // of the measured bounds.
            _textPaint = new Android.Text.TextPaint
            {
                Color = colour,
                TextSize = 15,
                AntiAlias = true,
                TextAlign = Paint.Align.Center,
                FakeBoldText = bold
            };
            _textPaint.SetStyle(Paint.Style.Fill);

            var bounds = new Rect();
            _textPaint.GetTextBounds(text, 0, text.Length, bounds);

            // Half the text box diagonal must fit in the radius less the padding on both sides;
            // radius 20, padding 4 and a 20×11 box (half-diagonal about 11.4) give a scale of
            // about 1.05.
            var hypotenuse = System.Math.Sqrt((bounds.Width() * bounds.Width()) + (bounds.Height() * bounds.Height())) / 2;

            var scaling = (_adjustedRadius - _textPadding * 2) / hypotenuse;
            _textPaint.TextSize *= (float)scaling;

            _textPaint.GetTextBounds(text, 0, text.Length, bounds);
            _textBounds = bounds;
        }

        void SetupLabelPaint(string text, Android.Graphics.Color colour, bool bold)
        {
            OuterText = text;
            // The label size follows the screen density multiplier, not the pointer size.
            _outerTextPaint = new Android.Text.TextPaint
            {
                Color = colour,
                TextSize = 12 * DisplayHelper.DpiMultiplier,
                AntiAlias = true,
                TextAlign = Paint.Align.Left,
                FakeBoldText = bold
            };
            _outerTextPaint.SetStyle(Paint.Style.Fill);

            var bounds = new Rect();
            _outerTextPaint.GetTextBounds(text, 0, text.Length, bounds);

            var fontMetrics = _outerTextPaint.GetFontMetrics();
            // Full font height from top to bottom, used as the spacing between wrapped label
            // lines.
            _lineHeight = fontMetrics.Bottom - fontMetrics.Top;
        }

        /// <summary>
        /// Greedy wrap: words are split on single spaces and added while the line, measured with
        /// its trailing space plus the next word, fits maxWidth. E.g. "North Gate Road", where only
        /// two words fit, gives "North Gate" and "Road". A word wider than maxWidth is never
        /// broken.
        /// </summary>
        string[] GetWrappedText(string text, float maxWidth)
        {
            var lines = new List<string>();
            var textArray = text.Trim().Split(' ');
            var currentLine = string.Empty;

            foreach (var item in textArray)
            {
                if (_outerTextPaint.MeasureText(currentLine + item) <= maxWidth)
                {
                    currentLine = currentLine + item + " ";
                }
                else
                {
                    lines.Add(currentLine.TrimEnd());
                    currentLine = item + " ";
                }
            }

            if (!string.IsNullOrEmpty(currentLine))
                lines.Add(currentLine.TrimEnd());

            return lines.ToArray();
        }

        /// <summary>
        /// Draws at most three lines, moving the baseline down by _lineHeight each time; any
        /// further lines are dropped.
        /// </summary>
        void DrawWrappedText(Canvas canvas, string text, float x, float y,
      Paint paint, float maxWidth)
        {
            var lines = GetWrappedText(text, maxWidth);

            var count = 0;

            foreach (var line in lines)
            {
                if (count >= 3)
                    return;

                canvas.DrawText(line, x, y, paint);

                y += _lineHeight;
                count++;
            }
        }

        public override void Draw(Canvas canvas)
        {
            // The origin moves to the circle centre, half the width in from the top-left, so the
            // circle fills the top of the drawable.
            canvas.Translate(_width / 2, _width / 2);
            canvas.DrawCircle(0, 0, _adjustedRadius, _pointerPaint);

            // The tail spans the circle's width, starts 30% of the radius below the centre and
            // ends at the drawable's bottom; width 40 and height 60 give a top at y 6 and a tip at
            // y 40 from the centre, i.e. 60 overall.
            var triangleRect = new Rect(_adjustedRadius * -1, (int)(_adjustedRadius * 0.30), _adjustedRadius, _height - (_width / 2));

            var path = new Path();
            path.MoveTo(triangleRect.Left, triangleRect.Top);
            path.LineTo(triangleRect.Right, triangleRect.Top);
            path.LineTo(0, triangleRect.Bottom);
            path.LineTo(triangleRect.Left, triangleRect.Top);
            path.Close();

            canvas.DrawPath(path, _pointerPaint);

            // A baseline half the text height below the centre roughly centres the glyphs
            // vertically.
            if (!string.IsNullOrWhiteSpace(Text))
                canvas.DrawText(Text, 0, _textBounds.Height() / 2 + 0, _textPaint);



            if (!string.IsNullOrWhiteSpace(OuterText))
            {
                // The label starts 40 pixels right of the circle centre, with its first baseline
                // level with the centre.
                float xPos = 40;
                float yPos = 0;

                DrawWrappedText(canvas, OuterText, xPos, yPos, _outerTextPaint, _textWidth);
            }
        }

        private int _textWidth { get; set; }

        /// <summary>
        /// Only the text paints react, so the pointer keeps full opacity; the null checks cover
        /// parts that were never set up.
        /// </summary>
        public override void SetAlpha(int alpha)
        {
            if (_textPaint != null)
                _textPaint.Alpha = alpha;
            if (_outerTextPaint != null)
                _outerTextPaint.Alpha = alpha;
        }

        public override void SetColorFilter(Android.Graphics.ColorFilter colorFilter)
        {
            _textPaint?.SetColorFilter(colorFilter);
            _outerTextPaint?.SetColorFilter(colorFilter);
        }
    }
}
