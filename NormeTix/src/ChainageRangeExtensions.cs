/*
 * Set-style tests over lists of ChainageRange: whether one list covers a range or another whole
 * list, and the intersection of two lists. Containment counts only ranges on the same non-null
 * carriageway, and both ends must fall inside one single range of the covering list. Intersection
 * clips every overlapping pair with the same carriageway, then merges the results of each
 * carriageway with ChainageRange.MergeChainageRanges.
 */
using NormeTix.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix
{
    public static class ChainageRangeExtensions
    {
        /// <summary>
        /// Returns true if theseRanges completely covers all chainage ranges in chainageRanges
        /// </summary>
        /// <param name="theseRanges"></param>
        /// <param name="chainageRanges"></param>
        /// <returns></returns>
        public static bool AllContained(this List<ChainageRange> theseRanges, List<ChainageRange> chainageRanges)
        {
            // An empty chainageRanges leaves this true, while an empty theseRanges makes any
            // non-empty input false.
            var allContained = true;
            foreach (var chainageRange in chainageRanges)
            {
                var contained = false;
                foreach (var thisRange in theseRanges)
                {
                    // Both ends must sit in the same range. With theseRanges 0-100 and 101-200,
                    // the range 50-150 is not contained, although the two together span it.
                    var rangeContained = thisRange.Contains(chainageRange);

                    if (rangeContained != null && rangeContained.FromContained && rangeContained.ToContained)
                    {
                        contained = true;
                        break;
                    }
                }

                if (!contained)
                {
                    allContained = false;
                    break;
                }
            }

            return allContained;
        }

        /// <summary>
        /// Returns true if any of theseRanges covers chainageRange
        /// </summary>
        /// <param name="theseRanges"></param>
        /// <param name="chainageRange"></param>
        /// <returns></returns>
        public static bool Contains(this List<ChainageRange> theseRanges, ChainageRange chainageRange)
        {
            // An empty list returns false.
            foreach (var thisRange in theseRanges)
            {
                var rangeContained = thisRange.Contains(chainageRange);

                if (rangeContained != null && rangeContained.FromContained && rangeContained.ToContained)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns which ends of chainageRange lie within thisRange, or null if the carriageways differ or are missing
        /// </summary>
        /// <param name="thisRange"></param>
        /// <param name="chainageRange"></param>
        /// <returns></returns>
        public static ChainageRangeContained Contains(this ChainageRange thisRange, ChainageRange chainageRange)
        {
            // The result is null when either argument is null, when the carriageways differ, or
            // when the tested range has no carriageway.
            if (thisRange?.Carriageway != chainageRange?.Carriageway || chainageRange?.Carriageway == null)
            {
                return null;
            }
            // IsInRange treats a null bound of thisRange as open. A null end of chainageRange
            // counts as not contained.
            return new ChainageRangeContained
            {
                FromContained = chainageRange.MinChainage != null && thisRange.IsInRange(chainageRange.MinChainage.Value),
                ToContained = chainageRange.MaxChainage != null && thisRange.IsInRange(chainageRange.MaxChainage.Value)
            };
        }

        /// <summary>
        /// Returns a list of ChainageRanges that is the intersection of ranges0 and ranges
        /// https://en.wikipedia.org/wiki/Intersection_(set_theory)
        /// </summary>
        /// <param name="ranges0"></param>
        /// <param name="ranges1"></param>
        /// <returns></returns>
        public static List<ChainageRange> GetIntersectingChainageRanges(this List<ChainageRange> ranges0, List<ChainageRange> ranges1)
        {
            if (ranges0.IsNullOrEmpty() || ranges1.IsNullOrEmpty())
            {
                return new List<ChainageRange>();
            }

            var allRanges = new List<ChainageRange>();
            foreach (var range0 in ranges0)
            {
                foreach (var range1 in ranges1)
                {
                    // With union false the merge keeps the overlap. For 100-300 and 200-400,
                    // range0 starts first, so the result is 200 to Min(300, 400), which is
                    // 200-300.
                    if (range1.Carriageway == range0.Carriageway && ChainageRange.AreTdiRangesOverlapping(range0, range1) != ChainageRange.RangeOverlapResult.NoOverlap)
                    {
                        allRanges.Add(ChainageRange.MergeChainageRanges(range0, range1, false));
                    }
                }
            }

            // With two or more results, only Forward and Reverse ranges are kept and merged, each
            // carriageway separately.
            if (allRanges.Count > 1)
            {
                // Merge each carriageway separately
                var returnValue = new List<ChainageRange>();
                var forwardRanges = allRanges.Where(range => range.Carriageway == DatabaseValue.Carriageway.Forward).ToList();
                returnValue.AddRange(ChainageRange.MergeChainageRanges(forwardRanges));

                var reverseRanges = allRanges.Where(range => range.Carriageway == DatabaseValue.Carriageway.Reverse).ToList();
                returnValue.AddRange(ChainageRange.MergeChainageRanges(reverseRanges));

                return returnValue;
            }

            // Zero or one clipped range is returned without merging.
            return allRanges;
        }
    }
}
