// Stands in for the Android platform: Android.Text (spans, input filters, text change events) and its Style and Method namespaces.
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence { }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    [Flags]
    public enum SpanTypes { ExclusiveExclusive = 33 }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string _text;

        public SpannableString(string source) { _text = source ?? ""; }

        public List<(Java.Lang.Object What, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        /// <summary>
        /// Flags are ignored and the range goes unchecked, where Android throws for a span outside
        /// the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));

        public int Length() => _text.Length;
        public ICharSequence SubSequence(int start, int end) => new Java.Lang.String(_text.Substring(start, end - start));
        public override string ToString() => _text;
    }

    public interface IInputFilter
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        readonly int _max;

        public InputFilterLengthFilter(int max) { _max = max; }

        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var keep = _max - (dest.Length() - (dend - dstart));
            if (keep >= end - start)
                return null;
            // Unlike Android, this filter does not back off when the cut falls just after a high
            // surrogate.
            return keep <= 0 ? new Java.Lang.String("") : source.SubSequence(start, start + keep);
        }
    }

    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberFlagDecimal = 8192 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(ICharSequence text) { Text = text; }

        public ICharSequence Text { get; }
    }

    public class TextPaint : Android.Graphics.Paint { }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; }

        public Android.Graphics.Color ForegroundColor { get; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod { }
}
