/*
 * Holds criteria for listing companies or system users: optional contract, job type, own-company
 * and administrator filters, and two flags named for showing entries that are not in the list.
 */
namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public interface ICompanyOrSystemUserFilter
    {
        int? ContractId { get; set; }
        bool? ShowMyCompany { get; set; }
        int? JobTypeId { get; set; }
        bool? HasAdministrator { get; set; }
        bool ShowCompanyIfContractAdministratorIsNotShowInList { get; set; }
		bool ShowSelfIfNotShowInList { get; set; }
	}
}
