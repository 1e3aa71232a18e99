/*
 * Photo mapped to the Photo table, with its location as raw WKB bytes.
 */
using NetTopologySuite.Geometries;
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("Photo")]
    public class PhotoWithWkb:Photo
    {
        public byte[] LocationWkb { get; set; }    
    }
}
