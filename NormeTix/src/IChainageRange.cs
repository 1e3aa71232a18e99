/*
 * Declares optional minimum and maximum chainage with an optional carriageway, a single-chainage
 * range test, and IComparable ordering.
 */
using System;
namespace NormeTix
{
    public interface IChainageRange : IComparable
    {
        int? MinChainage { get; set; }
        int? MaxChainage { get; set; }
        DatabaseValue.Carriageway? Carriageway { get; set; }

        Boolean IsInRange(int chainage);
    }
}
