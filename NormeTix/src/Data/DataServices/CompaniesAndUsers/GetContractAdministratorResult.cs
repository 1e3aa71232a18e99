/*
 * Holds the first administrator's user id and its matched entry; either may be null.
 */
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public class GetContractAdministratorResult : IGetContractAdministratorResult
    {
        public CompanyOrSystemUser CompanyOrSystemUser { get; set; }
        public int? ContractAdministratorSystemUserId { get; set; }
    }
}
