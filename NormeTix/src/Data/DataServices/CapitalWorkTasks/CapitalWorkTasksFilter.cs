/*
 * Holds optional criteria for listing capital work tasks and turns them into SQL fragments.
 * Joins() returns extra joins, and Where() returns conditions that CapitalWorkTaskService appends
 * after its own deleted-status test. Unset inspection and exclusion criteria add nothing to either
 * fragment.
 */
using NormeTix.Extensions;
using NormeTix.Services;
using MvvmCross;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NormeTix.Data.DataServices.CapitalWorkTasks
{
    public class CapitalWorkTasksFilter : ICapitalWorkTasksFilter
    {
        public int? CapitalWorkId { get; set; }

        public List<int> CapitalWorkTaskIDs { get; set; }

        public int? AssignedToUserId { get; set; }

        public int? AssignedToCompanyId { get; set; }
        /// <summary>
        /// Pairs of company and contract whose capital works are left out of the results; Where()
        /// builds the matching conditions.
        /// </summary>
        public List<CompanyIdContractId> NotCompanyIdContractIds { get; set; }

        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }
        
        /// <summary>
        /// The supervisor join is needed only by the company/contract exclusions in Where(). Both
        /// methods check the same list, so the alias exists exactly when it is referenced. Because
        /// it is a left join, works without a matching supervisor stay in the results.
        /// </summary>
        public string Joins()
        {
            var joins = new List<string>();
            
            if (!NotCompanyIdContractIds.IsNullOrEmpty())
            {
                joins.Add("left join SystemUser SupervisorUser on CapitalWork.SupervisorUserID=SupervisorUser._id");
            }

            return string.Join("\n", joins);
        }
        
        /// <summary>
        /// Builds conditions with their values written directly into the SQL text. Each condition
        /// appended here starts with ' and ', which fits its place after the service's status test.
        /// The where-clause service is resolved from the IoC container on each call.
        /// </summary>
        public string Where()
        {
            var sb = new StringBuilder();
            var whereClauseService = Mvx.IoCProvider.Resolve<IWhereClauseService>();

            whereClauseService.AddEqualsClause(sb, "CapitalWorkTask.CapitalWorkID", CapitalWorkId);
            whereClauseService.AddInClause(sb,"CapitalWorkTask._id", CapitalWorkTaskIDs?.ToArray());
            whereClauseService.AddEqualsClause(sb, "CapitalWorkTask.AssignedUserID", AssignedToUserId);
            whereClauseService.AddEqualsClause(sb, "AssignedUser.CompanyID", AssignedToCompanyId);
            
            // Either form of inspection id may be given. When both are set, a link matching either
            // one qualifies. Single quotes in the unique id are doubled, so a'b becomes 'a''b'.
            if (ContainerInspectionID != null || ContainerInspectionUniqueID != null)
            {
                var clauses = new List<string>();
                if (ContainerInspectionID != null)
                {
                    clauses.Add($"CustomModuleLink.InspectionID = {ContainerInspectionID}");
                }

                if (ContainerInspectionUniqueID != null)
                {
                    clauses.Add("CustomModuleLink.InspectionUniqueID = '" + ContainerInspectionUniqueID.Replace("'", "''") + "'");
                }
                
                if (clauses.Count > 0)
                {
                    sb.Append(" and (" + string.Join(" or ", clauses) + ")");
                }
            }
            
            // Each pair excludes a work only when its contract equals the pair's contract and its
            // supervisor's company equals the pair's company. For example, with company 5 and
            // contract 12, a work on contract 12 supervised by company 5 is dropped. A work on
            // contract 12 supervised by company 7, or with no supervisor, is kept. The is-null
            // test is needed because NULL <> 5 yields NULL, which would otherwise drop works on
            // that contract that have no supervisor company.
            if (!NotCompanyIdContractIds.IsNullOrEmpty())
            {
                var companyContractConditions = new List<string>(NotCompanyIdContractIds.Count);
                foreach (var companyIdContractId in NotCompanyIdContractIds)
                {
                    companyContractConditions.Add(
                        $"(CapitalWork.ContractID <> {companyIdContractId.ContractId} or SupervisorUser.CompanyID is null or SupervisorUser.CompanyID <> {companyIdContractId.CompanyId})");                                                        
                }
                
                sb.Append(" and " + string.Join(" and ", companyContractConditions));
            }

            return sb.ToString();
        }
    }
}
