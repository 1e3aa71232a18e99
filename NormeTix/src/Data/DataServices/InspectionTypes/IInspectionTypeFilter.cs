/*
 * Declares criteria for choosing inspection types by asset type, contract and category, with a
 * nullable AllowNoContracts switch. Joins and Where take no arguments and return strings.
 */
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.InspectionTypes
{
    public interface IInspectionTypeFilter
    {
        List<int> AssetTypeIDs { get; set; }
        List<int> ContractIDs { get; set; }
        bool? AllowNoContracts { get; set; }
        int? Category { get; set; }

        string Joins();
        string Where();
    }
}
