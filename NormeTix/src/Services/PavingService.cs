/*
 * Pairs a model Point with an optional chainage, and groups two such pairs as start and end.
 */
using NormeTix.Models;

namespace NormeTix.Services
{
    public class PointAndChainage
    {
        public Point Point { get; set; }
        /// <summary>
        /// Null means no chainage is set for this point.
        /// </summary>
        public int? Chainage { get; set; }
    }

    public class PointsAndChainage
    {
        public PointAndChainage StartPointAndChainage { get; set; }
        public PointAndChainage EndPointAndChainage { get; set; }
    }
}
