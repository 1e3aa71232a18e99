/*
 * Builds the where fragment for InspectionRoute queries. It supplies no joins, so every condition
 * reads InspectionRoute columns directly or through a subquery. Each set property adds one
 * and-prefixed condition.
 */
using System.Collections.Generic;
using NormeTix.Extensions;

namespace NormeTix.Data.DataServices.InspectionRoutes
{
    public class InspectionRouteFilter : IInspectionRouteFilter
    {
        public int? CompanyID { get; set; }
        public string Where()
        {
            var where = "";

            if(CompanyID != null)
            {
                where += $" and InspectionRoute.CompanyID={CompanyID}";
            }

            // ContractID and ContractIds can both be set; they are combined with and, so the
            // route's contract must match both.
            if(ContractID != null)
            {
                where += $" and InspectionRoute.ContractID={ContractID}";
            }

            if(!ContractIds.IsNullOrEmpty())
            {
                where += " and InspectionRoute.ContractID in (" + string.Join(",", ContractIds) + ")";
            }

            if(!NotContractIds.IsNullOrEmpty())
            {
                where += " and InspectionRoute.ContractID not in (" + string.Join(",", NotContractIds) + ")";
            }

            // An exists subquery keeps routes with at least one active route road whose asset has
            // the given type, without returning the route once per matching road.
            if(AssetTypeID != null)
            {
                where += $@" and exists (select 1 
                                         from InspectionRouteRoad irr 
                                         inner join Asset a on irr.AssetID = a._id
                                         where a.AssetTypeID = {AssetTypeID}
                                         and irr.InspectionRouteID = InspectionRoute._id and irr.Status = {(int) DatabaseValue.Status.Active})";
            }
            
            return where;
        }

        public int? ContractID { get; set; }
        public List<int> ContractIds { get; set; }
        public List<int> NotContractIds { get; set; }
        public int? AssetTypeID { get; set; }
    }
}
