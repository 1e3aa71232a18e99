/*
 * Options for listing companies and users together; ShowSelfIfNotShowInList starts false and
 * ShowCompanyIfContractAdministratorIsNotShowInList starts true.
 */
namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public class CompanyOrSystemUserFilter : ICompanyOrSystemUserFilter
    {
        public int? ContractId { get; set; }

        public bool? ShowMyCompany { get; set; }

        public int? JobTypeId { get; set; }

        public bool? HasAdministrator { get; set; }
        public bool ShowSelfIfNotShowInList { get; set; } = false;
        public bool ShowCompanyIfContractAdministratorIsNotShowInList { get; set; } = true;
    }
}
