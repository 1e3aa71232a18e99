/*
 * Photo mapped to the Photo table, with a LocationWkt property that SQLite neither reads nor
 * writes.
 */
using NetTopologySuite.Geometries;
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("Photo")]
    public class PhotoWithWktIgnored : Photo
    {
        [Ignore]
        public string LocationWkt { get; set; }    
    }
}
