/*
 * Ties a layer to one tile matrix set by identifier, with its parsed tile limits.
 */
using System.Collections.Generic;

namespace NormeTix.Maps
{
    public class TileMatrixSetLink
    {
        public string TileMatrixSetIdentifier { get; set; }
        public List<TileMatrixLimits> TileMatrixLimits { get; set; }
    }
}
