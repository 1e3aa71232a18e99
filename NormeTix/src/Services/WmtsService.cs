/*
 * Builds the URL of one WMTS map tile from a layer's resource template. It returns null when the
 * zoom has no tile matrix or when the tile lies outside the layer's limits for that zoom.
 */
using NormeTix.Maps;
using System;
using System.Linq;
using NormeTix.Extensions;
using System.Web;

namespace NormeTix.Services
{
    public class WmtsService : IWmtsService
    {
        /// <summary>
        /// Gets the tile URL.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="zoom">The zoom.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="tileMatrixSet">The tile matrix set.</param>
        /// <returns></returns>
        public string GetTileURL(int x, int y, int zoom, Layer layer, TileMatrixSet tileMatrixSet)
        {
            // Limits are matched by the identifier "set:zoom". For example, a set named "Set1" at
            // zoom 5 looks for "Set1:5". When no limit is found, the tile is not range-checked.
            TileMatrixLimits tml = layer.TileMatrixSetLinks.FirstOrDefault(tsl => tsl.TileMatrixSetIdentifier == tileMatrixSet.Identifier).TileMatrixLimits
                .FirstOrDefault(limit => limit.TileMatrixIdentifier == $"{tileMatrixSet.Identifier}:{zoom}");
            // Zoom is used as an index into the tile matrices, so any zoom at or beyond their
            // count gives no URL.
            if(tileMatrixSet.TileMatrices.Count <= zoom)
            {
                return null;
            }
            TileMatrix tm = tileMatrixSet.TileMatrices[zoom];

            if (tml != null)
            {
                // y is the tile row and x is the tile column, and both limits are inclusive.
                if (y < tml.MinTileRow
                    || y > tml.MaxTileRow
                    || x < tml.MinTileCol
                    || x > tml.MaxTileCol)
                    return null;
            }

            // Placeholders are replaced case-insensitively. The identifiers are URL-encoded, while
            // the style and the numbers are inserted as they are.
            return layer.ResourceURLTemplate
                .CaseInsensitiveReplace("{Style}", layer.StyleIdentifier)
                .CaseInsensitiveReplace("{TileMatrixSet}", HttpUtility.UrlEncode(tileMatrixSet.Identifier))
                .CaseInsensitiveReplace("{TileMatrix}", HttpUtility.UrlEncode(tm.Identifier))
                .CaseInsensitiveReplace("{TileRow}", y.ToString())
                .CaseInsensitiveReplace("{TileCol}", x.ToString());
        }
    }
}
