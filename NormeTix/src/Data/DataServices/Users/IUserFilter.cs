/*
 * Filters users by contract, company and list visibility, returning join and where text.
 */
namespace NormeTix.Data.DataServices.Users
{
    public interface IUserFilter
    {
        int? ContractId { get; set; }
        int? CompanyId { get; set; }
        bool? ShowInList { get; set; }
        string Joins();
        string Where();
    }
}
