/*
 * Filters contract roads by asset IDs, contract IDs and a chainage range, with join and where
 * string methods.
 */
using NormeTix.Models;
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.ContractRoads
{
    public interface IContractRoadFilter
    {
        List<int> AssetIDs { get; set; }
        List<int> ContractIDs { get; set; }
        ChainageRange ChainageRange { get; set; }

        string Joins();
        string Where();
    }
}
