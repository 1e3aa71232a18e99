/*
 * Holds one parsed WMTS layer: style identifier, tile URL template, and links to tile matrix sets
 * by identifier.
 */
using System.Collections.Generic;

namespace NormeTix.Maps
{
    public class Layer
    {
        public string StyleIdentifier { get; set; }
        public string ResourceURLTemplate { get; set; }
        public List<TileMatrixSetLink> TileMatrixSetLinks { get; set; }
    }
}
