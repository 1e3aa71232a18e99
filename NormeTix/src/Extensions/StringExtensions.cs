using System;

namespace NormeTix.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted SQL literal.
        /// </summary>
        public static string ForSql(this string value)
        {
            return value?.Replace("'", "''");
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Reads a stored boolean, which is written as DatabaseValue.TrueString or FalseString.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            return value == DatabaseValue.TrueString;
        }

        public static string CaseInsensitiveReplace(this string value, string oldValue, string newValue)
        {
            return value.Replace(oldValue, newValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
