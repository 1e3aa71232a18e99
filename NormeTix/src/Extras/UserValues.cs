/*
 * Works out which contracts and councils the signed-in user may see, filtering throughout on
 * App.UserID and App.CompanyID. Contract ids are the user's active assignments that are also
 * active contracts of the company. Council ids come straight from the user's council assignments,
 * unless the user has SeeAllCouncils. In that case the council service is asked for the councils
 * of the user's contracts. The overloads without a user look it up first, and the council one
 * resolves any missing dependency from the MvvmCross container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NormeTix.Models;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.Repository;
using MvvmCross;

namespace NormeTix.Extras
{
    public abstract class UserValues
    {
        public static async System.Threading.Tasks.Task<IEnumerable<int>> ContractIds(IReadableRepositoryAsync<CompanyContract> companyContractRepository, IReadableRepositoryAsync<SystemUser> userRepository, IReadableRepositoryAsync<SystemUserContract> userContractRepository)
        {
            // user is null when no row matches App.UserID.
            var user = (await userRepository.WhereAsync(u => u._id == App.UserID))?.FirstOrDefault();

            return await ContractIds(user, companyContractRepository, userContractRepository);
        }

        public static async System.Threading.Tasks.Task<IEnumerable<int>> ContractIds(SystemUser user, IReadableRepositoryAsync<CompanyContract> companyContractRepository, IReadableRepositoryAsync<SystemUserContract> userContractRepository)
        {
            List<CompanyContract> companyContracts = await companyContractRepository.WhereAsync(companyContract => companyContract.CompanyID == App.CompanyID && companyContract.Status == (int)DatabaseValue.Status.Active);
            IEnumerable<int> contractIds = companyContracts.Select(cc => cc.ContractID);

            IEnumerable<int> userContractIds = (await userContractRepository.WhereAsync(systemUserContract => systemUserContract.SystemUserID == App.UserID && systemUserContract.Status == (int)DatabaseValue.Status.Active)).Select(suc => suc.ContractID);

            // Keeps the user's contracts that the company also holds, in the user list's order and
            // without repeats. For example, user contracts [3, 5, 5] and company contracts [5, 8]
            // give [5].
            contractIds = userContractIds.Intersect(contractIds);

            return contractIds;
        }

        public static async System.Threading.Tasks.Task<IEnumerable<int>> CouncilIds(IReadableRepositoryAsync<SystemUser> userRepository = null, ICouncilService councilService = null, IReadableRepositoryAsync<SystemUserCouncil> userCouncilRepository = null, IReadableRepositoryAsync<CompanyContract> companyContractRepository = null, IReadableRepositoryAsync<SystemUserContract> userContractRepository = null, bool? filterOutNotPreferred = null)
        {
            // Each dependency passed as null is resolved from the MvvmCross IoC container, so
            // callers pass only what they have.
            userRepository = userRepository ?? Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>();
            councilService = councilService ?? Mvx.IoCProvider.Resolve<ICouncilService>();
            userCouncilRepository = userCouncilRepository ?? Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUserCouncil>>();
            companyContractRepository = companyContractRepository ?? Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CompanyContract>> ();
            userContractRepository = userContractRepository ?? Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUserContract>>();

            var user = (await userRepository.WhereAsync(u => u._id == App.UserID))?.FirstOrDefault();

            return await CouncilIds(user, councilService, userCouncilRepository, companyContractRepository, userContractRepository, filterOutNotPreferred);
        }

        public static async System.Threading.Tasks.Task<IEnumerable<int>> CouncilIds(SystemUser user, ICouncilService councilService, IReadableRepositoryAsync<SystemUserCouncil> userCouncilRepository, IReadableRepositoryAsync<CompanyContract> companyContractRepository, IReadableRepositoryAsync<SystemUserContract> userContractRepository, bool? filterOutNotPreferred = null)
        {
            // A missing user, or one without SeeAllCouncils, gets the councils assigned to
            // App.UserID directly, and filterOutNotPreferred is not applied on this path.
            if (!(user?.SeeAllCouncils ?? false))
            {
                IEnumerable<int> userCouncilIds = (await userCouncilRepository.WhereAsync(systemUserCouncil => systemUserCouncil.SystemUserID == App.UserID && systemUserCouncil.Status == (int)DatabaseValue.Status.Active)).Select(systemUserCouncil => systemUserCouncil.CouncilID);

                return userCouncilIds;
            }

            // The council service receives the user's contract ids and the preference flag as
            // given.
            var filter = new CouncilFilter
            {
                ContractIds = await ContractIds(user, companyContractRepository, userContractRepository),
                FilterOutNotPreferred = filterOutNotPreferred
            };

            // If the service returns null, the result is null rather than an empty sequence.
            return (await councilService.GetCouncils(filter))?.Select(council => council._id);
        }
    }
}
