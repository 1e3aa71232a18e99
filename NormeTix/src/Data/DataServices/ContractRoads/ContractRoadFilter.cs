/*
 * Builds SQL fragments that narrow a ContractRoad query: Joins supplies an extra join and Where
 * supplies conditions, each prefixed with " and " so they can follow an existing where condition.
 * Both must be used on the same filter, because the asset condition in Where names the Road table
 * that only Joins brings in.
 */
using System.Collections.Generic;
using NormeTix.Extensions;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.ContractRoads
{
    public class ContractRoadFilter : IContractRoadFilter
    {
        public List<int> ContractIDs { get; set; }
        public List<int> AssetIDs { get; set; }
        public ChainageRange ChainageRange { get; set; }

        public string Joins()
        {
            var joins = string.Empty;
            // The Road join is added only when AssetIDs has entries, matching the one Where
            // condition that reads Road.
            if(!AssetIDs.IsNullOrEmpty())
            {
                joins += $" inner join Road on ContractRoad.RoadID=Road._id";
            }
            return joins;
        }

        public string Where()
        {
            var where = string.Empty;
            
            if(!ContractIDs.IsNullOrEmpty())
            {
                where += $" and ContractRoad.ContractID in (" + string.Join(",", ContractIDs) + ")";
            }
            
            if(!AssetIDs.IsNullOrEmpty())
            {
                where += $" and Road.AssetID in (" + string.Join(",", AssetIDs) + ")";
            }
            
            if(ChainageRange != null)
            {
                // Keeps segments that overlap the range. A forward segment matches when it starts
                // at or before MaxChainage and ends at or after MinChainage, so 100–300 against
                // 250–400 passes. Any carriageway other than Forward tests the reverse columns,
                // with ChainageToReverse as the low end.
                if(ChainageRange.Carriageway == DatabaseValue.Carriageway.Forward)
                {
                    where +=
                        $" and ContractRoad.ChainageFromForward <= {ChainageRange.MaxChainage} and ContractRoad.ChainageToForward >= {ChainageRange.MinChainage}";
                }
                else
                {
                    where +=
                        $" and ContractRoad.ChainageToReverse <= {ChainageRange.MaxChainage} and ContractRoad.ChainageFromReverse >= {ChainageRange.MinChainage}";
                }
            }
            
            return where;
        }
    }
}
