using System.Linq;
using Java.Lang;

namespace NormeTix.Droid
{
    public static class StringExtensions
    {
        /// <summary>
        /// The digits a number format allows before and after its decimal point: "0000000000.00"
        /// allows 10 and 2.
        /// </summary>
        public static (int Integer, int Decimal) GetAllowedDigits(string format)
        {
            var parts = format.Split('.');
            return (parts[0].Length, parts.Length > 1 ? parts[1].Length : 0);
        }

        /// <summary>
        /// Whether the text is a number with at least one and at most integerDigits digits before
        /// the decimal point and at most decimalDigits after it, with a leading "-" only if
        /// negativeAllowed. Empty text passes, so a field can be cleared.
        /// </summary>
        public static bool IsNumericFormat(this string text, bool negativeAllowed, int integerDigits, int decimalDigits)
        {
            if (text.Length == 0)
                return true;

            var parts = (negativeAllowed && text.StartsWith("-") ? text.Substring(1) : text).Split('.');
            return parts.Length <= (decimalDigits > 0 ? 2 : 1)
                && parts[0].Length >= 1 && parts[0].Length <= integerDigits
                && (parts.Length == 1 || parts[1].Length <= decimalDigits)
                && parts.All(part => part.All(c => c >= '0' && c <= '9'));
        }

        public static bool IsNullOrEmpty(this ICharSequence text) => text == null || text.Length() == 0;
    }
}
