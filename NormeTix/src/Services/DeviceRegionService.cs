/*
 * Keeps the user's chosen server region in secure storage and maps it to an Information service
 * URL and a flag image name. The region is stored as its integer value under the "Region" key, and
 * GetServerStringsUrl and GetCurrentRegionFlagFileName read it back through GetCurrentRegion when
 * no region is given.
 */
using Plugin.SecureStorage;

namespace NormeTix.Services
{
    public class DeviceRegionService : IDeviceRegionService
    {
        private const string StringsAustraliaUrl = "https://strings.regionhost.example/information.asmx";
        private const string StringsTestUrl = "https://teststrings.regionhost.example/information.asmx";
        private const string StringsUSUrl = "https://usstrings.regionhost.example/information.asmx";

        private const string AustraliaFlagFileName = "au_flag";
        private const string TestFlagFileName = "test_flag";
        private const string USFlagFileName = "us_flag";

        public StringsRegion GetCurrentRegion()
        {
            // With nothing saved the text reads as 0 and is cast to the enum; only text that fails
            // to parse falls back to Australia.
            var savedRegionString = CrossSecureStorage.Current.GetValue("Region") ?? 0.ToString();
            if (int.TryParse(savedRegionString, out var savedRegion))
                return (StringsRegion)savedRegion;

            return StringsRegion.Australia;
        }

        public void SetCurrentRegion(StringsRegion region)
        {
            CrossSecureStorage.Current.SetValue("Region", ((int)region).ToString());
        }

        public string GetServerStringsUrl(StringsRegion? region = null)
        {
            // NORMETIX_INFORMATION_URL, when set, is the Information service for every region.
            var informationUrl = System.Environment.GetEnvironmentVariable("NORMETIX_INFORMATION_URL");
            if (!string.IsNullOrEmpty(informationUrl))
                return informationUrl;

            // An explicit region wins over the saved one; a value matching no case, such as an
            // unlisted integer cast by GetCurrentRegion, gets the Australian URL.
            region = region ?? GetCurrentRegion();
            switch (region)
            {
                case StringsRegion.Australia:
                    return StringsAustraliaUrl;
                case StringsRegion.Test:
                    return StringsTestUrl;
                case StringsRegion.US:
                    return StringsUSUrl;
            }

            return StringsAustraliaUrl;
        }

        public string GetCurrentRegionFlagFileName()
        {
            switch (GetCurrentRegion())
            {
                case StringsRegion.Australia:
                    return AustraliaFlagFileName;
                case StringsRegion.Test:
                    return TestFlagFileName;
                case StringsRegion.US:
                    return USFlagFileName;
            }

            // A region with no listed flag gets an empty name.
            return "";
        }
    }
}
