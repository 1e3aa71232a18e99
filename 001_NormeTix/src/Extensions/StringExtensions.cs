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
    }
}
