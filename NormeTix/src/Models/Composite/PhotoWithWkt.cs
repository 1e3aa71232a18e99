/*
 * Photo mapped to the Photo table, with its location as WKT text.
 */
using NetTopologySuite.Geometries;
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("Photo")]
    public class PhotoWithWkt : Photo
    {
        public string LocationWkt { get; set; }    
    }
}
