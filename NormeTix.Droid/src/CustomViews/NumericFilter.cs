/*
 * Input filter that accepts an edit only if the text it would produce is still a number fitting
 * the digit limits taken from a format string. A leading "-" in the format allows negative values;
 * the rest of the format is passed to StringExtensions.GetAllowedDigits to get the limits for
 * integer and decimal digits.
 */
using Android.Text;
using NormeTix.Extensions;
using Java.Lang;

namespace NormeTix.Droid.CustomViews
{
    public class NumericFilter : Object, IInputFilter
    {
        readonly bool _negativeAllowed = true;
        readonly int _allowedIntegerDigits = int.MaxValue;
        readonly int _allowedDecimalDigits = int.MaxValue;

        public NumericFilter(string format)
        {
            _negativeAllowed = format.StartsWith("-");

            format = format.TrimStart('-');

            var length = StringExtensions.GetAllowedDigits(format);

            _allowedIntegerDigits = length.Integer;
            _allowedDecimalDigits = length.Decimal;
        }

        /// <summary>
        /// Android's rule for filters: returning null keeps the edit, and returning the replaced
        /// part of dest cancels it. The edit is tried on a copy of the current text before
        /// deciding.
        /// </summary>
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            if (source == null)
                return null;

            var builder = new StringBuilder(dest);

            if (source.IsNullOrEmpty())
                builder.Replace(dstart, dend, "");
            else
                builder.Replace(dstart, dend, source.SubSequence(start, end).ToString());

            if (!builder.ToString().IsNumericFormat(_negativeAllowed, _allowedIntegerDigits, _allowedDecimalDigits))
            {
                // A lone "-" is not yet a number, but it is let through so the user can start
                // typing a negative value.
                if (_negativeAllowed && builder.ToString().Trim() == "-")
                {
                    return null;
                }

                return new String(dest.SubSequence(dstart, dend));
            }

            return null;
        }
    }
}
