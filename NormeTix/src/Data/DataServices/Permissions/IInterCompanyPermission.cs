/*
 * Describes one inter-company permission entry. It holds ACL item and action names, an action ID
 * and optional value, an Allowed flag, the company and contract, and an optional source table name
 * and ID.
 */
namespace NormeTix.Data.DataServices.Permissions
{
    public interface IInterCompanyPermission
    {
        string AclItem { get; set; }
        string AclItemAction { get; set; }
        int AclItemActionId { get; set; }
        int? AclItemActionValue { get; set; }
        bool Allowed { get; set; }
        int CompanyId { get; set; }
        int ContractId { get; set; }
        int? SourceTableId { get; set; }
        string SourceTableName { get; set; }
    }
}
