/*
 * Builds join and where fragments for a query over Council. These restrict councils to those
 * sharing road chainage with the given contracts, and can drop councils marked not preferred.
 * Joins must accompany Where, because every Where condition reads a table that Joins adds for the
 * same property. A null or empty ContractIds adds nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.Data.DataServices.Councils
{
    public class CouncilFilter : ICouncilFilter
    {
        public IEnumerable<int> ContractIds { get; set; }
        public bool? FilterOutNotPreferred { get; set; }

        public string Joins()
        {
            var joins = "";
            
            if(ContractIds?.Any() == true)
            {
                joins += $" inner join CouncilRoad on CouncilRoad.CouncilID = Council._id and CouncilRoad.Status={(int)DatabaseValue.Status.Active} ";
                // Links a council road to an active contract road on the same road when their
                // chainages overlap. On the forward carriageway, one end of the council span must
                // lie inside the contract span, or the council span must enclose it; the reverse
                // tests treat ChainageToReverse as the low end. For example, a contract at forward
                // 100–500 and a council at 400–700 match, because 400 lies between 100 and 500.
                joins += $" inner join ContractRoad on CouncilRoad.RoadID = ContractRoad.RoadID and ContractRoad.Status={(int)DatabaseValue.Status.Active} and " +
                         $"(CouncilRoad.ChainageFromForward between ContractRoad.ChainageFromForward and ContractRoad.ChainageToForward or " +
                         $"CouncilRoad.ChainageToForward between ContractRoad.ChainageFromForward and ContractRoad.ChainageToForward or " +
                         $"CouncilRoad.ChainageFromForward < ContractRoad.ChainageFromForward and CouncilRoad.ChainageToForward > ContractRoad.ChainageToForward or " +
                         $"CouncilRoad.ChainageFromReverse between ContractRoad.ChainageToReverse and ContractRoad.ChainageFromReverse or " +
                         $"CouncilRoad.ChainageToReverse between ContractRoad.ChainageToReverse and ContractRoad.ChainageFromReverse or " +
                         $"CouncilRoad.ChainageFromReverse > ContractRoad.ChainageFromReverse and CouncilRoad.ChainageToReverse < ContractRoad.ChainageToReverse)";
            }
            
            if(FilterOutNotPreferred == true)
            {
                joins += $" left outer join Setting on Setting.Name='Preferred Councils'";
                joins += $" left outer join SettingList on SettingList.SettingID=Setting._id and SettingList.Status={(int)DatabaseValue.Status.Active} and SettingList.RecordID=Council._id";
            }
            
            return joins;
        }

        public string Where()
        {
            var where = "";
            
            // The contract restriction sits here rather than in the join. The chainage join
            // matches any active contract road, and this clause keeps only the requested
            // contracts.
            if(ContractIds?.Any() == true)
            {
                where += " and ContractRoad.ContractID in (" + string.Join(",", ContractIds) + ")";
            }
            
            if(FilterOutNotPreferred == true)
            {
                where += $" and (SettingList.Value is null or SettingList.Value <> '0')";
            }
           
            return where;
        }
    }
}
