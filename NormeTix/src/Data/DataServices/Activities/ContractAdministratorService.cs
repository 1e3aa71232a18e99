/*
 * Contract administrators are read by splicing the filter's Joins and Where fragments around a
 * fixed active-status condition and running the string through the repository's ExecuteQuery. The
 * SystemUser join is the only one, and it is added only when CompanyId is set, so the company
 * clause can read it. With no property set, both fragments are empty and every active
 * administrator is returned.
 */
using System;
using System.Collections.Generic;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Threading.Tasks;
using System.Linq;
using NormeTix.Extensions;
using static NormeTix.DatabaseValue;
using System.Linq.Expressions;

namespace NormeTix.Data.DataServices.Activities
{
    /// <summary>
    /// Lists normal-status contract administrators matching the filter, in no set order.
    /// </summary>
    public class ContractAdministratorService : IContractAdministratorService
    {
        /// <summary>
        /// The public setter lets the repository be replaced after construction.
        /// </summary>
        public IWritableRepositoryAsync<ContractAdministrator> Repository { get; set; }

        public ContractAdministratorService(IWritableRepositoryAsync<ContractAdministrator> repository)
        {
            Repository = repository;
        }

        public async Task<List<ContractAdministrator>> GetContractAdministrators(IContractAdministratorFilter filter)
        {
            // Where() is placed right after the status value with no space, so it depends on each
            // clause starting with " and ".
            var query = String.Format(@"select ContractAdministrator.* from ContractAdministrator {0} where ContractAdministrator.Status={1}{2}", filter.Joins(), (int)Status.Active, filter.Where());

            return await Repository.ExecuteQuery(query);
        }
    }


    /// <summary>
    /// For example, ContractId 5 and JobTypeId 2 give " and ContractAdministrator.ContractID=5 and
    /// ContractAdministrator.JobTypeID=2", with no join.
    /// </summary>
    public class ContractAdministratorFilter : IContractAdministratorFilter
    {
        public int? CompanyId { get; set; }
        public int? ContractId { get; set; }
        public int? JobTypeId { get; set; }

        /// <summary>
        /// SystemUser is joined only for CompanyId, the sole clause that reads it.
        /// </summary>
        public string Joins()
        {
            var query = "";

            if (CompanyId.HasValue)
            {
                // As an inner join, it also drops administrators whose system user is not active.
                query += String.Format(" inner join SystemUser on ContractAdministrator.SystemUserID = SystemUser._id and SystemUser.Status={0}", (int)Status.Active);
            }

            return query;
        }

        /// <summary>
        /// Each clause starts with " and " to follow the fixed status condition; unset properties
        /// add nothing.
        /// </summary>
        public string Where()
        {
            var query = "";

            if (CompanyId.HasValue)
            {
                query += String.Format(" and SystemUser.CompanyID={0}", CompanyId);
            }
            if (ContractId.HasValue)
            {
                // ContractId and JobTypeId read only ContractAdministrator columns, so they need
                // no join.
                query += String.Format(" and ContractAdministrator.ContractID={0}", ContractId);
            }

            if (JobTypeId.HasValue)
            {
                query += String.Format(" and ContractAdministrator.JobTypeID={0}", JobTypeId);
            }

            return query;
        }
    }
}
