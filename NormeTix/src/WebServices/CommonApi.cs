/*
 * Builds URLs for functions of the Common web service. It appends a slash and the function's name
 * to the Common endpoint URL from Url.GetUrl, giving for example the endpoint followed by
 * /GetThirdPartyInfo.
 */
namespace NormeTix.WebServices
{
    public class CommonApi
    {
        public enum Function
        {
            GetThirdPartyInfo = 0
        }

        public const string GetThirdPartyInfo = nameof(GetThirdPartyInfo);

        public static string GetUrl(string host, Function function)
        {
            return $"{Url.GetUrl(host, Url.EndPoint.Common)}/{GetFunctionName(function)}";
        }

        private static string GetFunctionName(CommonApi.Function function)
        {
            // An enum value with no case here gives an empty name, so the URL ends in a bare
            // slash.
            switch (function)
            {
                case Function.GetThirdPartyInfo: return GetThirdPartyInfo;
                default: return "";
            }
        }
    }
}
