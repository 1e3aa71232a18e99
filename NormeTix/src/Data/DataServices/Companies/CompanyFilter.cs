/*
 * Builds raw SQL fragments for the company query: an inner join to active CompanyContract rows
 * when ContractId is set, and where-conditions that each start with " and " so they can be
 * appended to an existing clause.
 */
namespace NormeTix.Data.DataServices.Companies
{
    public class CompanyFilter : ICompanyFilter
    {
        public int? ContractId { get; set; }
        public bool? ShowMyCompany { get; set; }

        public string Joins()
        {
            var joins = "";
            if (ContractId.HasValue)
            {
                joins +=
                    $" inner join CompanyContract on Company._id = CompanyContract.CompanyID and CompanyContract.Status={(int)DatabaseValue.Status.Active} and CompanyContract.ContractID={ContractId}";
            }

            return joins;
        }

        public string Where()
        {
            var where = "";
            if (ContractId.HasValue)
            {
                where += $" and CompanyContract.ContractID={ContractId}";
            }

            // Null leaves the current company in; only an explicit false excludes it.
            if (ShowMyCompany == false)
            {
                where += $" and Company._id <> {App.CompanyID}";
            }

            return where;
        }
    }
}
