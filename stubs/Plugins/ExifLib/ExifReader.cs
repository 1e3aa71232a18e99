// Stand-in for ExifLib: reads a photo's EXIF tags, handing on to MetadataExtractor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public class ExifReader
    {
        private readonly IReadOnlyList<MetadataExtractor.Directory> _directories;

        public ExifReader(Stream stream)
        {
            _directories = ImageMetadataReader.ReadMetadata(stream);
        }

        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            MetadataExtractor.Directory directory = tag == ExifTags.DateTimeOriginal
                ? _directories.OfType<ExifSubIfdDirectory>().FirstOrDefault()
                : _directories.OfType<GpsDirectory>().FirstOrDefault();
            // Any tag other than these four is read as the longitude reference in this stub,
            // unlike ExifLib, which reads each tag by its own identifier.
            int id = tag switch
            {
                ExifTags.DateTimeOriginal => ExifDirectoryBase.TagDateTimeOriginal,
                ExifTags.GPSLatitude => GpsDirectory.TagLatitude,
                ExifTags.GPSLatitudeRef => GpsDirectory.TagLatitudeRef,
                ExifTags.GPSLongitude => GpsDirectory.TagLongitude,
                _ => GpsDirectory.TagLongitudeRef
            };
            object value = null;
            if (directory != null && directory.ContainsTag(id))
            {
                if (typeof(T) == typeof(double[]))
                    value = directory.GetRationalArray(id)?.Select(rational => rational.ToDouble()).ToArray();
                else if (typeof(T) == typeof(DateTime) && directory.TryGetDateTime(id, out DateTime date))
                    value = date;
                else if (typeof(T) == typeof(string))
                    value = directory.GetString(id);
            }
            result = value is T found ? found : default;
            return value is T;
        }
    }
}
