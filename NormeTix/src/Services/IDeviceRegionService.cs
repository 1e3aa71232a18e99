/*
 * Gets and sets the current strings region, with its server strings URL and flag file name.
 */
namespace NormeTix.Services
{
    public interface IDeviceRegionService
    {
        StringsRegion GetCurrentRegion();
        void SetCurrentRegion(StringsRegion region);
        string GetServerStringsUrl(StringsRegion? region = null);
        string GetCurrentRegionFlagFileName();
    }
}
