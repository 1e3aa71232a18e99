/*
 * Holds one scale level of a tile matrix set as parsed from capabilities: tile size, grid size in
 * tiles and scale denominator.
 */
namespace NormeTix.Maps
{
    public class TileMatrix
    {
        public string Identifier { get; set; }
        public double ScaleDenominator { get; set; }
        public int TileWidth { get; set; }
        public int TileHeight { get; set; }
        public int MatrixWidth { get; set; }
        public int MatrixHeight { get; set; }
    }
}
