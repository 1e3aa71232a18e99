namespace NormeTix.WebServices
{
    public static class UrlUtility
    {
        /// <summary>
        /// Joins a base url and a path with exactly one slash between them.
        /// </summary>
        public static string UrlCombine(string baseUrl, string path)
        {
            return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }
    }
}
