// Stand-in for ExifLib: the EXIF tags the app reads.
namespace ExifLib
{
    public enum ExifTags
    {
        DateTimeOriginal,
        GPSLatitude,
        GPSLatitudeRef,
        GPSLongitude,
        GPSLongitudeRef
    }
}
