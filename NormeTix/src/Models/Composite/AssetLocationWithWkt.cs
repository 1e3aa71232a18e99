/*
 * Reads an AssetLocation row together with its location as text.
 */
using SQLite;
namespace NormeTix.Models.Composite
{
    [Table("AssetLocation")]
    public class AssetLocationWithWkt : AssetLocation
    {
        public string LocationWkt { get; set; }
    }
}
