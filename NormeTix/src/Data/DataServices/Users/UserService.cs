/*
 * Lists active users, sorted by first and then last name, using a filter that supplies the join
 * and where fragments of the SQL. Where() refers to the CompanyContract and SystemUserContract
 * tables, which exist in the query only if Joins() added them. Both methods must therefore be
 * built from the same filter values.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.Users
{
    public class UserService: IUserService
    {
        public IWritableRepositoryAsync<SystemUser> Repository { get; set; }

        public UserService(IWritableRepositoryAsync<SystemUser> repository)
		{
            Repository = repository;
        }

        public async Task<List<SystemUser>> GetUsers(IUserFilter filter)
        {
            
			// Joins go before the where clause and filter conditions come after the active-status
			// test. Distinct is needed because the joins can yield several rows for one user.
			return await Repository.ExecuteQuery($@"select distinct SystemUser.* from SystemUser {filter.Joins()} " +
                $"where SystemUser.Status={(int)DatabaseValue.Status.Active} {filter.Where()} order by SystemUser.FirstName, SystemUser.LastName");
        }
    }

    public class UserFilter : IUserFilter
    {
        public int? ContractId { get; set; }
        public int? CompanyId { get; set; }
        public bool? ShowInList { get; set; }
        public bool ShowSelfIfNotShowInList { get; set; }

        /// <summary>
        /// ContractId adds both joins. ShowInList adds only SystemUserContract, which the
        /// ShowInList condition in Where() needs.
        /// </summary>
        public string Joins()
        {
            string ret = "";
            if (ContractId != null)
            {
                ret += $" inner join CompanyContract on SystemUser.CompanyID=CompanyContract.CompanyID and CompanyContract.Status={(int)DatabaseValue.Status.Active}";
            }
            if (ShowInList != null || ContractId != null)
            {
                ret += $" inner join SystemUserContract on SystemUserContract.SystemUserID = SystemUser._id and SystemUserContract.Status={(int)DatabaseValue.Status.Active}";
            }
            return ret;
        }

        public string Where()
        {
            string ret = "";
            if (ContractId != null)
            {
                // The user's company and the user's own contract row must both belong to the
                // contract.
                ret += $" and CompanyContract.ContractID={ContractId} and SystemUserContract.ContractID={ContractId}";
            }
            // Only whether ShowInList is set is checked here; once it is set, the condition
            // requires a nonzero ShowInList on the joined contract row.
            if (ShowInList != null)
            {
                string orShowSelf = string.Empty;
                if (ShowSelfIfNotShowInList)
                {
                    // This lets the current user, taken from App.UserID, appear even when their
                    // own row is hidden from the list.
                    orShowSelf = $" or SystemUserContract.SystemUserID={App.UserID}";
                }
                ret += " and (SystemUserContract.ShowInList != 0" + orShowSelf + ")";
            }
            if (CompanyId != null)
            {
                ret += $" and SystemUser.CompanyID={CompanyId}";
            }
            return ret;
        }
    }
}
