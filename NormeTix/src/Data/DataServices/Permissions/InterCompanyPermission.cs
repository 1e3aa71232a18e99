/*
 * Describes one permission entry: an ACL item and action, an optional value, whether it is
 * allowed, and the company, contract and optional source row it applies to.
 */
namespace NormeTix.Data.DataServices.Permissions
{
    public class InterCompanyPermission : IInterCompanyPermission
    {
        public string AclItem { get; set; }
        public string AclItemAction { get; set; }
        public int AclItemActionId { get; set; }
        public int? AclItemActionValue { get; set; }
        public bool Allowed { get; set; }
        public int CompanyId { get; set; }
        public int ContractId { get; set; }
        public string SourceTableName { get; set; }
        public int? SourceTableId { get; set; }
    }
}
