/*
 * Holds the row and column tile bounds allowed within the tile matrix named by
 * TileMatrixIdentifier.
 */
namespace NormeTix.Maps
{
    public class TileMatrixLimits
    {
        public string TileMatrixIdentifier { get; set; }
        public int MinTileRow { get; set; }
        public int MaxTileRow { get; set; }
        public int MinTileCol { get; set; }
        public int MaxTileCol { get; set; }
    }
}
