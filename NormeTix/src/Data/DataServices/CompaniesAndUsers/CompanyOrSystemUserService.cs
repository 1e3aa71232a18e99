/*
 * Builds the mixed list of companies and users that the current company (App.CompanyID) can pick
 * from within a contract, and turns a single user or contract administrator into the same
 * CompanyOrSystemUser shape. GetCompaniesOrUsers keeps the companies that are the current company
 * or its direct parent or child, adds each company entry according to the administrator rules, and
 * adds the company's users when they are shared with the current company. GetContractAdministrator
 * takes the first administrator and matches it against a caller's list or, without one, resolves
 * it through GetCompanyOrUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public class CompanyOrSystemUserService : ICompanyOrSystemUserService
    {
        private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
        private readonly IReadableRepositoryAsync<CompanyRelationship> _companyRelationshipRepository;
        private readonly ICompanyService _companyService;
        private readonly IContractAdministratorService _contractAdministratorService;
        private readonly IReadableRepositoryAsync<SystemUserContract> _systemUserContractRepository;
        private readonly IUserService _userService;

        public CompanyOrSystemUserService(
            IReadableRepositoryAsync<CompanyContract> companyContractRepository,
            IReadableRepositoryAsync<CompanyRelationship> companyRelationshipRepository,
            IContractAdministratorService contractAdministratorService,
            ICompanyService companyService,
            IReadableRepositoryAsync<SystemUserContract> systemUserContractRepository,
            IUserService userService)
        {
            _companyContractRepository = companyContractRepository;
            _companyRelationshipRepository = companyRelationshipRepository;
            _companyService = companyService;
            _contractAdministratorService = contractAdministratorService;
            _systemUserContractRepository = systemUserContractRepository;
            _userService = userService;
        }

        #region Companies and Users

        /// <summary>
        /// Companies arrive in name order from GetCompanies, and each company's entry comes before
        /// its users in the result.
        /// </summary>
        public async Task<List<CompanyOrSystemUser>> GetCompaniesOrUsers(ICompanyOrSystemUserFilter filter)
        {
            var result = new List<CompanyOrSystemUser>();
            //Get a list of companies based on the ContractId
            var companies = await _companyService
                .GetCompanies(new CompanyFilter
                {
                    ContractId = filter.ContractId,
                    ShowMyCompany = filter.ShowMyCompany
                });
            // Without a contract, active links from every contract are loaded, so the parent/child
            // test below accepts a link from any contract.
            var companyContracts = !filter.ContractId.HasValue
                ? await _companyContractRepository.WhereAsync(cc => cc.Status == (int)Status.Active)
                : await _companyContractRepository.WhereAsync(cc => cc.Status == (int)Status.Active && cc.ContractID == filter.ContractId);
            foreach (var company in companies)
            {
                // A company qualifies when it is the current company or is linked to it as a
                // direct child or parent. For example, a row with CompanyID 7 and ParentCompanyID
                // equal to App.CompanyID lets company 7 through. Links further up or down the
                // hierarchy are not followed here.
                if (company._id == App.CompanyID || companyContracts.Any(cc =>
                        cc.CompanyID == company._id && cc.ParentCompanyID == App.CompanyID) ||
                    companyContracts.Any(cc =>
                        cc.ParentCompanyID == company._id && cc.CompanyID == App.CompanyID))
                {
                    // When this switch is on, which is the default, the company entry is added
                    // without checking administrators.
                    if (filter.ShowCompanyIfContractAdministratorIsNotShowInList)
                    {
                        result.Add(new CompanyOrSystemUser
                        {
                            Company = company
                        });
                    }
                    else
                    {
                        // Without a job type there is no administrator to check, so the company is
                        // added.
                        if (!filter.JobTypeId.HasValue)
                        {
                            result.Add(new CompanyOrSystemUser
                            {
                                Company = company
                            });
                        }
                        else
                        {
                            // Administrators are queried once for each qualifying company, so this
                            // branch costs one round trip per company.
                            var contractAdministrators = await _contractAdministratorService.GetContractAdministrators(
                                new ContractAdministratorFilter
                                {
                                    CompanyId = company._id,
                                    ContractId = filter.ContractId,
                                    JobTypeId = filter.JobTypeId
                                });
                            // The company is listed only if at least one of its administrators for
                            // this job type has an active contract row for the contract with
                            // ShowInList true. With no administrators, it is left out.
                            if (!contractAdministrators.IsNullOrEmpty())
                            {
                                var adminUserIds =
                                    contractAdministrators.ConvertAll(ca => ca.SystemUserID);
                                if (await _systemUserContractRepository.FindAsync(suc =>
                                    suc.Status == (int)Status.Active && suc.ContractID == filter.ContractId &&
                                    adminUserIds.Contains(suc.SystemUserID) && suc.ShowInList == true) != null)
                                {
                                    result.Add(new CompanyOrSystemUser
                                    {
                                        Company = company
                                    });
                                }
                            }
                        }
                    }

                    // Users are added for the current company, or for a company with an active
                    // CompanyRelationship sharing it with the current company. That relationship
                    // must be in the given contract, or in any contract when none is given.
                    if (company._id == App.CompanyID || (filter.ContractId.HasValue && await _companyRelationshipRepository.CountAsync(companyRelationship =>
                                companyRelationship.ContractID == filter.ContractId &&
                                companyRelationship.CompanyID == company._id && companyRelationship.SharedWithCompanyID == App.CompanyID && companyRelationship.Status == (int)Status.Active) > 0) || ((!filter.ContractId.HasValue) && await _companyRelationshipRepository.CountAsync(
                                companyRelationship =>
                                    companyRelationship.CompanyID == company._id &&
                                    companyRelationship.SharedWithCompanyID == App.CompanyID &&
                                    companyRelationship.Status == (int)Status.Active) > 0))
                    {
                        // Each user added here is marked visible. The company entry above may also
                        // be in the result, so a company can appear both as itself and through its
                        // users.
                        var users = await _userService.GetUsers(
                            new UserFilter
                            {
                                CompanyId = company._id,
                                ContractId = filter.ContractId,
                                ShowInList = true,
                                ShowSelfIfNotShowInList = filter.ShowSelfIfNotShowInList
                            });
                        result.AddRange(users.Select(user => new CompanyOrSystemUser
                            {SystemUser = user, SystemUserVisibleToCurrentUser = true}));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for an unknown user. A user of the current company, or of a company sharing
        /// with it in this contract, comes back visible with no company. Any other user comes back
        /// hidden, paired with their company so the company can be shown instead.
        /// </summary>
        public async Task<CompanyOrSystemUser> GetCompanyOrUser(int systemUserId, int contractId)
        {
            var systemUser = await _userService.Repository.FindAsync(systemUserId);
            if (systemUser == null)
            {
                return null;
            }

            var hasCompanyRelationship = await _companyRelationshipRepository.CountAsync(
                companyRelationship =>
                    companyRelationship.ContractID == contractId &&
                    companyRelationship.CompanyID == systemUser.CompanyID && companyRelationship.SharedWithCompanyID == App.CompanyID  && companyRelationship.Status == (int)Status.Active) > 0;
            if (systemUser.CompanyID == App.CompanyID || hasCompanyRelationship)
            {
                return new CompanyOrSystemUser
                {
                    SystemUser = systemUser, SystemUserVisibleToCurrentUser = true
                };
            }

            var company = await _companyService.Repository.FindAsync(systemUser.CompanyID);

            return new CompanyOrSystemUser
            {
                Company = company, SystemUser = systemUser, SystemUserVisibleToCurrentUser = false
            };
        }

        /// <summary>
        /// ContractAdministratorSystemUserId is set whenever an administrator exists, even when
        /// CompanyOrSystemUser stays null because no match was found.
        /// </summary>
        public async Task<IGetContractAdministratorResult> GetContractAdministrator(int companyId, int contractId,
            int jobTypeId, List<CompanyOrSystemUser> listToSearch = null)
        {
            var result = new GetContractAdministratorResult();
            var contractAdministratorFilter = new ContractAdministratorFilter
            {
                ContractId = contractId, CompanyId = companyId, JobTypeId = jobTypeId
            };
            var contractAdministrators =
                await _contractAdministratorService.GetContractAdministrators(contractAdministratorFilter);

            // Only the first administrator returned is used; any others are ignored.
            var contractAdministrator = contractAdministrators?.FirstOrDefault();

            result.ContractAdministratorSystemUserId = contractAdministrator?.SystemUserID;

            if (contractAdministrator != null)
            {
                result.CompanyOrSystemUser = await FindInListOrSearchDatabase(companyId, contractId,
                    contractAdministrator.SystemUserID, listToSearch);
            }

            return result;
        }

        /// <summary>
        /// With a list, prefers the entry for the administrator as a user and falls back to the
        /// entry for the company itself, returning null if neither is present; the database is not
        /// consulted in that case. Without a list, GetCompanyOrUser decides the result.
        /// </summary>
        private async Task<CompanyOrSystemUser> FindInListOrSearchDatabase(int companyId, int contractId, int systemUserId,
            List<CompanyOrSystemUser> listToSearch)
        {
            CompanyOrSystemUser matchingContractAdministrator = null;
            if (listToSearch != null)
            {
                matchingContractAdministrator = listToSearch
                    .FirstOrDefault(
                        companyOrUser => companyOrUser.SystemUser != null && companyOrUser.SystemUser._id ==
                                                                          systemUserId);
                if (matchingContractAdministrator == null)
                {
                    matchingContractAdministrator = listToSearch
                        .FirstOrDefault(
                            companyOrUser =>
                                companyOrUser.Company != null && companyOrUser.Company._id == companyId);
                }
            }
            else
            {
                matchingContractAdministrator = await GetCompanyOrUser(systemUserId, contractId);
            }

            return matchingContractAdministrator;
        }

        #endregion
    }
}
