/*
 * No explicit values are given, so AppleMaps is 0 and is the default.
 */
namespace NormeTix.Services
{
    public enum MapsApp
    {
        AppleMaps,
        GoogleMaps
    }
}
