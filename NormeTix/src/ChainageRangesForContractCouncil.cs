/*
 * Holds two lists of chainage ranges, labelled contract and council.
 */
using System.Collections.Generic;

namespace NormeTix
{
    public class ChainageRangesForContractCouncil
    {
        public List<ChainageRange> ContractRanges { get; set; }
        public List<ChainageRange> CouncilRanges { get; set; }
    }
}
