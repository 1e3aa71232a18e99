/*
 * Returns a tile URL string for x, y, zoom, a layer and a tile matrix set.
 */
using NormeTix.Maps;

namespace NormeTix.Services
{
    public interface IWmtsService
    {
        string GetTileURL(int x, int y, int zoom, Layer layer, TileMatrixSet tileMatrixSet);
    }
}
