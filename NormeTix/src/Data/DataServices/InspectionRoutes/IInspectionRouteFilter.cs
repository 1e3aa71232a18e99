/*
 * Declares the criteria callers can set to pick inspection routes, and a parameterless Where
 * method that returns a string.
 */
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.InspectionRoutes
{
    public interface IInspectionRouteFilter
    {
        int? CompanyID { get; set; }
        int? ContractID { get; set; }
        List<int> ContractIds { get; set; }
        List<int> NotContractIds { get; set; }
        int? AssetTypeID { get; set; }
        string Where();
    }
}
