/*
 * Members are numbered 1 to 5, so the default value 0 matches no member.
 */
namespace NormeTix.Services
{
    public enum ImageType
    {
        Thumbnails = 1,
        FullSize = 2,
        Markers = 3,
        FullSizeTemp = 4,
        ThumbnailsTemp = 5
    }
}
