using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix
{
    /// <summary>
    /// Inclusive chainage range on one carriageway, or spanning both when Carriageway is null; a
    /// null end means that side has no bound.
    /// </summary>
    public class ChainageRange : IChainageRange, IComparable, IDeepClonable
    {
        public enum RangeOverlapResult
        {
            NoOverlap,
            OverlappingRange0StartsFirst,
            OverlappingRange1StartsFirst,
        }

        public int? MinChainage { get; set; }
        public int? MaxChainage { get; set; }

        /// <summary>
        /// This will be used if an asset has a Forward or Reverse carriageway ID present
        /// </summary>
        public DatabaseValue.Carriageway? Carriageway { get; set; }

        /// <summary>
        /// Indicates that the MIN chainage must overlap the results, not just the Max chainage
        /// MinChainageMustOverlapResults is only used when the constructor receives a list of IChainageDescendents
        /// This is used for gravel resheeting, where a result can be contained by multiple criteria, but its start and end can potentially be outside of each of the criteria
        /// But the point that the defect has been detected should be within the criteria for that defect
        /// </summary>
        public bool MinChainageMustOverlapResults { get; set; }

        /// <summary>
        /// Sorts by MinChainage and then by MaxChainage, with a null end counted as 0.
        /// </summary>
        public int CompareTo(object other)
        {
            if (!(other is ChainageRange theOther))
            {
                throw new ArgumentException($"{nameof(ChainageRange)} may only be compared to {nameof(ChainageRange)}");
            }

            var theirMinChainage = theOther.MinChainage ?? 0;
            var theirMaxChainage = theOther.MaxChainage ?? 0;
            var minChainage = MinChainage ?? 0;
            var maxChainage = MaxChainage ?? 0;

            if (minChainage < theirMinChainage)
            {
                return -1;
            }

            if (minChainage > theirMinChainage)
            {
                return 1;
            }

            if (maxChainage < theirMaxChainage)
            {
                return -1;
            }

            if (maxChainage > theirMaxChainage)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Both ends are inclusive, and a null bound lets any value through on that side.
        /// </summary>
        public bool IsInRange(int chainage)
        {
            if (MinChainage != null && chainage < MinChainage.Value)
            {
                return false;
            }

            if (MaxChainage != null && chainage > MaxChainage.Value)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse chainages run the other way, so from-reverse becomes the max and to-reverse the
        /// min.
        /// </summary>
        public static ChainageRange CreateFromChainage(DatabaseValue.Carriageway? carriageway, int? chainageFromForward, int? chainageToForward, int? chainageFromReverse, int? chainageToReverse)
        {
            var returnValue = new ChainageRange { Carriageway = carriageway };

            if (carriageway != null)
            {
                if (carriageway == DatabaseValue.Carriageway.Forward)
                {
                    returnValue.MinChainage = chainageFromForward;
                    returnValue.MaxChainage = chainageToForward;
                }
                else
                {
                    returnValue.MinChainage = chainageToReverse;
                    returnValue.MaxChainage = chainageFromReverse;
                }
            }
            else
            {
                // With no carriageway the range covers both directions, e.g. forward 100-200 and
                // reverse 250-150 give 100-250; a side missing on both directions stays null.
                returnValue.MinChainage = (chainageFromForward == null && chainageToReverse == null)
                                              ? (int?)null
                                              : Math.Min(chainageFromForward ?? chainageToReverse.Value, chainageToReverse ?? chainageFromForward.Value);
                returnValue.MaxChainage = (chainageToForward == null && chainageFromReverse == null)
                                              ? (int?)null
                                              : Math.Max(chainageToForward ?? chainageFromReverse.Value, chainageFromReverse ?? chainageToForward.Value);
            }

            return returnValue;
        }

        /// <summary>
        /// Run merge on the list of ranges
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public static List<ChainageRange> MergeChainageRanges(List<ChainageRange> ranges)
        {
            if (ranges != null && ranges.Any())
            {
                // When forward and reverse exist together
                // You can test this with doubles up on split dual carriageways
                // When splitting at the top end of the range, you get 1903-2288, 2670-2653, 2653-2670
                // when opening up the merged task, you get 1903-2288, 2288-2653 - not merging 2653-2670, 2670-2653
                // From experience, it wouldn't have really mattered because there is only a slight visual difference when you look at the point markers
                var theseRanges = new List<ChainageRange> { ranges[0] };
                var merged = false;
                for (var i = 1; i < ranges.Count; i++)
                {
                    var considering = ranges[i];
                    var mergeIndex = -1;
                    ChainageRange mergedRange = null;

                    for (var j = 0; j < theseRanges.Count; j++)
                    {
                        var thisChainageRange = theseRanges[j];
                        // The first overlapping entry takes the range, so a single pass can leave
                        // entries that now overlap each other, which the recursive call below
                        // merges.
                        if (AreTdiRangesOverlapping(thisChainageRange, considering) != RangeOverlapResult.NoOverlap)
                        {
                            mergedRange = MergeChainageRanges(thisChainageRange, considering, true);
                            mergeIndex = j;
                            break;
                        }
                    }
                    if (mergeIndex >= 0 && mergedRange != null)
                    {
                        theseRanges[mergeIndex] = mergedRange;
                        merged = true;
                    }
                    else
                    {
                        theseRanges.Add(considering);
                    }
                }

                // One more pass merges entries that grew into each other; recursion stops when a
                // pass changes nothing.
                if (theseRanges.Count > 1 && merged)
                {
                    return MergeChainageRanges(theseRanges);
                }
                return theseRanges;
            }
            return ranges;
        }

        /// <summary>
        /// Merge 2 TdiRange's into a single range
        /// </summary>
        public static ChainageRange MergeChainageRanges(ChainageRange range0, ChainageRange range1, bool union)
        {
            ChainageRange returnValue = null;
            if (range0 != null && range1 != null)
            {
                int? minChainage = null;
                int? maxChainage = null;
                switch (AreTdiRangesOverlapping(range0, range1))
                {
                    case RangeOverlapResult.OverlappingRange0StartsFirst:
                        if (union)
                        {
                            minChainage = range0.MinChainage;
                            maxChainage = Math.Max(range0.MaxChainage.Value, range1.MaxChainage.Value);
                        }
                        else
                        {
                            // For an intersection the later start is the min, e.g. 100-300 and
                            // 200-400 give 200-300.
                            minChainage = range1.MinChainage;
                            maxChainage = Math.Min(range0.MaxChainage.Value, range1.MaxChainage.Value);
                        }

                        break;

                    case RangeOverlapResult.OverlappingRange1StartsFirst:
                        if (union)
                        {
                            minChainage = range1.MinChainage;
                            maxChainage = Math.Max(range0.MaxChainage.Value, range1.MaxChainage.Value);
                        }
                        else
                        {
                            minChainage = range0.MinChainage;
                            maxChainage = Math.Min(range0.MaxChainage.Value, range1.MaxChainage.Value);
                        }
                        break;
                }
                if (minChainage != null && maxChainage != null)
                {
                    // The carriageway of range0 wins, and the other's is used only when range0 has
                    // none.
                    returnValue = new ChainageRange { Carriageway = range0.Carriageway ?? range1.Carriageway, MinChainage = minChainage, MaxChainage = maxChainage };
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Determine whether 2 TdiRange's overlap and which one starts first
        /// </summary>
        public static RangeOverlapResult AreTdiRangesOverlapping(ChainageRange range1, ChainageRange range2)
        {
            if (range1?.MinChainage != null && range1?.MaxChainage != null && range2?.MinChainage != null && range2?.MaxChainage != null)
            {
                if (range1.MinChainage.Value <= range2.MinChainage.Value)
                {
                    // The -1 makes the ranges adjacent when the second starts one past the end of
                    // the first.
                    if (range1.MaxChainage.Value >= range2.MinChainage.Value - 1)
                    {
                        return RangeOverlapResult.OverlappingRange0StartsFirst;
                    }
                }
                else
                {
                    if (range1.MinChainage.Value - 1 <= range2.MaxChainage.Value)
                    {
                        return RangeOverlapResult.OverlappingRange1StartsFirst;
                    }
                }
            }

            return RangeOverlapResult.NoOverlap;
        }

        private static List<ChainageRange> RemoveInvalidChainageRanges(List<ChainageRange> ranges)
        {
            return ranges.Where(range => range.MinChainage != null && range.MaxChainage != null).ToList();
        }

        public IDeepClonable ShallowClone()
        {
            return MemberwiseClone() as ChainageRange;
        }

        public IDeepClonable DeepClone()
        {
            return ShallowClone();
        }
    }
}
