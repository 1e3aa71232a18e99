/*
 * Groups parsed tile matrices under the identifier that layer links refer to.
 */
using System.Collections.Generic;

namespace NormeTix.Maps
{
    public class TileMatrixSet
    {
        public string Identifier { get; set; }
        public List<TileMatrix> TileMatrices { get; set; }
    }
}
